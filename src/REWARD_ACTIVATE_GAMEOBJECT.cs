/*
 * Reward that switches on a linked GameObject, warning when the link is missing or the object is
 * already active.
 */
using UnityEngine;

public class REWARD_ACTIVATE_GAMEOBJECT : REWARD
{
    public GameObject ActivatedGameObject;
    
    protected override void ActivateAfterDelay(bool it_is_after_reload)
    {
        if (ActivatedGameObject != null)
        {
            if (ActivatedGameObject.activeSelf)
            {
                // This only warns; SetActive still runs.
                Debug.LogWarning(ActivatedGameObject.name + "is already active");
            }
            ActivatedGameObject.SetActive(true);
        }
        else
        {
            Debug.LogWarning(gameObject.name + " has no link to gameobject");
        }
    }

    private void Awake()
    {
        // Only checked at load; ActivateAfterDelay warns again and then does nothing.
        if (ActivatedGameObject == null)
        {
            Debug.LogWarning(gameObject.name + " has no link to gameobject");
        }
    }
}
