/// <summary>
/// Random rotation a tileVariant may apply when it is placed: none, 0/180, 0/90/180/270 or any angle.
/// </summary>
public enum rotationType
{
	rotation_none,
	rotation_two,
	rotation_four,
	rotation_free
}
