/*
 * Reward that opens, or closes when ItIsUsedToOpen is false, the lock with LockIdentifier.
 */
using UnityEngine;

public class REWARD_KEY : REWARD
{
    public int LockIdentifier;
    public bool ItIsUsedToOpen = true;

    protected override void ActivateAfterDelay(bool it_is_after_reload)
    {
        if (ItIsUsedToOpen)
        {
            GAMEOBJECT_MANAGER.RewardManager.OpenLock(LockIdentifier);
        }
        else
        {
            GAMEOBJECT_MANAGER.RewardManager.CloseLock(LockIdentifier);
        }
    }

	private void Start()
	{
	}
}
