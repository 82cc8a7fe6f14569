/*
 * Holds the player's selected magic type and persists it with ES2 under one tag in its own save
 * file. It raises events when the selection changes or a magic is unlocked, and plays a switch
 * sound. It maps magic types to colors, names and skill attributes, and builds random words from a
 * per-type character set. Awake sets Neutral, subscribes to profile changes, loads or defaults the
 * selection and fills the character sets. Start then listens for skill unlocks, so unlocking Fire
 * in the skill manager also selects it. A profile switch reloads the selection from the save file.
 */
using System.Collections.Generic;
using UnityEngine;

public class MAGIC_MANAGER : MonoBehaviour, ISaveable
{
    /// <summary>
    /// If a stored file exists, its value is loaded. Otherwise Neutral is assigned through the
    /// property, which fires the event, sound and save only if the value actually differs.
    /// </summary>
    public void InitializeSave()
    {
        SaveFileName = "magic_manager.bin";

        // If the save file already exists...
        if (ES2.Exists(SaveFileName))
        {
            Load();
        }
        else
            CurrentSelectedMagic = MAGIC_TYPE.Neutral;
    }

    public void Load()
    {
        // Writes the backing field directly, so loading raises no event, plays no sound and does
        // not save again.
        _CurrentSelectedMagic = ES2.Load<MAGIC_TYPE>(SaveFileName + "?tag=" + "CurrentSelectedMagic");
    }

    public string SaveFileName { get; private set; }

    public void Save()
    {
        // Stores the selection and then asks the game controller to save as well.
        ES2.Save(_CurrentSelectedMagic, SaveFileName + "?tag=" + "CurrentSelectedMagic");

        GAMEOBJECT_MANAGER.GameController.Save();
    }

    public delegate void SelectedMagicTypeChangedHandler(MAGIC_TYPE new_magic_type);
    public event SelectedMagicTypeChangedHandler OnSelectedMagicTypeChanged;

    public delegate void MagicUnlockedHandler(MAGIC_TYPE magic_type);
    public event MagicUnlockedHandler OnMagicUnlocked;

    // Is overriden from being in a private to public state. Careful! Calls On SelectedMagicTypeChanged Function
    MAGIC_TYPE _CurrentSelectedMagic;

    public MAGIC_TYPE CurrentSelectedMagic 
    {
        get
        {
            return _CurrentSelectedMagic;
        }
        set
        {
            // Nothing happens if the value is unchanged. The event fires before the field is
            // assigned, so a handler that reads CurrentSelectedMagic still sees the old value. The
            // sound then plays for the new value, and the selection is saved.
            if (_CurrentSelectedMagic != value)
            {
                if (OnSelectedMagicTypeChanged != null)
                    OnSelectedMagicTypeChanged(value);
                _CurrentSelectedMagic = value;
                PlayMagicSwitchSound();
                Save();
            }
        }
    }

    void PlayMagicSwitchSound()
    {
        // Neutral and any other unlisted type play no sound.
        switch (CurrentSelectedMagic)
        {
            case MAGIC_TYPE.Fire:
                FMOD_StudioSystem.instance.PlayOneShot("event:/Sfx/Typing/SwitchtoFire", GAMEOBJECT_MANAGER.Player.transform.position, GAMEOBJECT_MANAGER.ProfileManager.GetCurrentProfile().EffectVolume);
                break;
            case MAGIC_TYPE.Ice:
                FMOD_StudioSystem.instance.PlayOneShot("event:/Sfx/Typing/SwitchtoIce", GAMEOBJECT_MANAGER.Player.transform.position, GAMEOBJECT_MANAGER.ProfileManager.GetCurrentProfile().EffectVolume);
                break;
            case MAGIC_TYPE.Wind:
                FMOD_StudioSystem.instance.PlayOneShot("event:/Sfx/Typing/SwitchtoWind", GAMEOBJECT_MANAGER.Player.transform.position, GAMEOBJECT_MANAGER.ProfileManager.GetCurrentProfile().EffectVolume);
                break;
            case MAGIC_TYPE.Lightning:
                FMOD_StudioSystem.instance.PlayOneShot("event:/Sfx/Typing/SwitchtoLight", GAMEOBJECT_MANAGER.Player.transform.position, GAMEOBJECT_MANAGER.ProfileManager.GetCurrentProfile().EffectVolume);
                break;
        }
    }

