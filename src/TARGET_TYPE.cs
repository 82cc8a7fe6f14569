/// <summary>
/// What an enemy chases: the player, or the fixed target it was given.
/// </summary>
public enum TARGET_TYPE
{
	Player,
	FixedTarget
}
