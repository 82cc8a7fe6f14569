using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

/// <summary>
/// <para> This is the base class for all interactable word objects. </para>
/// <para> 
/// Implemented interactable object types: 
/// INTERACTABLE_WORLD_TEXT,
/// INTERACTABLE_WORLD_TEXT_UI,
/// INTERACTABLE_LIGHTNING_SWITCH,
/// INTERACTABLE_EXTINGUISHABLE_TORCH,
/// INTERACTABLE_INCREASE_WORD_LENGTH_UI,
/// INTERACTABLE_GROUP_LEADER,
/// INTERACTABLE_GROUP_FOLLOWER,
/// INTERACTABLE_PARTICLE_EFFECT_SEQUENCE_WORLD_TEXT,
/// INTERACTABLE_MAGIC_LEVER 
/// </para>
/// </summary>
public abstract class INTERACTABLE_OBJECT : MonoBehaviour
{
    
    /// <summary>
    /// Whether the navmesh obstacle carves while the object is not revealed
    /// </summary>
    public bool ItIsCarvingWhenNotRevealed;

    /// <summary>
    /// Object for rewards activation
    /// </summary>
    protected REWARD[] RewardArray;

    /// <summary>
    /// Optional holder for the REWARD_SPAWNER if this object has one
    /// </summary>
    protected REWARD_SPAWNER RewardSpawner;

    /// <summary>
    /// List of reward types to exclude after game reload
    /// </summary>
    protected List<Type> RewardTypeExcludedAfterReload;

    /// <summary>
    /// Current interaction mode of the object
    /// </summary>
    protected INTERACTION_MODE CurrentMode { get; private set; }
    
    /// <summary>
    /// Holds the bounds of the mesh renderer
    /// </summary>
    internal Bounds ModelBounds
    {
        get
        {
            if (_ModelRenderer == null && ItHasRenderer)
            {
               _ModelRenderer = GetComponent<Renderer>();

                if (_ModelRenderer == null)
                {
                    _ModelRenderer = GetComponentInChildren<Renderer>();
                }

                if (_ModelRenderer == null)
                {
                    ItHasRenderer = false;
                }
            }
            

            if (_ModelRenderer != null)
            {
                return _ModelRenderer.bounds;
            }
            else
            {
                return new Bounds(transform.position, Vector3.one);
            }


        }
        private set {}
    }

    /// <summary>
    /// Holds whether the object is already revealed or not
    /// </summary>
    internal bool ItIsRevealed
    {
        get { return _ItIsRevealed;  }

        set
        {
            if (NavmeshObstacle != null)
            {
                NavmeshObstacle.carving = (value) ? value : this.ItIsCarvingWhenNotRevealed;
            }
            _ItIsRevealed = value;

            if (OnItIsRevealedChanged != null)
                OnItIsRevealedChanged(value);
        }

    }

    /// <summary>
    /// Holds the number of points when this object is deactivated
    /// </summary>
    public int PointsOnDeath;

    internal string _ObjectSpawnerIdentifier;

    /// <summary>
    /// Holder for the spawn identifier
    /// </summary>
    internal string ObjectSpawnerIdentifier
    {
        get
        {
            return _ObjectSpawnerIdentifier;
        }
        set
        {
            _ObjectSpawnerIdentifier = value;

            // if this is a game instance then set the spawner id for the existing rewards,
            // if no spawner is found the same id is set at awake from the Unique id
            if (Application.isPlaying && _ObjectSpawnerIdentifier != null)
            {
                foreach (REWARD reward in RewardArray)
                {
                    reward.SpawnerIdentifier = _ObjectSpawnerIdentifier;
                }
            }
        }
    }

    [UniqueIdentifier]
    public string UniqueIdentifier;

    internal bool _ItIsRevealed;

    /// <summary>
    /// Holds modelRenderer
    /// </summary>
    private Renderer _ModelRenderer;

    private NavMeshObstacle NavmeshObstacle;

    private bool ItHasRenderer = true;

