/*
 * Controls a hub door that opens once the global inspiration score reaches PointsRequiredCount.
 * Awake finds the HUD panel and the door's effect and interest components. Start checks the
 * current score and subscribes to score changes, so the unlock effect plays once, either at start
 * or when the threshold is crossed. While the player stands in the trigger with enough points, the
 * door moves the player, records its id, unlocks its layer and marks itself dead. Update shows the
 * required points while the player is near, and ReactivateAfterLoad replays the used state after a
 * reload.
 */
using TMPro;
using UnityEngine;

/// <summary>
/// Handles a hub door
/// </summary>
public class TILE_HUB_DOOR : INTERACTABLE_OBJECT
{
    public delegate void VoidHandler();

    /// <summary>
    /// Event thrown when a door opens
    /// </summary>
    public static event VoidHandler OnOpenedChange;

    /// <summary>
    /// When true, OnTriggerEnter activates every reward for any collider that enters, and
    /// OnTriggerStay returns at once, so the points check and the teleport are bypassed.
    /// </summary>
    [Header("False to use controls otherwise play cinematic on START")]
    public bool DEBUG_AlwaysPlayCinematic;

    [Tooltip("How many points will be required to open this door?")]
    public int PointsRequiredCount;

    /// <summary>
    /// Passed unchanged to UnlockLayer when the door is used; the default -1 is forwarded as is.
    /// </summary>
    public int LayerIndex = -1;

    /// <summary>
    /// Compared against a squared distance, so 6.0 shows the panel within about 2.45 units, the
    /// square root of 6.
    /// </summary>
    public float SquaredDistanceToPlayerForInformation = 6.0f;

    /// <summary>EFFECT_HUB_DOOR component</summary>
    private EFFECT_HUB_DOOR DoorEffect;

    /// <summary>Points required GAMEOBJECT</summary>
    private GameObject HudInfo;

    /// <summary>If this door already appeared on the screen (don't display twice)</summary>
    private bool ItWasDisplayed;

    /// <summary>If this door was already unlocked</summary>
    private bool ItIsUnlocked;

    /// <summary>PlayerInterest component</summary>
    private PLAYER_INTEREST PlayerInterest;

    /// <summary>
    /// Reactivate after a scene transition
    /// </summary>
    public override void ReactivateAfterLoad()
    {
        // Puts the door straight into its dead state. Only rewards whose exact type is one of the
        // two GameObject rewards are replayed, because GetType equality does not match subclasses.
        SetMode(INTERACTION_MODE.Dead, true);
        foreach (REWARD reward in RewardArray)
        {
            if (reward.GetType() == typeof(REWARD_DEACTIVATE_GAMEOBJECT))
            {
                reward.Activate(true);
            }
            else if (reward.GetType() == typeof(REWARD_ACTIVATE_GAMEOBJECT))
            {
                reward.Activate(true);
            }
        }

        DoorEffect.Die(true);

        // A used door drops its interest component entirely rather than only deactivating it.
        if (PlayerInterest != null)
        {
            Destroy(PlayerInterest);
        }
    }

    /// <summary>
    /// Initialize essential components
    /// </summary>
    protected override void Awake()
    {
        // If main_parent is absent, HudInfo stays null and Update never shows the panel.
        GameObject parent = GameObject.Find("main_parent");
        base.Awake();
        if (parent != null)
        {
            Transform panel = parent.transform.Find("HUDManager/HudCanvas/DoorInfoDisplay");
            HudInfo = panel.gameObject;
            HudInfo.SetActive(false);
        }

        DoorEffect = GetComponent<EFFECT_HUB_DOOR>();
        PlayerInterest = GetComponent<PLAYER_INTEREST>();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // Undoes the subscription made in Start, with the same null guard.
        if (GAMEOBJECT_MANAGER.ScoreManager != null)
            GAMEOBJECT_MANAGER.ScoreManager.OnGlobalInspirationChange -= ScoreManager_OnGlobalInspirationChange;
    }

    /// <summary>
    /// Used if cinematic started e.g speedrun
    /// </summary>
    /// <param name="other">Trigger collider component</param>
    private void OnTriggerEnter(Collider other)
    {
        if (DEBUG_AlwaysPlayCinematic)
        {
            foreach (REWARD reward in RewardArray)
            {
                reward.Activate(false, null);
            }
        }
    }

