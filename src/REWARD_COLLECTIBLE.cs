/*
 * Reward that unlocks the current scene's collectible, except when the activation follows a
 * reload.
 */
using UnityEngine;

public class REWARD_COLLECTIBLE : REWARD
{
    protected override void ActivateAfterDelay(bool it_is_after_reload)
    {
        if (it_is_after_reload)
        {
            return;
        }
            
        GAMEOBJECT_MANAGER.CollectibleManager.UnlockCollectible(GAMEOBJECT_MANAGER.GameController.CurrentScene);
    }

    protected override void Update()
    {
        base.Update();
    }
    
    private void Awake()
    {
    }
}
