/*
 * Activation marks the tutorial complete in the profile manager, also after a reload.
 */
using UnityEngine;

public class REWARD_TUTORIAL_COMPLETED : REWARD 
{
//-----------------------------------------------------------------------------
	protected override void ActivateAfterDelay (bool it_is_after_reload)
	{
		GAMEOBJECT_MANAGER.ProfileManager.SetTutorialIsComplete(true);
	}
}
