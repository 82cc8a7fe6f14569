/*
 * Reward that activates every light in LightSwitchedArray and passes on the after-reload flag.
 */
using UnityEngine;

public class REWARD_LIGHT_SWITCH : REWARD
{
    public REWARD_LIGHT[] LightSwitchedArray;

    protected override void ActivateAfterDelay(bool it_is_after_reload)
    {
        foreach (var light_reward in LightSwitchedArray)
        {
            light_reward.Activate(it_is_after_reload);
        }
    }
}