    /// <summary>
    /// Public so they can be set per instance; these are only the defaults.
    /// </summary>
    public Color FireMagicColor = Color.red;
    public Color IceMagicColor = Color.blue;
    public Color LightningMagicColor = Color.yellow;
    public Color WindMagicColor = Color.cyan;
    public Color NeutralMagicColor = Color.black;

    /// <summary>
    /// Only Fire, Ice, Wind and Lightning are keys here.
    /// </summary>
    Dictionary<MAGIC_TYPE, List<char>> MagicSubstituteLetters;
    
    void Awake()
    {
        CurrentSelectedMagic = MAGIC_TYPE.Neutral;
        GAMEOBJECT_MANAGER.ProfileManager.OnSaveProfileChanged += ProfileManager_OnSaveProfileChanged;
        InitializeSave();
        FillSubstituteLetters();
    }

    void FillSubstituteLetters()
    {
        // Each type gets 12 consecutive code points, in back-to-back blocks: Fire from start to
        // start+11, Ice from start+12 to start+23, Wind from start+24 to start+35, Lightning from
        // start+36 to start+47.
        int start = 0x1C50;

        MagicSubstituteLetters = new Dictionary<MAGIC_TYPE, List<char>>();
        MagicSubstituteLetters.Add(MAGIC_TYPE.Fire, new List<char>());
        MagicSubstituteLetters.Add(MAGIC_TYPE.Ice, new List<char>());
        MagicSubstituteLetters.Add(MAGIC_TYPE.Wind, new List<char>());
        MagicSubstituteLetters.Add(MAGIC_TYPE.Lightning, new List<char>());
        
        for (int i = 0; i < 12; i++)
        {
            MagicSubstituteLetters[MAGIC_TYPE.Fire].Add(System.Convert.ToChar(start + i));
        }

        start += 12;

        for (int i = 0; i < 12; i++)
        {
            MagicSubstituteLetters[MAGIC_TYPE.Ice].Add(System.Convert.ToChar(start + i));
        }

        start += 12;

        for (int i = 0; i < 12; i++)
        {
            MagicSubstituteLetters[MAGIC_TYPE.Wind].Add(System.Convert.ToChar(start + i));
        }

        start += 12;

        for (int i = 0; i < 12; i++)
        {
            MagicSubstituteLetters[MAGIC_TYPE.Lightning].Add(System.Convert.ToChar(start + i));
        }
    }

    public Color GetMagicColor(MAGIC_TYPE magic)
    {
        switch (magic)
        {
            case MAGIC_TYPE.Fire:
                return FireMagicColor;
            case MAGIC_TYPE.Ice:
                return IceMagicColor;
            case MAGIC_TYPE.Lightning:
                return LightningMagicColor;
            case MAGIC_TYPE.Neutral:
                return NeutralMagicColor;
            case MAGIC_TYPE.Wind:
                return WindMagicColor;
            // None and any other unlisted value give white.
            default:
                return Color.white;
        }
    }

    void ProfileManager_OnSaveProfileChanged()
    {
        InitializeSave();
    }

    // This function simply returns the name of the magic type specified... where MAGIC_TYPE.None returns the name 
    // of the CurrentSelectedMagic... 
    public string GetMagicName(MAGIC_TYPE magic = MAGIC_TYPE.None) 
    {
        // None, or any unlisted value, falls to the default case. This recurses with the current
        // selection unless that is None or Count, so with Ice selected the call returns "ice". If
        // the selection is None, the result is empty.
        string name = string.Empty;

        switch (magic)
        {
            case MAGIC_TYPE.Fire:
                name = "fire";
                break;
            case MAGIC_TYPE.Ice:
                name = "ice";
                break;
            case MAGIC_TYPE.Lightning:
                name = "lightning";
                break;
            case MAGIC_TYPE.Neutral:
                name = "neutral";
                break;
            case MAGIC_TYPE.Wind:
                name = "wind";
                break;
            default:
                if (CurrentSelectedMagic != MAGIC_TYPE.None && CurrentSelectedMagic != MAGIC_TYPE.Count)
                    return GetMagicName(CurrentSelectedMagic);
                break;
        }

        return name;
    }

