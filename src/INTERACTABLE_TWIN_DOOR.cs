/*
 * Runs one of a pair of sibling doors that open only when both halves of a split word are typed.
 * On the first dictionary load, whichever door fills first splits one entry on "||" and gives each
 * door one half. Typing a door's word puts it in Changing, which plays its opening animation. The
 * next Update makes it Active and checks the twin. If the twin is Changing or Active, both doors
 * go Dead and the shared nav obstacle stops carving. Otherwise the door closes after
 * ActivationDuration seconds and offers its word again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class INTERACTABLE_TWIN_DOOR : INTERACTABLE_WORLD_TEXT
{

    /// <summary>
    /// Chooses between the left and right animation clips for both opening and closing.
    /// </summary>
    public bool IsLeft = false;
    /// <summary>
    /// Seconds an opened door waits for its twin before closing; with 60, that is about 3600 frames
    /// at 60 fps.
    /// </summary>
    public float ActivationDuration = 60.0f;
    public int WordCount = 1;

    // Private data
    private float CurrentActivationTimer;
    private Animation DoorAnimation;
    private UnityEngine.NavMeshObstacle NavObstacle;
    /// <summary>
    /// Set in Awake; FillWordArray and TryUnlocking use it without a null check, so the parent must
    /// hold a second door.
    /// </summary>
    private INTERACTABLE_TWIN_DOOR Twin;

    /// <summary>
    /// A door restored from a save skips straight to Dead, stops carving and takes its word out of
    /// typing.
    /// </summary>
    public override void ReactivateAfterLoad()
    {
        this.SetMode(INTERACTABLE_OBJECT.INTERACTION_MODE.Dead, true);
        NavObstacle.carving = false;
        GAMEOBJECT_MANAGER.TypingManager.RemoveWorldText(this);
    }


    protected override void Awake()
    {
        base.Awake();
        CurrentActivationTimer = 0.0f;

        // Find the twin door in the parent
        foreach (Transform child in transform.parent)
        {
            // If several sibling doors exist, the last one found other than this becomes the twin.
            INTERACTABLE_TWIN_DOOR door = child.GetComponent<INTERACTABLE_TWIN_DOOR>();
            if (door != null && door != this)
            {
                Twin = door;
            }
        }

        DoorAnimation = transform.parent.GetComponentInChildren<Animation>();
        // Requires a sibling named central_obstacle that carries a NavMeshObstacle.
        NavObstacle = transform.parent.FindChild("central_obstacle").GetComponent<UnityEngine.NavMeshObstacle>();

        DictionaryList.OnDictionaryLoaded += DictionaryList_OnDictionaryLoaded;
        this.OnCurrentModeChanged += INTERACTABLE_TWIN_DOOR_OnCurrentModeChanged;
    }

    protected override void DictionaryList_OnDictionaryLoaded()
    {
        FillWordArray();
    }

    protected override void FillWordArray()
    {
        // The first door to run fills both lists, so the twin's own call sees a non-null list and
        // keeps the paired half.
        if (WordArray == null)
        {
            // We have to create two words that are twins of each other
            WordArray = new System.Collections.Generic.List<string>(GetNumberOfWordsRequired());
            Twin.WordArray = new System.Collections.Generic.List<string>(GetNumberOfWordsRequired());

            // First get a word 
            string word = GetNewWord();

            // Only logs; the returned string is still split and used below.
            if (word == "NO_WORD")
                Debug.Log("Could not find a word for " + DictionaryCategory);

            // For "a||b", this door gets "a" and the twin gets "b". RemoveEmptyEntries turns "a||"
            // into one part, which takes the fallback.
            string[] twin_words = word.Split(new[] { "||" }, StringSplitOptions.RemoveEmptyEntries);

            // Entries with one part or more than two, such as "a||b||c", give both doors the whole
            // string.
            if (twin_words.Length != 2)
            {
                Debug.LogWarning("Twin word does not come in pair in category " + DictionaryCategory + " - returns " + word);
                WordArray.Add(word);
                Twin.WordArray.Add(word);
            }
            else
            {
                WordArray.Add(twin_words[0]);
                Twin.WordArray.Add(twin_words[1]);
            }
        }
    }

    protected override int GetNumberOfWordsRequired()
    {
        return WordCount;
    }


    protected override void Update()
    {
        // While paused, the activation timer does not advance.
        if (!Application.isPlaying || GAMEOBJECT_MANAGER.GameController.GameIsPaused)
            return;

        base.Update();
        switch (CurrentMode)
        {
            case INTERACTABLE_OBJECT.INTERACTION_MODE.Active:
                CurrentActivationTimer += Time.deltaTime;
                if (CurrentActivationTimer >= ActivationDuration)
                {
                    // Resetting here gives the next opening the full duration.
                    CurrentActivationTimer = 0.0f;
                    this.SetMode(INTERACTABLE_OBJECT.INTERACTION_MODE.Inactive);
                    HardReset();
                    FMOD_StudioSystem.instance.PlayOneShot("event:/Sfx/Assets/StatueClose", this.transform.position, GAMEOBJECT_MANAGER.ProfileManager.GetCurrentProfile().EffectVolume);
                    if (IsLeft)
                    {
                        DoorAnimation.PlayQueued("anim_left_R");
                    }
                    else
                    {
                        DoorAnimation.PlayQueued("anim_right_R");
                    }
                    // The word is offered again. If typing is in progress, it also becomes an
                    // active text right away.
                    GAMEOBJECT_MANAGER.TypingManager.AddWorldText(this);

                    if (GAMEOBJECT_MANAGER.TypingManager.IsWriting())
                    {
                        this.ChangeRenderer(true);
                        GAMEOBJECT_MANAGER.TypingManager.AddActiveText(this, false);
                    }
                    else
                    {
                        this.ChangeRenderer(false);
                    }

                }
                break;
            // Changing lasts a single frame: it becomes Active, then the twin is checked.
            case INTERACTABLE_OBJECT.INTERACTION_MODE.Changing:
                this.SetMode(INTERACTABLE_OBJECT.INTERACTION_MODE.Active);
                TryUnlocking();
                break;

        }
    }

    private void INTERACTABLE_TWIN_DOOR_OnCurrentModeChanged(INTERACTABLE_OBJECT.INTERACTION_MODE new_mode,INTERACTABLE_OBJECT.INTERACTION_MODE previous_mode)
    {
        switch(new_mode)
        {
            case INTERACTABLE_OBJECT.INTERACTION_MODE.Changing:
                GAMEOBJECT_MANAGER.TypingManager.RemoveWorldText(this);
                FMOD_StudioSystem.instance.PlayOneShot("event:/Sfx/Assets/StatueOpen", this.transform.position, GAMEOBJECT_MANAGER.ProfileManager.GetCurrentProfile().EffectVolume);
                if (IsLeft)
                {
                    DoorAnimation.PlayQueued("anim_left");
                }
                else
                {
                    DoorAnimation.PlayQueued("anim_right");
                }
                break;
            case INTERACTABLE_OBJECT.INTERACTION_MODE.Dead:
                // Plays the opening animation only for a door that reaches Dead without having
                // opened, such as one killed while Inactive.
                if (previous_mode != INTERACTABLE_OBJECT.INTERACTION_MODE.Changing &&
                    previous_mode != INTERACTABLE_OBJECT.INTERACTION_MODE.Active)
                {
                    if (IsLeft)
                    {
                        DoorAnimation.PlayQueued("anim_left");
                    }
                    else
                    {
                        DoorAnimation.PlayQueued("anim_right");
                    }
                }
                // Clears _IsActive on every material of every renderer under the shared parent, so
                // the whole pair's visuals change.
                Renderer[] renderers = transform.parent.GetComponentsInChildren<Renderer>();
                
                for (int i = 0; i < renderers.Length; ++i)
                {
                    Material[] materials = renderers[i].materials;
                    for (int j = 0; j < materials.Length; ++j)
                    {
                        materials[j].SetFloat("_IsActive", 0.0f);
                    }
                }
                // Records this door's identifier with the tile manager as used.
                GAMEOBJECT_MANAGER.TileManagerLayer.RegisterUsedInteractable(this.UniqueIdentifier);
                break;
        }
    }

    private void TryUnlocking()
    {
        // A Changing twin also counts, since it may have been typed in the same frame but not yet
        // updated to Active.
        if (Twin.CurrentMode == INTERACTABLE_OBJECT.INTERACTION_MODE.Changing || Twin.CurrentMode == INTERACTABLE_OBJECT.INTERACTION_MODE.Active)
        {
            Twin.SetMode(INTERACTABLE_OBJECT.INTERACTION_MODE.Dead);
            this.SetMode(INTERACTABLE_OBJECT.INTERACTION_MODE.Dead);
            // Turning carving off clears the obstacle from the nav mesh, so agents can path
            // through the opened doors.
            NavObstacle.carving = false;
        }
    }
}
