/// <summary>
/// Word length of an exquisite corpse: selects the "S" or "L" dictionary categories.
/// </summary>
public enum EXQUISITE_CORPSE_WORD_SIZE
{
	/// <summary>
	/// The declared order sets the values: Short is 0 and Long is 1.
	/// </summary>
	Short,
	Long
}
