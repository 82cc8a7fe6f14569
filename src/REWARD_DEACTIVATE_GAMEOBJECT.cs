using UnityEngine;

/// <summary>
/// Reward that switches off a linked GameObject when it is active.
/// </summary>
public class REWARD_DEACTIVATE_GAMEOBJECT : REWARD
{
    public GameObject DeactivatedGameObject;
    
    protected override void ActivateAfterDelay(bool it_is_after_reload)
    {
        if (DeactivatedGameObject != null)
        {
            if (DeactivatedGameObject.activeSelf)
            {
                // An object that is already inactive is left alone without a warning.
                DeactivatedGameObject.SetActive(false);
            }
        }
        else
        {
            Debug.LogWarning(gameObject.name + " has no link to gameobject");
        }
    }

    private void Awake()
    {
        if (DeactivatedGameObject == null)
        {
            // A missing link is logged as an error at load, but only as a warning when the reward
            // fires.
            Debug.LogError(gameObject.name + " has no link to gameobject");
        }
    }
}