    private bool ItHasVBug = true;

    /// <summary>
    /// Superclass abstract method
    /// Gets called after reactivation to proceed with interactable dependent actions.
    /// </summary>
    public abstract void ReactivateAfterLoad();

    /// <summary>
    /// Enumerator for different interaction modes
    /// </summary>
    public enum INTERACTION_MODE
    {
        Inactive,
        WordComplete,
        WaitingForHit,
        Changing,
        Active,
        Dead
    };

    /// <summary>
    /// Event Handler class for the CurrectModeChanged event
    /// </summary>
    public delegate void CurrentModeChangedHandler(INTERACTION_MODE new_mode, INTERACTION_MODE previous_mode);

    /// <summary>
    /// Event Handler class for the OnItIsRevealedChange event
    /// </summary>
    public delegate void IsRevealedChangedHandler(bool new_value);

    /// <summary>
    /// Event initialization for the CurrectModeChanged event
    /// </summary>
    public event CurrentModeChangedHandler OnCurrentModeChanged;

    /// <summary>
    /// Event initialization for the OnItIsRevealedChange event
    /// </summary>
    public event IsRevealedChangedHandler OnItIsRevealedChanged;

    /// <summary>
    /// Changes the interaction mode, processes it and notifies the listeners
    /// </summary>
    public void SetMode(INTERACTION_MODE new_mode, bool it_is_after_reload = false)
    {
        if (CurrentMode == new_mode) 
            return;

        INTERACTION_MODE previous_mode = CurrentMode;

        if (CurrentMode == INTERACTION_MODE.Dead) 
        {
            Debug.LogWarning("trying to resurrect dead object: " + name);
        }

        CurrentMode = new_mode;

        ProcessNewMode(new_mode, it_is_after_reload);

        if (OnCurrentModeChanged != null)
            OnCurrentModeChanged(new_mode, previous_mode);
    }

    /// <summary>
    /// Unity function
    /// </summary>
    protected virtual void Awake() {

        ItHasVBug = true;

        CheckGuid();

        // Do Awake only if it is a game instance
        if (!Application.isPlaying)
            return;

        // Typing an instance of REWARD_SPAWNER is optional but 
        // is a good way for object that do not need rewards getting set as dead at game reload.
        RewardSpawner = GetComponent<REWARD_SPAWNER>();

        RewardArray = GetComponents<REWARD>();

        // REWARD_CAMERA_TRAVELLING
        // REWARD_HIDE_HUD_TEXT
        // REWARD_HUD_TEXT
        // REWARD_MOVE_TO
        // REWARD_POINT
        
        RewardTypeExcludedAfterReload = new List<Type>(3);

        RewardTypeExcludedAfterReload.Add(typeof(REWARD_CAMERA_TRAVELLING));
        RewardTypeExcludedAfterReload.Add(typeof(REWARD_HIDE_HUD_TEXT));
        RewardTypeExcludedAfterReload.Add(typeof(REWARD_HUD_TEXT));
        RewardTypeExcludedAfterReload.Add(typeof(REWARD_MOVE_TO));
        RewardTypeExcludedAfterReload.Add(typeof(REWARD_POINT));

        foreach (REWARD reward in RewardArray) {
            reward.SpawnerIdentifier = UniqueIdentifier;
        }

        NavmeshObstacle = GetComponentInChildren<NavMeshObstacle>();

        if (NavmeshObstacle != null)
        {
            NavmeshObstacle.carving = false;
        }
    }

