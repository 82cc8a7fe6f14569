/*
 * Activation forwards ParameterName, ParameterValue and the ItIsIncremental flag to the current
 * level's sound parameter setter, with a final argument of true.
 */
using UnityEngine;

public class REWARD_SOUND_PARAMETER_CHANGE : REWARD
{
	public bool ItIsIncremental;
	public string ParameterName;
	public float ParameterValue;
//-----------------------------------------------------------------------------
	protected override void ActivateAfterDelay (bool it_is_after_reload)
	{
		GAMEOBJECT_MANAGER.CurrentLevel.SetSoundParameterValue(ParameterName, ParameterValue, ItIsIncremental, true);
	}
}
