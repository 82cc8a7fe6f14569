/*
 * Reward that marks CompletedDungeon as completed in the profile.
 */
using UnityEngine;

public class REWARD_DUNGEON_COMPLETED : REWARD
{
    public COMPLETABLE_DUNGEON CompletedDungeon;

    protected override void ActivateAfterDelay(bool it_is_after_reload)
    {
        GAMEOBJECT_MANAGER.ProfileManager.CompleteDungeon(CompletedDungeon);
    }
}
