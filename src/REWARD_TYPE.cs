/// <summary>
/// Kind of reward a REWARD_SPAWNER gives.
/// </summary>
public enum REWARD_TYPE
{
}
