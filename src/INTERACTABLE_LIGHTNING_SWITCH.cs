using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// <para> This script is to an interactable word object that flips the symbols of all switches of the same kind </para>
/// </summary>
public class INTERACTABLE_LIGHTNING_SWITCH : INTERACTABLE_WORLD_TEXT
{
    /// <summary>
    /// Enum of switch types to be used in the inspector
    /// </summary>
    public enum SWITCH_TYPE { Empty, Full };

    /// <summary>
    /// Chosen switch type to be used in the inspector
    /// </summary>
    public SWITCH_TYPE SwitchType;
    
    /// <summary>
    /// delegate for the event of flipping the switch
    /// </summary>
    public delegate void LightningSwitchFlippedHandler(SWITCH_TYPE switch_type, bool it_is_on);

    /// <summary>
    /// Initialization to the event of flipping the switch
    /// </summary>
    public event LightningSwitchFlippedHandler OnLightningSwitchFlip;

    /// <summary>
    /// Time between activation;
    /// </summary>
    public float TimeToReactivate = 1.0f;

    /// <summary>
    /// Holds whether this switch symbol is up or down
    /// </summary>
    private bool ItIsUp;

    /// <summary>
    /// Holds whether this switch is active or not
    /// </summary>
    private bool ItIsActivated;

    /// <summary>
    /// Timer of reactivation
    /// </summary>
    private float ReactivationTimer;

    /// <summary>
    /// List of associated switches
    /// </summary>
    private List<INTERACTABLE_LIGHTNING_SWITCH> SameKindSwitchArray;

    private GameObject Symbol;

    /// <summary>
    /// Interactable, just because this object has been activated before, resets to world text. 
    /// This method activates the switch again skipping the writing.
    /// </summary>
    public override void ReactivateAfterLoad() {

        // Replays one flip after a load without sound, without registering, and without the
        // reactivation timer.
        ActivateAll();
        ItIsActivated = true;

        if (OnLightningSwitchFlip != null)
        {
            OnLightningSwitchFlip(SwitchType, ItIsUp);
        }
    }

    /// <summary>
    /// Unity function
    /// http://docs.unity3d.com/ScriptReference/MonoBehaviour.Awake.html
    /// </summary>
    protected override void Awake() 
    {
        // Collects the switches that exist at this point, including this one. Each switch builds
        // its own list of switches of the same type.
        INTERACTABLE_LIGHTNING_SWITCH[] all_switches = FindObjectsOfType<INTERACTABLE_LIGHTNING_SWITCH>();

        base.Awake();

        if (!Application.isPlaying)
            return;

        SameKindSwitchArray = new List<INTERACTABLE_LIGHTNING_SWITCH>();

        foreach(INTERACTABLE_LIGHTNING_SWITCH switch_instance in all_switches)
        {
            if(switch_instance.SwitchType == SwitchType)
            {
                SameKindSwitchArray.Add(switch_instance);
            }
        }

        // Keeps only the symbol that matches the type and destroys the other. Both children must
        // be named symbol1 and symbol2.
        switch (SwitchType)
        {
            case SWITCH_TYPE.Empty:
                Symbol = transform.FindChild("symbol1").gameObject;
                Destroy(transform.FindChild("symbol2").gameObject);
                break;
            case SWITCH_TYPE.Full:
                Symbol = transform.FindChild("symbol2").gameObject;
                Destroy(transform.FindChild("symbol1").gameObject);
                break;
            default:
                break;
        }

        // Listen to mode changes and to the map being loaded
        this.OnCurrentModeChanged += new INTERACTABLE_OBJECT.CurrentModeChangedHandler(INTERACTABLE_LIGHTNING_SWITCH_OnCurrentModeChanged);
        // When the map loads, the current symbol state is broadcast so listeners can match it.
        GAMEOBJECT_MANAGER.TileManagerLayer.OnMapLoaded += new TILE_ORGANIZER.MapWasLoadedHandler(TileManagerLayer_OnMapLoaded);

        ItIsUp = true;
        ItIsActivated = false;
    }

