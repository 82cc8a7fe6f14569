/*
 * Reward that adds the achievement named AchievementName when it fires.
 */
using UnityEngine;

public class REWARD_ACHIEVEMENT_UNLOCKED : REWARD
{
    public string AchievementName;

    protected override void ActivateAfterDelay(bool it_is_after_reload)
    {
        GAMEOBJECT_MANAGER.StatisticsManager.AddAchievement(AchievementName);
    }
}
