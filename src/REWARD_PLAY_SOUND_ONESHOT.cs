/*
 * Plays an FMOD one-shot event at this position with the current profile's effect volume, skipping
 * activations that come from a reload.
 */
using UnityEngine;

public class REWARD_PLAY_SOUND_ONESHOT : REWARD 
{
	public string EventPath;
//-----------------------------------------------------------------------------
	void Awake()
	{
		// A path with a leading slash gets the prefix, e.g. "/A/B" becomes "event:/A/B".
		if(EventPath.StartsWith("/"))
		{
			EventPath = "event:" + EventPath;
		}
	}
//-----------------------------------------------------------------------------
	protected override void ActivateAfterDelay(bool it_is_after_reload)
	{
		if(it_is_after_reload)
		{
			return;
		}
		
		FMOD_StudioSystem.instance.PlayOneShot(EventPath, transform.position, GAMEOBJECT_MANAGER.ProfileManager.GetCurrentProfile().EffectVolume);
	}
//-----------------------------------------------------------------------------
}
