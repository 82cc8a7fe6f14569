/*
 * Activation teleports the player to the fixed world position TeleportLocation, passing false.
 */
using UnityEngine;

public class REWARD_TELEPORT : REWARD
{
	public Vector3 TeleportLocation;
	
	protected override void ActivateAfterDelay (bool it_is_after_reload)
	{
		GAMEOBJECT_MANAGER.Player.GetComponent<PLAYER_MOVEMENT>().TeleportPlayer(TeleportLocation, false);
	}
}
