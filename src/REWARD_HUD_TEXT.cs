/*
 * Reward that shows RewardName as HUD text.
 */
using UnityEngine;

public class REWARD_HUD_TEXT : REWARD
{
    public string RewardName;

    protected override void ActivateAfterDelay(bool it_is_after_reload)
    {
        GAMEOBJECT_MANAGER.HudManager.DisplayText(RewardName);
    }
}
