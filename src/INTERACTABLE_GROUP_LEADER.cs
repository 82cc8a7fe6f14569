using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// <para> This script is to an interactable word object that spawns assets and visual and sound effects around it </para>
/// </summary>
public class INTERACTABLE_GROUP_LEADER : INTERACTABLE_WORLD_TEXT
{
    public Material AlternativeMaterial;

    public INTERACTABLE_GROUP_FOLLOWER[] InteractableGroupArray;

    public bool ItUsesChildren;

    /// <summary>
    /// Number of words required to complete the spawn
    /// </summary>
    public int WordCount = 1;

    public float StartingSolidity;

    public float TargetSolidity;

    public float TimeToChange = 5.0f;

    private List<GameObject> AffectedGameObjectList;

    private float CurrentSolidity;

    private float Timer;

    /// <summary>
    /// Interactable, just because this object has been activated before, resets to world text. 
    /// This method activates the group again skipping the writing.
    /// </summary>
    public override void ReactivateAfterLoad()
    {
        // Jumps straight to the end state of a change without the timed blend. This mirrors the
        // end of Update, including the swap of starting and target solidity.
        CurrentSolidity = TargetSolidity;
        UpdateObjectsSolidity(AlternativeMaterial);

        SetMode(INTERACTION_MODE.Dead, true);
        // The two values swap so that a later change runs back the other way. For example, start 0
        // and target 1 become start 1 and target 0.
        TargetSolidity = StartingSolidity;
        StartingSolidity = CurrentSolidity;
        Timer = 0;

        ChangeRenderer(false);

        // Don't count this group as available for reveal
        GAMEOBJECT_MANAGER.TypingManager.RemoveWorldText(this);

        // AffectedGameObjectList is built in Start. SendMessage requires a receiver by default, so
        // every listed object needs a SwitchBehavior method.
        foreach (GameObject tree_asset in AffectedGameObjectList)
        {
            tree_asset.SendMessage("SwitchBehavior", MagicType);
        }
    }

    /// <summary>
    /// Called by the RemainingWordCount property 
    /// </summary>
    /// <returns> Number of words required to complete the event </returns>
    protected override int GetNumberOfWordsRequired() {
        return WordCount;
    }

    /// <summary>
    /// Unity function
    /// </summary>
    protected override void Start() {

        base.Start();

        if (!Application.isPlaying)
            return;

        CurrentSolidity = StartingSolidity;
        Timer = 0;
        AffectedGameObjectList = new List<GameObject>();

        // With children, only direct children that have a Renderer are used. Otherwise, null
        // entries in the array are skipped.
        if (ItUsesChildren)
        {
            // Store the vegetation or members of the group in a list

            foreach (Transform vegetation in transform)
            {
                if (vegetation.GetComponent<Renderer>() != null)
                {
                    AffectedGameObjectList.Add(vegetation.gameObject);
                }
            }
        } else
        {
            foreach (INTERACTABLE_GROUP_FOLLOWER group_asset in InteractableGroupArray)
            {
                if (group_asset != null)
                {
                    AffectedGameObjectList.Add(group_asset.gameObject);
                }
            }
        }

        // The leader itself is affected too when it has a Renderer.
        if (gameObject.GetComponent<Renderer>() != null)
        {
            AffectedGameObjectList.Add(gameObject);
        }

        ChangeRenderer(false);

        // When the current mode changes, call method to do extra functionality
        OnCurrentModeChanged += new CurrentModeChangedHandler(INTERACTABLE_GROUP_LEADER_OnCurrentModeChanged);
    }

    void INTERACTABLE_GROUP_LEADER_OnCurrentModeChanged(INTERACTION_MODE new_mode, INTERACTION_MODE previous_mode)
    {
        if (new_mode == INTERACTION_MODE.Changing)
        {
            foreach (GameObject object_asset in AffectedGameObjectList)
            {
                object_asset.SendMessage("StartChanging");
            }

            ChangeRenderer(false);

            // The material is swapped once, when the change begins. Update then only moves
            // _Solidity.
            UpdateObjectsSolidity(AlternativeMaterial);

            GAMEOBJECT_MANAGER.TileManagerLayer.RegisterUsedInteractable(UniqueIdentifier);
        }
    }

    /// <summary>
    /// Unity function
    /// </summary>
    protected override void Update()
    {
        // Do nothing if it is the map creator scene or if the game is paused
        if (!Application.isPlaying || GAMEOBJECT_MANAGER.GameController.GameIsPaused)
            return;

        // Call original update method
        base.Update();

        if (CurrentMode == INTERACTION_MODE.Changing)
        {
            Timer += Time.deltaTime;

            // Lerp clamps its fraction to [0, 1]. For example, Timer 2.5 with TimeToChange 5 gives
            // the midpoint.
            CurrentSolidity = Mathf.Lerp(StartingSolidity, TargetSolidity, Timer / TimeToChange);

            UpdateObjectsSolidity();

            // On this frame the fraction is at least 1, so CurrentSolidity equals TargetSolidity
            // before the swap below.
            if (Timer >= TimeToChange)
            {
                SetMode(INTERACTION_MODE.Dead, false);
                TargetSolidity = StartingSolidity;
                StartingSolidity = CurrentSolidity;
                Timer = 0;

                ChangeRenderer(false);



                foreach (GameObject tree_asset in AffectedGameObjectList)
                {
                    tree_asset.SendMessage("SwitchBehavior", MagicType);

                }

                if (MagicType == MAGIC_TYPE.Ice)
                {

                    FMOD_StudioSystem.instance.PlayOneShot("event:/Sfx/Background/Bgrd Ice", this.transform.position, GAMEOBJECT_MANAGER.ProfileManager.GetCurrentProfile().EffectVolume);

                }


            }
        }
    }

    /// <summary>
    /// Updates the solidity of all affected objects, optionally replacing their material first.
    /// </summary>
    private void UpdateObjectsSolidity(Material new_material = null)
    {

        foreach (GameObject object_asset in AffectedGameObjectList)
        {
            if (new_material != null)
            {
                object_asset.GetComponent<Renderer>().material = new_material;
            }

            object_asset.GetComponent<Renderer>().material.SetFloat("_Solidity", CurrentSolidity);
        }
    }
}
