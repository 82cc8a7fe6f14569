/*
 * Holds one player profile's settings and progress, with defaults set by the constructor.
 * Assigning ProfileName also derives SaveFileName and SaveFolder from it.
 */
using UnityEngine;

public class PLAYER_PREFERENCE
{
    public PLAYER_PREFERENCE()
    {
        LastHubPosition = Vector3.zero;
        ProfileName = "Default";
        // Lowercased system language name, for example "French" becomes "french"; it must be set
        // before the keyboard default below, which reads it.
        Language = Application.systemLanguage.ToString().ToLower();


        KeyboardLayout = GetDefaultKeyboardLayout();

        ItSwitchesBackToMoveModeAutomatically = true;
        // One slot for each COMPLETABLE_DUNGEON value below None.
        DungeonCompletionArray = new bool[(int)COMPLETABLE_DUNGEON.None];
        TutorialIsComplete = false;
        MusicVolume = 1f;
        VoiceVolume = 1f;
        EffectVolume = 1f;
        DifficultyPreset = DIFFICULTY_PRESET.Medium;
        AdaptiveDifficultyEnabled = true;
        EdgeBlurEnabled = true;
    }

    public bool[] DungeonCompletionArray { get; set; }

    public float EffectVolume { get; set; }

    public bool ItSwitchesBackToMoveModeAutomatically { get; set; }

    public string KeyboardLayout { get; set; }

    public string Language { get; set; }

    public Vector3 LastHubPosition { get; set; }

    public float MusicVolume { get; set; }

    private string _ProfileName;

    public string ProfileName
    {
        get
        {
            return _ProfileName;
        }
        // Setting "Default" gives SaveFileName "Default" and SaveFolder "Default_Directory".
        set
        {
            _ProfileName = value;
            SaveFileName = value;
            SaveFolder = value + "_Directory";
        }
    }

    public string SaveFileName { get; set; }

    public string SaveFolder { get; set; }

    public bool TutorialIsComplete { get; set; }

    public float VoiceVolume { get; set; }

    public DIFFICULTY_PRESET DifficultyPreset { get; set; }

    public bool AdaptiveDifficultyEnabled { get; set; }

    public bool EdgeBlurEnabled { get; set; }

    /// <summary>
    /// Any language other than french or german falls back to "qwerty".
    /// </summary>
    internal string GetDefaultKeyboardLayout()
    {
        if (Language == "english")
        {
            return "qwerty";
        }

        if (Language == "french")
        {
            return "azerty";
        }

        if (Language == "german")
        {
            return "qwertz";
        }

        return "qwerty";
    }
}
