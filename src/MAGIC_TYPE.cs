/// <summary>
/// Magic a word belongs to and the player can select. None stands for "no magic in particular"
/// (words of this type are typeable whatever the selected magic), Count closes the list.
/// </summary>
public enum MAGIC_TYPE
{
	Neutral,
	Fire,
	Ice,
	Lightning,
	Wind,
	None,
	Count
}
