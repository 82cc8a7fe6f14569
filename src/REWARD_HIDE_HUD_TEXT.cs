/*
 * Reward that hides the HUD text.
 */
using UnityEngine;

public class REWARD_HIDE_HUD_TEXT : REWARD
{
    protected override void ActivateAfterDelay(bool it_is_after_reload)
    {
        GAMEOBJECT_MANAGER.HudManager.HideText();
    }
}
