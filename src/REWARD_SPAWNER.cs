/*
 * Holds inspector-set reward data: a prefix, number, name, magic type, reward type, position, and
 * a flag defaulting to true.
 */
using UnityEngine;

public class REWARD_SPAWNER : MonoBehaviour
{
	public string RewardPrefix;
	public int RewardNumber;
	public string RewardName;

	public MAGIC_TYPE RewardMagicType;
	public REWARD_TYPE RewardType;
	public Vector3 RewardPosition;
	public bool RewardBool = true;

	public  void Activate()
	{
		
	}
}
