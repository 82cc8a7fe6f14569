/*
 * Activation locks typing mode through the typing manager when ItLocksTypeMode is set and unlocks
 * it otherwise, also after a reload.
 */
using UnityEngine;

public class REWARD_TYPE_MODE_AVAILABILITY_CHANGE : REWARD 
{
	public bool ItLocksTypeMode;
//-----------------------------------------------------------------------------
	protected override void ActivateAfterDelay (bool it_is_after_reload)
	{
		if(ItLocksTypeMode)
		{
			GAMEOBJECT_MANAGER.TypingManager.LockTypingMode();
		}
		
		else
		{
			GAMEOBJECT_MANAGER.TypingManager.UnlockTypingMode();
		}
	}
}
