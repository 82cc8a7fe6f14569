/*
 * Activation asks the player's movement component to move to MoveToLocation's current world
 * position.
 */
using UnityEngine;

public class REWARD_MOVE_TO : REWARD
{
	public Transform MoveToLocation;
	
	protected override void ActivateAfterDelay (bool it_is_after_reload)
	{
		GAMEOBJECT_MANAGER.Player.GetComponent<PLAYER_MOVEMENT>().MoveToLocation(MoveToLocation.position);
	}
}