    private void CheckGuid()
    {
        // Only do this in editor or in edit mode
        if (Application.isEditor && !Application.isPlaying)
        {
            if (String.IsNullOrEmpty(UniqueIdentifier)
                || (UNIQUE_ID_REGISTRY.HasId(UniqueIdentifier) && GetInstanceID() != UNIQUE_ID_REGISTRY.GetInstanceId(UniqueIdentifier)))
            {
                if (String.IsNullOrEmpty(UniqueIdentifier))
                {
                    Debug.LogWarning("Awake: Identifier Generated for " + name);
                }
                else
                {
                    Debug.LogWarning("Awake: Identifier was existing for " + name);
                }

                UniqueIdentifier = Guid.NewGuid().ToString();
            }

            UNIQUE_ID_REGISTRY.Register(UniqueIdentifier, GetInstanceID());

            // Add a script to show the guid on the inspector
            if (GetComponent<vBugGameObjectReflectable>() == null)
            {
                gameObject.AddComponent<vBugGameObjectReflectable>();
            }
        }
        // Remove the visual bug only when it is playing
        else if (ItHasVBug)
        {
            ItHasVBug = false;
            Destroy(GetComponent<vBugGameObjectReflectable>());
        }
    }

    /// <summary>
    /// Interactable method to set a sound parameter (used for several assets to do a similar thing)
    /// </summary>
    protected void SoundParameterTransition(string parameter_name, bool it_goes_up) 
    {
        if (it_goes_up)
        {
            StartCoroutine(SmoothParameter(parameter_name, 2f, 0f, 0.99f));
        }
        else
        {
            StartCoroutine(SmoothParameter(parameter_name, 2f, 0.99f, 0f));
        }
    }

    /// <summary>
    /// Coroutine to set the sound parameter
    /// </summary>
    protected IEnumerator SmoothParameter(string parameter_name, float time, float from, float to) 
    {
        float starting_time = time;
        while (time > 0f)
        {
            time -= Time.deltaTime;
            GAMEOBJECT_MANAGER.CurrentLevel.SetSoundParameterValue(
                parameter_name, 
                Mathf.Lerp(from, to, 1 - time / starting_time),
                false, 
                false);
            yield return null;
        }

        GAMEOBJECT_MANAGER.CurrentLevel.SetSoundParameterValue(parameter_name, to, false, true);
        yield break;
    }

    /// <summary>
    /// Method that activates all the awarded actions throughout the tile 
    /// </summary>
    protected void UnlockReward(bool it_is_after_reload)
    {
        // Activate any reward spawner attached
        if (RewardSpawner != null)
        {
            RewardSpawner.Activate();
        }

        // Activate any rewards attached
        if (RewardArray != null)
        {
            for (int i = 0; i < RewardArray.Length; i++)
            {
                if (it_is_after_reload)
                {
                    if (!RewardTypeExcludedAfterReload.Contains(RewardArray[i].GetType()))
                    {
                        RewardArray[i].Activate(it_is_after_reload, null);
                    }
                }
                else
                {
                    RewardArray[i].Activate(it_is_after_reload, null);
                }
            }
        }
    }

    /// <summary>
    /// Unity function
    /// </summary>
    protected virtual void LateUpdate()
    {
        // Sustain the fact that the identifier is unique
        CheckGuid();
    }

    protected virtual void OnDestroy()
    {
        if (Application.isEditor && !Application.isPlaying)
        {
            UNIQUE_ID_REGISTRY.Deregister(UniqueIdentifier);
        }
    }

    /// <summary>
    /// Private method that concentrates the state processing for the interaction
    /// </summary>
    private void ProcessNewMode(INTERACTION_MODE new_mode, bool it_is_after_reload)
    {
        switch (new_mode)
        {   
            case INTERACTION_MODE.Dead:
                UnlockReward(it_is_after_reload);

                // Final cleanup once all rewards have been actioned
                PLAYER_INTEREST text_player_interest = GetComponent<PLAYER_INTEREST>();
                if (text_player_interest != null)
                {
                    Destroy(text_player_interest);
                }
                break;
            case INTERACTION_MODE.Changing:
                // No need to activate rewards - already done on death
                if (GAMEOBJECT_MANAGER.ScoreManager != null && PointsOnDeath > 0)
                {
                    GAMEOBJECT_MANAGER.ScoreManager.AddInspiration(PointsOnDeath, transform.position);
                }
                
                return;
            default:
                break;
        }

    }
}
