/*
 * Flees any collider in its trigger, passing true on entry and false while the collider stays.
 */
using UnityEngine;

public class EFFECT_CRITTER_RAT : EFFECT_CRITTER
{
	#region MonoBehaviour

	private void OnTriggerEnter(Collider other)
	{
		Flee(other, true);
	}
	private void OnTriggerStay(Collider other)
	{
		Flee(other, false);
	}
	#endregion
}
