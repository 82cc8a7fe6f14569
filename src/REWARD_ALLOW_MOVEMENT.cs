/*
 * Reward that calls AllowMovement on the player's PLAYER_MOVEMENT component.
 */
using UnityEngine;

public class REWARD_ALLOW_MOVEMENT : REWARD
{
    protected override void ActivateAfterDelay(bool it_is_after_reload)
    {
        GAMEOBJECT_MANAGER.Player.GetComponent<PLAYER_MOVEMENT>().AllowMovement();
    }
}
