/*
 * Runs the gameplay options panel. Start reads the current profile to set the language, keyboard
 * and difficulty indices, the keyboard label and the on/off toggle visuals, then hides the panel.
 * After that, each button updates its visual and writes the new value to the profile. Difficulty
 * is clamped between 0 and Hard and saved at once. Language and keyboard wrap around their arrays
 * and go through ChangeLanguage and ChangeKeyboard with no Save here. The keyboard label changes
 * only through the OnKeyboardChanged event.
 */
using UnityEngine;
using TMPro;

public class INTERFACE_OPTION_GAMEPLAY : INTERFACE_BASE 
{
    /// <summary>
    /// Profile values are matched against these strings in Start, and their order sets the cycling
    /// order.
    /// </summary>
    public string[] LanguageArray;
    public string[] KeyboardArray;

    private TextMeshProUGUI KeyboardText;
    private INTERFACE_NON_TYPEABLE_TEXT DifficultyText;

    private GameObject DifficultyLeftArrow;
    private GameObject DifficultyRightArrow;
    private GameObject AdaptiveOn;
    private GameObject AdaptiveOff;
    private GameObject SwitchOn;
    private GameObject SwitchOff;

    /// <summary>
    /// Stay at the default 0 when the profile's language or layout is missing from its array.
    /// </summary>
    private int LanguageIndex;
    private int KeyboardIndex;
    private int DifficultyIndex;

    public void OnAdaptiveOffButtonRightPressed()
    {
        // The visible "off" object is what gets clicked to switch the feature on, so the pair
        // swaps and the new value is saved.
        AdaptiveOff.SetActive(false);
        AdaptiveOn.SetActive(true);

        GAMEOBJECT_MANAGER.ProfileManager.GetCurrentProfile().AdaptiveDifficultyEnabled = true;
        GAMEOBJECT_MANAGER.ProfileManager.Save();
    }

    public void OnAdaptiveOnButtonPressed()
    {
        AdaptiveOff.SetActive(true);
        AdaptiveOn.SetActive(false);

        GAMEOBJECT_MANAGER.ProfileManager.GetCurrentProfile().AdaptiveDifficultyEnabled = false;
        GAMEOBJECT_MANAGER.ProfileManager.Save();
    }

    public void OnAutoSwitchOffButtonRightPressed()
    {
        SwitchOff.SetActive(false);
        SwitchOn.SetActive(true);

        GAMEOBJECT_MANAGER.ProfileManager.GetCurrentProfile().ItSwitchesBackToMoveModeAutomatically = true;
        GAMEOBJECT_MANAGER.ProfileManager.Save();
    }

    public void OnAutoSwitchOnButtonPressed()
    {
        SwitchOff.SetActive(true);
        SwitchOn.SetActive(false);

        GAMEOBJECT_MANAGER.ProfileManager.GetCurrentProfile().ItSwitchesBackToMoveModeAutomatically = false;
        GAMEOBJECT_MANAGER.ProfileManager.Save();
    }

    public void OnDifficultyLeftButtonPressed()
    {
        // Clamps instead of wrapping. At index 0 the index stays put, but the label, profile and
        // save still update.
        if (DifficultyIndex > 0)
        {
            DifficultyIndex--;
        }
        UpdateDifficultyText();
        GAMEOBJECT_MANAGER.ProfileManager.GetCurrentProfile().DifficultyPreset = (DIFFICULTY_PRESET) DifficultyIndex;
        GAMEOBJECT_MANAGER.ProfileManager.Save();
    }

    public void OnDifficultyRightButtonPressed()
    {
        // The upper bound is Hard's integer value, so Right at Hard keeps Hard.
        if (DifficultyIndex < (int)DIFFICULTY_PRESET.Hard)
        {
            DifficultyIndex++;
        }
        UpdateDifficultyText();
        GAMEOBJECT_MANAGER.ProfileManager.GetCurrentProfile().DifficultyPreset = (DIFFICULTY_PRESET)DifficultyIndex;
        GAMEOBJECT_MANAGER.ProfileManager.Save();
    }

    private void UpdateDifficultyText() {
        // Any index that matches none of the three presets shows the medium label.
        // SetLocalizationTag refreshes the text immediately.
        switch((DIFFICULTY_PRESET) this.DifficultyIndex) {
            case DIFFICULTY_PRESET.Easy:
            this.DifficultyText.SetLocalizationTag("menu_game_difficulty_easy");
                break;
            case DIFFICULTY_PRESET.Medium:
            this.DifficultyText.SetLocalizationTag("menu_game_difficulty_medium");
                break;
            case DIFFICULTY_PRESET.Hard:
            this.DifficultyText.SetLocalizationTag("menu_game_difficulty_hard");
                break;
            default:
            this.DifficultyText.SetLocalizationTag("menu_game_difficulty_medium");
                break;
        }
    }

