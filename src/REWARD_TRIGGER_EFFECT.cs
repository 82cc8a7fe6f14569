/*
 * Activation calls Hit on TriggeredEffect, except when the activation comes from a reload.
 */
using UnityEngine;

public class REWARD_TRIGGER_EFFECT : REWARD
{
	public EFFECT_BASE TriggeredEffect;
//-----------------------------------------------------------------------------
	protected override void ActivateAfterDelay (bool it_is_after_reload)
	{
		if(it_is_after_reload)
		{
			return;
		}
		
		TriggeredEffect.Hit();
	}
}
