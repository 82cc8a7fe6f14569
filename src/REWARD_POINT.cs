/*
 * Activation adds RewardAmount inspiration to the score manager, tagged with this object's
 * position.
 */
using UnityEngine;

public class REWARD_POINT : REWARD 
{
	public int RewardAmount;
	
	protected override void ActivateAfterDelay (bool it_is_after_reload)
	{
		GAMEOBJECT_MANAGER.ScoreManager.AddInspiration(RewardAmount, transform.position);
	}
}