    public void OnKeyboardLeftButtonPressed()
    {
        // Wraps around: with three layouts, Left from 0 gives 2, and Right from 2 gives 0.
        KeyboardIndex--;
        if (KeyboardIndex < 0)
        {
            KeyboardIndex = this.KeyboardArray.Length - 1;
        }
        // KeyboardText is not set here; it changes only in the OnKeyboardChanged handler.
        GAMEOBJECT_MANAGER.ProfileManager.ChangeKeyboard(KeyboardArray[KeyboardIndex]);
    }

    public void OnKeyboardRightButtonPressed()
    {
        KeyboardIndex++;
        if (KeyboardIndex >= this.KeyboardArray.Length)
        {
            KeyboardIndex = 0;
        }
        GAMEOBJECT_MANAGER.ProfileManager.ChangeKeyboard(KeyboardArray[KeyboardIndex]);
    }

    public void OnLanguageLeftButtonPressed()
    {
        LanguageIndex--;
        if (LanguageIndex < 0)
        {
            LanguageIndex = this.LanguageArray.Length - 1;
        }
        // The profile is not saved here, unlike the difficulty and toggle handlers.
        GAMEOBJECT_MANAGER.ProfileManager.ChangeLanguage(LanguageArray[LanguageIndex]);
    }

    public void OnLanguageRightButtonPressed()
    {
        LanguageIndex++;
        if (LanguageIndex >= this.LanguageArray.Length)
        {
            LanguageIndex = 0;
        }
        GAMEOBJECT_MANAGER.ProfileManager.ChangeLanguage(LanguageArray[LanguageIndex]);
    }

    protected override void Awake() {
        base.Awake();
        // Subscribed in Awake and removed in OnDestroy, so the label keeps following keyboard
        // changes even while the panel is inactive.
        GAMEOBJECT_MANAGER.ProfileManager.OnKeyboardChanged += ProfileManager_OnKeyboardChanged;
        // The paths are relative to this panel, with a slash separating each level of child.
        this.KeyboardText = this.transform.FindChild("Keyboard/title/Text").GetComponent<TextMeshProUGUI>();
        this.DifficultyText = this.transform.FindChild("Difficulty/title/Text").GetComponent<INTERFACE_NON_TYPEABLE_TEXT>();
        this.DifficultyLeftArrow = this.transform.FindChild("Difficulty/ButtonL").gameObject;
        this.DifficultyRightArrow = this.transform.FindChild("Difficulty/ButtonR").gameObject;
        this.AdaptiveOff = this.transform.FindChild("AdaptiveDifficulty/off").gameObject;
        this.AdaptiveOn = this.transform.FindChild("AdaptiveDifficulty/on").gameObject;
        this.SwitchOff = this.transform.FindChild("AutoLeaveTypingMode/off").gameObject;
        this.SwitchOn = this.transform.FindChild("AutoLeaveTypingMode/on").gameObject;
    }

    private void ProfileManager_OnKeyboardChanged(string new_keyboard) {
        // Upper-cased to match the label that Start writes.
        this.KeyboardText.text = new_keyboard.ToUpper();
    }

    private void OnDestroy() {
        GAMEOBJECT_MANAGER.ProfileManager.OnKeyboardChanged -= ProfileManager_OnKeyboardChanged;
    }

    private void Start ()
    {
        // The first matching entry wins, and with no match the index keeps its previous value.
        for (int i = 0; i < LanguageArray.Length; i++)
        {
            if (GAMEOBJECT_MANAGER.ProfileManager.GetCurrentProfile().Language == LanguageArray[i])
            {
                LanguageIndex = i;
                break;
            }
        }
        for (int i = 0; i < this.KeyboardArray.Length; i++)
        {
            if (GAMEOBJECT_MANAGER.ProfileManager.GetCurrentProfile().KeyboardLayout == KeyboardArray[i])
            {
                KeyboardIndex = i;
                break;
            }
        }
        this.KeyboardText.text = GAMEOBJECT_MANAGER.ProfileManager.GetCurrentProfile().KeyboardLayout.ToUpper();

        // Reads the preset's integer value, so UpdateDifficultyText and the arrow bounds use the
        // same scale.
        this.DifficultyIndex = (int) GAMEOBJECT_MANAGER.ProfileManager.GetCurrentProfile().DifficultyPreset;
                
        if (GAMEOBJECT_MANAGER.ProfileManager.GetCurrentProfile().AdaptiveDifficultyEnabled)
        {
            this.AdaptiveOff.SetActive(false);
            this.AdaptiveOn.SetActive(true);
        } else
        {
            this.AdaptiveOff.SetActive(true);
            this.AdaptiveOn.SetActive(false);
        }

        if (GAMEOBJECT_MANAGER.ProfileManager.GetCurrentProfile().ItSwitchesBackToMoveModeAutomatically)
        {
            this.SwitchOff.SetActive(false);
            this.SwitchOn.SetActive(true);
        } else
        {
            this.SwitchOff.SetActive(true);
            this.SwitchOn.SetActive(false);
        }

        UpdateDifficultyText();

        // Hides itself once setup is done, and because Start runs only once, this happens only the
        // first time.
        this.gameObject.SetActive(false);
    }
}
