/*
 * Runs the typing mode in which the player types letters to complete on-screen words. World text
 * registers with this manager and stays hidden. While writing, revealed world text inside an inset
 * viewport becomes active, and interface text is always checked. Update feeds each typed character
 * through potential-switch handling, CheckForFirstLetter and CheckCurrentWord, which trims a
 * character no word accepts. LateUpdate refreshes visibility, applies queued additions and
 * removals to the active set, clears the typed string when nothing matches, and can leave writing
 * mode on its own. Only whether the player may toggle the mode is saved.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class TYPING_MANAGER : MonoBehaviour, ISaveable
{
    public delegate void TargetWordUpdatedHandler(INTERACTABLE_TEXT target, List<INTERACTABLE_TEXT> potential_target_array);
    public delegate void VoidHandler();
    public delegate void WordCompletedHandler(INTERACTABLE_TEXT owner_of_word);
    public delegate void WritingModeChangedHandler(bool it_can_write);
    public delegate void WrittenWordChangedHandler(string current_typing, int previous_length, INTERACTABLE_TEXT current_target);

    public event VoidHandler OnCombatEnded;
    public event VoidHandler OnCombatStarted;
    public event VoidHandler OnMisType;
    public event TargetWordUpdatedHandler OnTargetWordUpdated;
    public event WordCompletedHandler OnWordCompleted;
    public event WritingModeChangedHandler OnWritingModeChanged;
    public event WrittenWordChangedHandler OnWrittenWordChanged;

    /// <summary>
    /// Pixel inset on each side of the camera's screen rectangle; a word must lie inside the inset
    /// rectangle to count as visible.
    /// </summary>
    public Vector2 BoundDestructible = new Vector2(75f, 75f);

    /// <summary>
    /// Recomputed on every GetViewportBounds call.
    /// </summary>
    private static Rect ViewportBounds;
    private string _CurrentTyping;
    private INTERACTABLE_TEXT CurrentTextObject;
    private List<INTERACTABLE_TEXT> InterfaceTextArray;
    private bool ItIsWriting;
    /// <summary>
    /// Changed only by EnableTyping and DisableTyping; it gates only the mode toggle in Update, not
    /// typing itself.
    /// </summary>
    private bool ItIsEnabled;
    private bool ItHasMatchingWorldText;
    /// <summary>
    /// Persisted flag; when false the toggle control is ignored, though ToggleCombatMode still
    /// switches writing on and off.
    /// </summary>
    private bool PlayerCanChangeTypingMode;
    /// <summary>
    /// Lets OnMisType fire once per run of rejected keys; reset whenever a key is accepted or while
    /// not writing.
    /// </summary>
    private bool ItCanMistype;
    private List<INTERACTABLE_TEXT> PotentialSwitchArray;
    /// <summary>
    /// Additions and removals to ActiveTextArray are queued here and applied in LateUpdate, because
    /// the set is enumerated elsewhere, and changing a HashSet during enumeration throws.
    /// </summary>
    private List<INTERACTABLE_TEXT> TextToAdd;
    private List<INTERACTABLE_TEXT> TextToRemove;
    /// <summary>
    /// Words completed since writing mode was last toggled; automatic exit only happens after at
    /// least one.
    /// </summary>
    private int TypedWordCount;
    private HashSet<INTERACTABLE_TEXT> WorldTextArray;
    private HashSet<INTERACTABLE_TEXT> ActiveTextArray;

    /// <summary>
    /// Shows or hides the text based on the optional viewport check, and queues it for activation
    /// only when it is visible and writing mode is on.
    /// </summary>
    public void AddActiveText(INTERACTABLE_TEXT text, bool check_camera = false)
    {
        bool text_is_in_camera_view = true;

        if (ActiveTextArray == null)
        {
            return;
        }

        if (ActiveTextArray.Contains(text))
        {
            return;
        }

        if (check_camera)
        {
            text_is_in_camera_view = WordIsInViewport(text);
        }

        text.ChangeRenderer(text_is_in_camera_view);

        if (text_is_in_camera_view && IsWriting())
        {
            TextToAdd.Add(text);
        }
    }

    public void AddActiveText(List<INTERACTABLE_TEXT> text_array, bool check_camera = false)
    {
        foreach (var text in text_array)
        {
            AddActiveText(text, check_camera);
        }
    }

    public void AddWorldText(INTERACTABLE_TEXT text)
    {
        // Duplicates are ignored. New world text starts hidden and becomes active only if writing
        // or combat is under way and it is in view.
        if (WorldTextArray.Contains(text))
        {
            return;
        }

        WorldTextArray.Add(text);
        text.ChangeRenderer(false);

        if (ItIsWriting || ItIsInCombat)
        {
            AddActiveText(text, true);
        }
    }

    /// <summary>
    /// True when at least one active text has a magic type the MagicManager reports as available;
    /// false for an empty set.
    /// </summary>
    public bool CanPlayerTypeWords()
    {
        bool player_can_type = false;

        foreach (INTERACTABLE_TEXT trigger in ActiveTextArray)
        {
            if (GAMEOBJECT_MANAGER.MagicManager.IsMagicAvailable(trigger.MagicType))
            {
                player_can_type = true;
                break;
            }
        }

        return player_can_type;
    }

    /// <summary>
    /// Gets the active text array.
    /// </summary>
    /// <returns>The active text array.</returns>
    public HashSet<INTERACTABLE_TEXT> GetActiveTextArray()
    {
        return ActiveTextArray;
    }

    public void InitializeSave()
    {
        if (ES2.Exists(SaveFileName))
        {
            Load();
        }
        else
        {
            PlayerCanChangeTypingMode = true;
        }
    }

    public bool IsWriting()
    {
        return ItIsWriting;
    }

    public void Load()
    {
        if (ES2.Exists(SaveFileName + "?tag=PlayerCanChangeTypingMode"))
        {
            PlayerCanChangeTypingMode = ES2.Load<bool>(SaveFileName + "?tag=PlayerCanChangeTypingMode");
        }
        else
        {
            PlayerCanChangeTypingMode = true;
        }
    }

    /// <summary>
    /// Writing is switched off first, so the player is not left stuck in writing mode once toggling
    /// is locked.
    /// </summary>
    public void LockTypingMode()
    {
        ToggleWritingMode(false);
        PlayerCanChangeTypingMode = false;
        Save();
    }

    public bool PotentialMatchContainsWorldText()
    {
        return ItHasMatchingWorldText;
    }

    /// <summary>
    /// Registers <c>text</c> with the TypingManager.
    /// </summary>
    /// <param name="text">Text that will be registered.</param>
    public void RegisterInterfaceText(INTERACTABLE_TEXT text)
    {
        if (InterfaceTextArray != null && !InterfaceTextArray.Contains(text))
        {
            InterfaceTextArray.Add(text);
        }
    }

    public void RemoveActiveText(INTERACTABLE_TEXT text)
    {
        if (TextToRemove != null)
        {
            TextToRemove.Add(text);
        }
    }

    public void RemoveInterfaceText(INTERACTABLE_TEXT text)
    {
        if (InterfaceTextArray != null)
        {
            InterfaceTextArray.Remove(text);
        }
    }

    public void RemoveWorldText(INTERACTABLE_TEXT text)
    {
        WorldTextArray.Remove(text);
    }

    public void Save()
    {
        ES2.Save(PlayerCanChangeTypingMode, SaveFileName + "?tag=PlayerCanChangeTypingMode");
        // Writes the flag, then also triggers the game controller's save.
        GAMEOBJECT_MANAGER.GameController.Save();
    }

    public void StopWriting()
    {
        ToggleWritingMode(false);
    }

    public void ToggleCombatMode(bool it_is_a_combat)
    {
        ItIsInCombat = it_is_a_combat;

        ToggleWritingMode(it_is_a_combat);

        if (ItIsInCombat)
        {
            FMOD_StudioSystem.instance.PlayOneShot("event:/Sfx/Fxs/Fight In", transform.position,
                GAMEOBJECT_MANAGER.ProfileManager.GetCurrentProfile().EffectVolume);

            if (OnCombatStarted != null)
            {
                OnCombatStarted.Invoke();
            }
        }
        else
        {
            FMOD_StudioSystem.instance.PlayOneShot("event:/Sfx/Fxs/Fight Out", transform.position,
                GAMEOBJECT_MANAGER.ProfileManager.GetCurrentProfile().EffectVolume);

            if (OnCombatEnded != null)
            {
                OnCombatEnded.Invoke();
            }
        }
    }

    public void UnlockTypingMode()
    {
        PlayerCanChangeTypingMode = true;
        Save();
    }

    /// <summary>
    /// Records the old length before assigning, so listeners get it: going from "fi" to "fir"
    /// reports PreviousLength 2. No sound or event fires when the old or new value is null, or when
    /// the value is unchanged.
    /// </summary>
    public string CurrentTyping { get { return _CurrentTyping; } set
        {
            if (_CurrentTyping != null)
            {
                PreviousLength = _CurrentTyping.Length;
            }

            string previous_typing = _CurrentTyping;
            _CurrentTyping = value;

            if (previous_typing == null || _CurrentTyping == null)
            {
                return;
            }

            if (_CurrentTyping != previous_typing)
            {
                FMOD_StudioSystem.instance.PlayOneShot("event:/Sfx/Typing/TypingLetter", GAMEOBJECT_MANAGER.Player.transform.position,
                    GAMEOBJECT_MANAGER.ProfileManager.GetCurrentProfile().EffectVolume);

                if (OnWrittenWordChanged != null && _CurrentTyping != previous_typing)
                {
                    OnWrittenWordChanged.Invoke(_CurrentTyping, PreviousLength, CurrentTextObject);
                }
            }
        }
    }

    public bool ItIsInCombat { get; private set; }

    public int PreviousLength { get; private set; }

    public string SaveFileName { get { return "typing_manager.bin"; } }

    internal void DisableTyping()
    {
        ItIsEnabled = false;
    }

    internal void EnableTyping()
    {
        ItIsEnabled = true;
    }

    private void Awake()
    {
        // Set before the collections exist; the previous value is null, so the setter returns
        // early and fires no event.
        CurrentTyping = string.Empty;
        WorldTextArray = new HashSet<INTERACTABLE_TEXT>();
        InterfaceTextArray = new List<INTERACTABLE_TEXT>();
        ActiveTextArray = new HashSet<INTERACTABLE_TEXT>();
        TextToAdd = new List<INTERACTABLE_TEXT>();
        TextToRemove = new List<INTERACTABLE_TEXT>();
        PotentialSwitchArray = new List<INTERACTABLE_TEXT>();
        GAMEOBJECT_MANAGER.ProfileManager.OnSaveProfileChanged += ProfileManager_OnSaveProfileChanged;

        // Runs after the collections are created, and again on every profile change through the
        // handler.
        InitializeSave();
    }

    /// <summary>
    /// Offers the candidate string to every active and interface text of the selected or no magic
    /// type, and counts those still partway through a match. For example, "ab" plus 'x' gives
    /// "abx"; if no text accepts it, the count is 0 and it is trimmed back to "ab". A completion
    /// empties the string, which ends the active loop early and is not trimmed. Completed texts are
    /// taken out here, and the queue itself is cleared in LateUpdate.
    /// </summary>
    private void CheckCurrentWord(ref string new_typing)
    {
        int matching_word_count = 0;
        ItHasMatchingWorldText = false;

        foreach (var trigger in ActiveTextArray)
        {
            if (trigger.MagicType != MAGIC_TYPE.None && trigger.MagicType != GAMEOBJECT_MANAGER.MagicManager.CurrentSelectedMagic)
            {
                continue;
            }

            if (CheckText(ref new_typing, trigger))
            {
                ItHasMatchingWorldText = true;
                matching_word_count++;
            }

            if (new_typing.Length == 0)
            {
                break;
            }
        }

        for (int i = 0; i < InterfaceTextArray.Count; i++)
        {
            if (InterfaceTextArray[i].MagicType != MAGIC_TYPE.None && InterfaceTextArray[i].MagicType != GAMEOBJECT_MANAGER.MagicManager.CurrentSelectedMagic)
            {
                continue;
            }

            if (CheckText(ref new_typing, InterfaceTextArray[i]))
            {
                matching_word_count++;
            }
        }

        RemoveAll(ref ActiveTextArray, TextToRemove);
        RemoveAll(ref WorldTextArray, TextToRemove);

        if (new_typing.Length != 0 && matching_word_count == 0)
        {
            new_typing = new_typing.Substring(0, new_typing.Length - 1);
        }
    }

    /// <summary>
    /// Collects texts other than the current target whose remaining text starts with the typed
    /// letter; Update tests these on the next key as switch targets.
    /// </summary>
    private void CheckForFirstLetter(char first_letter)
    {
        foreach (var trigger in ActiveTextArray)
        {
            if (trigger.MagicType != MAGIC_TYPE.None && trigger.MagicType != GAMEOBJECT_MANAGER.MagicManager.CurrentSelectedMagic)
            {
                continue;
            }

            if (CurrentTextObject != trigger && trigger.GetCurrentText().StartsWith(first_letter.ToString()))
            {
                PotentialSwitchArray.Add(trigger);
            }
        }

        foreach (var trigger in InterfaceTextArray)
        {
            if (trigger.MagicType != MAGIC_TYPE.None && trigger.MagicType != GAMEOBJECT_MANAGER.MagicManager.CurrentSelectedMagic)
            {
                continue;
            }

            if (CurrentTextObject != trigger && trigger.GetCurrentText().StartsWith(first_letter.ToString()))
            {
                PotentialSwitchArray.Add(trigger);
            }
        }
    }

    /// <summary>
    /// Spaces are stripped before the text compares. Complete and NextWord raise OnWordCompleted,
    /// count a word and clear the string and target; only Complete removes the text from the active
    /// set. Incomplete makes the text the target and is the only result that returns true.
    /// </summary>
    private bool CheckText(ref string text_to_check, INTERACTABLE_TEXT trigger)
    {
        bool trigger_has_been_updated = false;

        var completion = trigger.UpdateText(text_to_check.Replace(" ", string.Empty), text_to_check.Replace(" ", string.Empty).Length);

        switch (completion)
        {
            case INTERACTABLE_TEXT.TEXT_COMPLETION.Complete:
            case INTERACTABLE_TEXT.TEXT_COMPLETION.NextWord:
                // For a one-letter completion, the letter is stored first so typing listeners see
                // it before the string is cleared.
                if (text_to_check.Length == 1)
                {
                    ItHasMatchingWorldText = true;
                    CurrentTyping = text_to_check;
                }

                if (OnWordCompleted != null)
                {
                    OnWordCompleted.Invoke(trigger);
                }
                TypedWordCount++;

                text_to_check = string.Empty;
                CurrentTextObject = null;
                PotentialSwitchArray.Clear();

                if (completion == INTERACTABLE_TEXT.TEXT_COMPLETION.Complete)
                {
                    RemoveActiveText(trigger);
                }

                break;
            case INTERACTABLE_TEXT.TEXT_COMPLETION.Incomplete:
                trigger_has_been_updated = true;

                if (OnTargetWordUpdated != null)
                {
                    OnTargetWordUpdated.Invoke(trigger, PotentialSwitchArray);
                }

                CurrentTextObject = trigger;
                PotentialSwitchArray.Clear();
                break;
            default:
                break;
        }

        return trigger_has_been_updated;
    }

    /// <summary>
    /// Rebuilds the active set from revealed world text in view, resetting and showing each. Null
    /// entries are collected and removed after the loop, because the set cannot change while
    /// enumerated.
    /// </summary>
    private void FillActiveTextArray()
    {
        var invalid_text_array = new List<INTERACTABLE_TEXT>();
        ActiveTextArray.Clear();

        foreach (var text in WorldTextArray)
        {
            if (text == null)
            {
                invalid_text_array.Add(text);
                continue;
            }

            if (!text.ItIsRevealed)
            {
                continue;
            }

            if(WordIsInViewport(text))
            {
                text.Reset();
                text.ChangeRenderer(true);
                ActiveTextArray.Add(text);
            }
        }

        RemoveAll(ref WorldTextArray, invalid_text_array);
    }

    private void GameController_OnSceneLoaded()
    {
        WorldTextArray.Clear();
    }

    private Rect GetViewportBounds()
    {
        // With a 1920x1080 camera and the default 75-pixel inset, the rectangle spans x 75 to 1845
        // and y 75 to 1005.
        ViewportBounds = new Rect(0f + BoundDestructible.x, 0f + BoundDestructible.y,
            GAMEOBJECT_MANAGER.FrustumCamera.pixelWidth - BoundDestructible.x * 2f, GAMEOBJECT_MANAGER.FrustumCamera.pixelHeight - BoundDestructible.y * 2f);

        return ViewportBounds;
    }

    /// <summary>
    /// Interface text is checked every frame even outside writing mode. If no text reports a match
    /// for the current string, the string is cleared.
    /// </summary>
    private void LateUpdate()
    {
        bool there_are_matching_actives = false;

        foreach(INTERACTABLE_TEXT text in InterfaceTextArray)
        {
            if(text == null)
            {
                continue;
            }

            if (text.CheckLetters(CurrentTyping))
            {
                there_are_matching_actives = true;
            }
        }

        if (ItIsWriting)
        {
            foreach (var text in ActiveTextArray)
            {
                if (text == null)
                {
                    RemoveActiveText(text);
                    continue;
                }

                if (text.CheckLetters(CurrentTyping))
                {
                    there_are_matching_actives = true;
                }

                // Non-UI text that leaves the inset viewport is hidden and queued for removal
                // rather than removed mid-loop.
                if (WordIsInViewport(text) == false && !text.IsUI())
                {
                    text.ChangeRenderer(false);
                    RemoveActiveText(text);
                }
            }

            foreach (var text in WorldTextArray)
            {
                if(text == null || !text.ItIsRevealed)
                {
                    continue;
                }

                // Text newly in view is reset and shown here, but only joins the active set when
                // the queued additions are applied below.
                if (WordIsInViewport(text) && !ActiveTextArray.Contains(text))
                {
                    text.Reset();
                    text.ChangeRenderer(true);
                    AddActiveText(text, false);
                }
            }

            for (int i = 0; i < PotentialSwitchArray.Count; i++)
            {
                // Only candidates with at least two characters are marked, matching Update, which
                // compares the second character.
                if (PotentialSwitchArray[i].GetCurrentText().Length > 1)
                {
                    PotentialSwitchArray[i].MarkPotentialSwitch();
                }
            }
        }

        if (TextToAdd.Count > 0)
        {
            foreach (var text in TextToAdd)
            {
                ActiveTextArray.Add(text);
            }

            TextToAdd.Clear();
        }

        if (TextToRemove.Count > 0)
        {
            RemoveAll(ref ActiveTextArray, TextToRemove);
            TextToRemove.Clear();
        }

        if (!there_are_matching_actives)
        {
            CurrentTyping = string.Empty;
        }

        // A profile option. Writing ends automatically outside combat, once a word has been typed,
        // when no active text has an available magic type.
        if (GAMEOBJECT_MANAGER.ProfileManager.GetCurrentProfile().ItSwitchesBackToMoveModeAutomatically)
        {
            if (TypedWordCount > 0 && !ItIsInCombat)
            {
                if (!CanPlayerTypeWords())
                {
                    StopWriting();
                }
            }
        }
    }

    private void ProfileManager_OnSaveProfileChanged()
    {
        InitializeSave();
    }

    /// <summary>
    /// Two passes, because a HashSet cannot change while enumerated. Null entries are always
    /// dropped, so an empty list purges nulls only.
    /// </summary>
    private void RemoveAll(ref HashSet<INTERACTABLE_TEXT> hash_set, List<INTERACTABLE_TEXT> list_to_remove)
    {
        var invalid_text_array = new List<INTERACTABLE_TEXT>();

        foreach (var text in hash_set)
        {
            if (text == null || list_to_remove.Contains(text))
            {
                invalid_text_array.Add(text);
            }
        }

        foreach (var text in invalid_text_array)
        {
            hash_set.Remove(text);
        }
    }

    private void Start()
    {
        ItIsEnabled = true;
        ItCanMistype = true;

        if (GAMEOBJECT_MANAGER.GameController != null)
        {
            GAMEOBJECT_MANAGER.GameController.OnSceneLoaded += GameController_OnSceneLoaded;
        }
    }

    /// <summary>
    /// Returns early when the mode is unchanged, so the sound, reset and OnWritingModeChanged
    /// happen only on a real change. Entering rebuilds the active set; leaving hides and clears it.
    /// </summary>
    private void ToggleWritingMode(bool it_can_write)
    {
        if (ItIsWriting == it_can_write)
        {
            return;
        }

        if (SteamManager.Initialized)
        {
            Steamworks.SteamUserStats.StoreStats();
        }

        if (it_can_write)
        {
            FMOD_StudioSystem.instance.PlayOneShot("event:/Sfx/Typing/TypingActivate", GAMEOBJECT_MANAGER.Player.transform.position,
                GAMEOBJECT_MANAGER.ProfileManager.GetCurrentProfile().EffectVolume);
        }

        TypedWordCount = 0;
        RemoveAll(ref WorldTextArray, new List<INTERACTABLE_TEXT>());
        CurrentTyping = string.Empty;
        ItIsWriting = it_can_write;

        if (it_can_write)
        {
            FillActiveTextArray();
        }
        else
        {
            foreach (var text in ActiveTextArray)
            {
                text.ChangeRenderer(false);
            }

            ActiveTextArray.Clear();
        }

        OnWritingModeChanged(it_can_write);
    }

    private void Update()
    {
        // The toggle works only out of combat, unpaused, while enabled and unlocked, and not while
        // the main camera is animated.
        if (!ItIsInCombat && ItIsEnabled && GAMEOBJECT_MANAGER.ControlsManager.IsToggleWritePressed() && !GAMEOBJECT_MANAGER.GameController.GameIsPaused
            && PlayerCanChangeTypingMode && !GAMEOBJECT_MANAGER.MainCamera.ItIsAnimated)
        {
            // When the toggle press comes with Space and the target's next letter is a space, a
            // space is typed instead of leaving writing mode.
            if (CurrentTextObject != null && Input.GetKeyDown(KeyCode.Space) && CurrentTextObject.GetNextLetter(CurrentTyping) == ' ')
            {
                CurrentTyping += ' ';
            }
            else
            {
                ToggleWritingMode(!ItIsWriting);
            }
        }

        if (CurrentTyping.Length > 0 && GAMEOBJECT_MANAGER.ControlsManager.IsControlJustPressed(CONTROL_NAME.CancelWord))
        {
            CurrentTyping = string.Empty;
        }

        char input;
        string input_string = Input.inputString.ToLowerInvariant();

        for (int i = 0; i < input_string.Length; ++i)
        {
            input = input_string[i];

            // Spaces from the input string are skipped; a space is only added through the toggle
            // path above.
            if(input == ' ')
            {
                continue;
            }

            string new_typing = CurrentTyping + input;

            for (int j = 0; j < PotentialSwitchArray.Count; j++)
            {
                // If a candidate's remaining text is "ox" and the key is 'x', the candidate string
                // becomes "ox" and that text becomes the target. Every candidate loses its mark
                // either way.
                if (PotentialSwitchArray[j].GetCurrentText().Length > 1 && PotentialSwitchArray[j].GetCurrentText()[1] == input)
                {
                    new_typing = PotentialSwitchArray[j].GetCurrentText().Substring(0, 2);
                    CurrentTextObject = PotentialSwitchArray[j];
                }

                PotentialSwitchArray[j].RemovePotentialSwitch();
            }

            PotentialSwitchArray.Clear();
            CheckForFirstLetter(input);
            CheckCurrentWord(ref new_typing);

            if (ItIsWriting)
            {
                // The string being unchanged after the check means the key was rejected; with no
                // switch candidates this counts as one mistype.
                if (CurrentTyping == new_typing)
                {
                    if (ItCanMistype && PotentialSwitchArray.Count == 0)
                    {
                        ItCanMistype = false;

                        if (OnMisType != null)
                        {
                            OnMisType.Invoke();
                        }
                    }
                }
                else
                {
                    ItCanMistype = true;
                }
            }
            else
            {
                ItCanMistype = true;
            }

            CurrentTyping = new_typing;
        }
    }

    private bool WordIsInViewport(INTERACTABLE_TEXT text)
    {
        var viewport = GetViewportBounds();
        Vector2 screen_point;
        TextMeshPro text_mesh;
        var camera = GAMEOBJECT_MANAGER.FrustumCamera;

        // UI text always counts as visible.
        if (text.IsUI())
        {
            return true;
        }

        text_mesh = text.GetCurrentWordObject() as TextMeshPro;

        if (text_mesh == null)
        {
            return false;
        }

        screen_point = camera.WorldToScreenPoint(text_mesh.transform.position);

        if (!viewport.Contains(screen_point))
        {
            return false;
        }

        // The centre and both corners offset by the mesh bounds' extents must all project inside
        // the inset rectangle.
        screen_point = camera.WorldToScreenPoint(text_mesh.transform.position + text_mesh.bounds.extents);

        if (!viewport.Contains(screen_point))
        {
            return false;
        }

        screen_point = camera.WorldToScreenPoint(text_mesh.transform.position - text_mesh.bounds.extents);

        if (!viewport.Contains(screen_point))
        {
            return false;
        }

        return true;
    }
}
