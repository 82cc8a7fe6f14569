/*
 * Base class for rewards. Activate checks an optional dungeon-completion requirement, then either
 * calls the subclass's ActivateAfterDelay at once or arms a timer that Update advances while the
 * game is unpaused. The after-reload flag given to Activate is stored and passed on to
 * ActivateAfterDelay. A delayed activation still pending when the object is destroyed or the
 * application quits is carried out at once.
 */
using UnityEngine;

public abstract class REWARD : MonoBehaviour
{
    public float RewardDelayTime;
    public COMPLETABLE_DUNGEON RequiredDungeonCompletion = COMPLETABLE_DUNGEON.None;
    
    internal string SpawnerIdentifier;

    protected float RewardDelayTimer;

    private bool ItMustActivate;
    private bool ActivationIsPostReload;
    
    public void Activate(bool it_is_after_reload, INTERACTABLE_OBJECT reward_giver = null)
    {
        ActivationIsPostReload = it_is_after_reload;

        // With a requirement set and its dungeon not completed, Activate does nothing and arms no
        // timer.
        if (RequiredDungeonCompletion == COMPLETABLE_DUNGEON.None
            || GAMEOBJECT_MANAGER.ProfileManager.GetDungeonIsCompleted(RequiredDungeonCompletion))
        {
            // After a reload, or when the delay is not positive, the reward runs immediately.
            if (!it_is_after_reload && RewardDelayTime > 0.0f)
            {
                ItMustActivate = true;
                RewardDelayTimer = 0.0F;
            }
            else
            {
                ItMustActivate = false;
                ActivateAfterDelay(ActivationIsPostReload);
            }
        }
    }

    protected virtual void Update()
    {
        // Time spent paused does not count toward the delay.
        if (ItMustActivate && !GAMEOBJECT_MANAGER.GameController.GameIsPaused)
        {
            RewardDelayTimer += Time.deltaTime;

            if (RewardDelayTimer >= RewardDelayTime)
            {
                ItMustActivate = false;
                ActivateAfterDelay(ActivationIsPostReload);
            }
        }
    }
    
    private void Awake()
    {
        if (RequiredDungeonCompletion != COMPLETABLE_DUNGEON.None)
        {
            Debug.LogWarning("Reward has dungeon completion required != None " + name + " position: " + transform.position, this);
        }
    }

    private void OnApplicationQuit()
    {
        if (ItMustActivate)
        {
            ItMustActivate = false;
            ActivateAfterDelay(ActivationIsPostReload);
        }
    }

    private void OnDestroy()
    {
        // A reward still waiting for its delay fires here instead of never running.
        if (ItMustActivate)
        {
            ItMustActivate = false;
            ActivateAfterDelay(ActivationIsPostReload);
        }
    }

    protected abstract void ActivateAfterDelay(bool it_is_after_reload);
}
