/*
 * Reward that starts the tile layer's tile transition.
 */
using UnityEngine;

public class REWARD_COLOR_TILES : REWARD
{
    protected override void ActivateAfterDelay(bool it_is_after_reload)
    {
        GAMEOBJECT_MANAGER.TileManagerLayer.StartTileTransition();
    }
}