    /// <summary>
    /// Neutral and every other non-element type map to the None attribute.
    /// </summary>
    LEVELABLE_ATTRIBUTE ConvertMagicType(MAGIC_TYPE magic_type)
    {
        switch (magic_type)
        {
            case MAGIC_TYPE.Fire: return LEVELABLE_ATTRIBUTE.Fire;
            case MAGIC_TYPE.Ice: return LEVELABLE_ATTRIBUTE.Ice;
            case MAGIC_TYPE.Wind: return LEVELABLE_ATTRIBUTE.Wind;
            case MAGIC_TYPE.Lightning: return LEVELABLE_ATTRIBUTE.Lightning;
            default:
                return LEVELABLE_ATTRIBUTE.None;
        }
    }

    public void UnlockMagic(MAGIC_TYPE magic_type)
    {
        // Unlocks the matching skill first, then raises OnMagicUnlocked for listeners.
        GAMEOBJECT_MANAGER.SkillManager.UnlockSkill(ConvertMagicType(magic_type));

        if (OnMagicUnlocked != null)
            OnMagicUnlocked(magic_type);


    }

    // Called by the HUD's magic words: selects that magic if it is available
    public void SelectMagic(int magic_type)
    {
        // Takes an int and casts it; a type that is not available is ignored and the selection
        // stays the same.
        if (IsMagicAvailable((MAGIC_TYPE)magic_type))
            CurrentSelectedMagic = (MAGIC_TYPE)magic_type;
    }

    public bool IsMagicAvailable(MAGIC_TYPE magic_type)
    {
        // Neutral and None are always available, and every type is available in arena mode.
        // Otherwise availability follows the skill lock of the matching attribute.
        if (magic_type == MAGIC_TYPE.Neutral || magic_type == MAGIC_TYPE.None || GAMEOBJECT_MANAGER.GameController.GameIsInArenaMode)
            return true;

        return !GAMEOBJECT_MANAGER.SkillManager.IsSkillLocked( ConvertMagicType(magic_type) );
    }

    void SkillManager_OnSkillUnlocked(LEVELABLE_ATTRIBUTE attribute)
    {
        switch (attribute)
        {
            case LEVELABLE_ATTRIBUTE.Fire:
                {
                    UnlockMagic(MAGIC_TYPE.Fire);
                    // Only Fire also becomes the selected magic right away; the other unlocks
                    // leave the selection unchanged.
                    CurrentSelectedMagic = MAGIC_TYPE.Fire;
                    break;
                }
            case LEVELABLE_ATTRIBUTE.Ice:
                {
                    UnlockMagic(MAGIC_TYPE.Ice);
                    break;
            }
            case LEVELABLE_ATTRIBUTE.Wind:
            {
                UnlockMagic(MAGIC_TYPE.Wind);
                    break;
                }
            case LEVELABLE_ATTRIBUTE.Lightning:
                {
                    UnlockMagic(MAGIC_TYPE.Lightning);
                    break;
                }
                default:
                    break;
        }
    }

    public string GetRandomizedSymbolsWord(MAGIC_TYPE magic_type, int word_size)
    {
        string word = string.Empty;
        // magic_type must be one of the four keyed types, because the dictionary indexer throws
        // for any other.
        List<char> letter_set = MagicSubstituteLetters[magic_type];

        for (int i = 0; i < word_size; i++)
        {
           // The integer Range excludes its maximum, so each index falls between 0 and Count-1.
           // For example, a word_size of 3 gives three characters, possibly repeated, and a
           // word_size of zero or less gives an empty string.
           word += letter_set[UnityEngine.Random.Range(0, letter_set.Count)];
        }

        return word;
    }

    void Start()
    {
        // Subscribes here rather than in Awake, after this object's own initialization has run.
        GAMEOBJECT_MANAGER.SkillManager.OnSkillUnlocked += SkillManager_OnSkillUnlocked;
    }
}