    protected override int GetNumberOfWordsRequired() 
    {
        return 1;
    }

    /// <summary>
    /// Unity function
    /// </summary>
    protected override void Start() 
    {
        base.Start();
    }

    /// <summary>
    /// Unity function
    /// </summary>
    protected override void Update() {

        // Do nothing if it is the map creator scene or if the game is paused
        if (!Application.isPlaying || GAMEOBJECT_MANAGER.GameController.GameIsPaused)
            return;

        // Call original update method
        base.Update();

        // Counts down from TimeToReactivate, which is set on each flip. At zero, the word is reset
        // and offered for typing again.
        if (ReactivationTimer > 0f) {
            ReactivationTimer -= Time.deltaTime;
            if (ReactivationTimer <= 0f) {

                HardReset();

                SetMode(INTERACTION_MODE.Inactive, false);

                GAMEOBJECT_MANAGER.TypingManager.AddWorldText(this);
                if (GAMEOBJECT_MANAGER.TypingManager.IsWriting()) {
                    ChangeRenderer(true);
                    GAMEOBJECT_MANAGER.TypingManager.AddActiveText(this, false);
                } else {
                    ChangeRenderer(false);
                }
            }
        }
    }

    /// <summary>
    /// Method to flip all symbols of the switches
    /// </summary>
    private void ActivateAll() 
    {
        // Only switches with the same type are included in the list

        bool it_is_now_up = !ItIsUp;

        // Every switch of this type, this one included, takes the opposite of this switch's state
        // and turns its symbol by 180 degrees, which keeps all of them in step.
        foreach (INTERACTABLE_LIGHTNING_SWITCH switch_instance in SameKindSwitchArray) {
            switch_instance.Symbol.transform.Rotate(new Vector3(180f,0f,0f));

            switch_instance.ItIsUp = it_is_now_up;
        }
    }

    /// <summary>
    /// Event Handler for when the CurrentModeChanged event is triggered.
    /// </summary>
    private void INTERACTABLE_LIGHTNING_SWITCH_OnCurrentModeChanged(INTERACTABLE_OBJECT.INTERACTION_MODE new_mode, INTERACTABLE_OBJECT.INTERACTION_MODE previous_mode)
    {
        switch (new_mode)
        {
            // If the current mode is changing, the switch word is flipped
            case INTERACTABLE_OBJECT.INTERACTION_MODE.Changing:

                // Switch from changin to active so it doesnt need a second activation
                SetMode(INTERACTION_MODE.Active, false);

                // Rewards are activated each time the mode becomes Changing, not only on the first
                // flip.
                foreach (REWARD reward_to_unlock in RewardArray)
                {
                    reward_to_unlock.Activate(false, null);
                }
                break;

            // If it is active, all switches flip
            case INTERACTABLE_OBJECT.INTERACTION_MODE.Active:

                ActivateAll();

                // Odd flips register the switch as used and even flips remove it, so what is
                // recorded is whether it stands flipped.
                ItIsActivated = !ItIsActivated;

                if (ItIsActivated)
                {
                    GAMEOBJECT_MANAGER.TileManagerLayer.RegisterUsedInteractable(UniqueIdentifier);
                }
                else
                {
                    GAMEOBJECT_MANAGER.TileManagerLayer.RemoveUsedInteractable(UniqueIdentifier);
                }

                FMOD_StudioSystem.instance.PlayOneShot("event:/Sfx/Assets/MetalDoor", this.transform.position, GAMEOBJECT_MANAGER.ProfileManager.GetCurrentProfile().EffectVolume);

                if (OnLightningSwitchFlip != null)
                {
                    // Listeners receive the switch type and the symbol state after the flip.
                    OnLightningSwitchFlip(SwitchType, ItIsUp);
                }

                ReactivationTimer = TimeToReactivate;
                // start event countdown to update again
                break;
        }
    }

    private void TileManagerLayer_OnMapLoaded()
    {
        if (OnLightningSwitchFlip != null)
        {
            OnLightningSwitchFlip(SwitchType, ItIsUp);
        }
    }
} 