    /// <summary>
    /// Handle collision with player
    /// </summary>
    /// <param name="other">Cllider</param>
    private void OnTriggerStay(Collider other)
    {
        if (DEBUG_AlwaysPlayCinematic)
        {
            return;
        }

        // Runs on every physics step while the player stays inside, until SetMode marks the door
        // dead. The check reads the live global total, not ItIsUnlocked.
        if ((other.CompareTag("Player")) && CurrentMode != INTERACTION_MODE.Dead && GAMEOBJECT_MANAGER.ScoreManager.InspirationPointGlobal >= PointsRequiredCount)
        {
            //teleport player
            GAMEOBJECT_MANAGER.Player.GetComponent<PLAYER_MOVEMENT>().MoveToLocation(transform.position);
            // The id is recorded so that a later load can find this door and call
            // ReactivateAfterLoad on it.
            GAMEOBJECT_MANAGER.TileManagerLayer.RegisterUsedInteractable(UniqueIdentifier);
            GAMEOBJECT_MANAGER.TileManagerLayer.UnlockLayer(LayerIndex);
            if (HudInfo != null)
            {
                HudInfo.SetActive(false);
            }
            SetMode(INTERACTION_MODE.Dead, false);
            DoorEffect.Die(false);
        }
    }

    /// <summary>
    /// New inspiration value
    /// </summary>
    /// <param name="new_value">New value</param>
    private void ScoreManager_OnGlobalInspirationChange(float new_value)
    {
        // ItIsUnlocked makes the sound, effect and static event happen once. For example, with
        // PointsRequiredCount 10 and incoming values 9, 10 and 12, only 10 triggers.
        if (CurrentMode != INTERACTION_MODE.Dead && new_value >= PointsRequiredCount && !ItIsUnlocked)
        {
            ItIsUnlocked = true;
            FMOD_StudioSystem.instance.PlayOneShot("event:/Sfx/Fxs/Wind Rose", transform.position, GAMEOBJECT_MANAGER.ProfileManager.GetCurrentProfile().EffectVolume);
            DoorEffect.DisplayEffect();
            if (OnOpenedChange != null)
            {
                OnOpenedChange();
            }

            if (PlayerInterest != null)
            {
                PlayerInterest.ItIsActive = true;
            }
        }
    }

    /// <summary>
    /// Check inspiration points
    /// </summary>
    private void Start()
    {
        if (DoorEffect == null)
        {
            Debug.LogWarning("Did not find DoorEffect in: " + name, this);
        }

        // A door already affordable at start shows its effect silently, with no sound and no
        // OnOpenedChange. Otherwise the interest component stays off until the score handler
        // enables it. A missing DoorEffect also takes the else branch.
        if (GAMEOBJECT_MANAGER.ScoreManager != null && GAMEOBJECT_MANAGER.ScoreManager.InspirationPointGlobal >= PointsRequiredCount && DoorEffect != null)
        {
            ItIsUnlocked = true;
            DoorEffect.DisplayEffect();
        }
        else if (PlayerInterest != null)
        {
            PlayerInterest.ItIsActive = false;
        }

        // Subscribed after the initial check so that only later changes reach the handler.
        if (GAMEOBJECT_MANAGER.ScoreManager != null)
            GAMEOBJECT_MANAGER.ScoreManager.OnGlobalInspirationChange += ScoreManager_OnGlobalInspirationChange;
    }

    /// <summary>
    /// Show or not door information according to distance
    /// </summary>
    private void Update()
    {
        if (GAMEOBJECT_MANAGER.GameController != null)
        {
            if (GAMEOBJECT_MANAGER.GameController.GameIsPaused)
            {
                return;
            }
        }

        if (GAMEOBJECT_MANAGER.Player == null)
        {
            return;
        }

        // Doors with PointsRequiredCount 0 never show the panel.
        if (HudInfo != null && PointsRequiredCount > 0 && Vector3.SqrMagnitude(GAMEOBJECT_MANAGER.Player.transform.position - transform.position) < SquaredDistanceToPlayerForInformation)
        {
            // ItWasDisplayed limits the text update and panel activation to once per approach, not
            // once per frame.
            if (!ItWasDisplayed && CurrentMode != INTERACTION_MODE.Dead)
            {
                TextMeshProUGUI text = HudInfo.transform.Find("DoorPoints").GetComponent<TextMeshProUGUI>();
                ItWasDisplayed = true;
                text.text = PointsRequiredCount.ToString();
                HudInfo.SetActive(true);
            }
        }
        else if (ItWasDisplayed)
        {
            // Leaving the range clears the flag so the next approach shows the panel again.
            ItWasDisplayed = false;
            HudInfo.SetActive(false);
        }
    }

}
