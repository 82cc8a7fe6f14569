/// <summary>
/// Kind of reward a REWARD_SPAWNER gives, with the REWARD_SPAWNER fields each one uses.
/// </summary>
public enum REWARD_TYPE
{
	// RewardNumber points
	Point,
	// RewardMagicType
	Magic,
	// RewardPrefix (path) + RewardName, placed at RewardPosition
	Prefab,
	// RewardNumber lock identifier, RewardBool "it is used to open"
	Key
}
