/*
 * Reward that adds DifficultyChange to the current difficulty level, skipped after a reload.
 */
using UnityEngine;

public class REWARD_DIFFICULTY : REWARD
{
    public float DifficultyChange;

    protected override void ActivateAfterDelay(bool it_is_after_reload)
    {
        if (!it_is_after_reload)
        {
            GAMEOBJECT_MANAGER.DifficultyManager.CurrentDifficultyLevel += DifficultyChange;
        }
    }
}
