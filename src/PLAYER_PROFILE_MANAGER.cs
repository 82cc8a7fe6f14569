/*
 * Keeps the list of player profiles and the index of the current one, and persists both to
 * "profiles.bin". Each Change method updates one field of the current profile, raises its event
 * and saves right away. OnSaveProfileChanged makes listeners, including this manager's own
 * handler, rerun InitializeSave; the handler reloads the profile file. GetCurrentProfile rebuilds
 * a default profile when the list is empty, wipes the save files and restores the newest backup
 * folder.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class PLAYER_PROFILE_MANAGER : MonoBehaviour, ISaveable
{
    public delegate void AudioChangedHandler(float new_volume);

    public delegate void BoolChangedHandler(bool new_value);

    public delegate void KeyboardChangedHandler(string new_keyboard);

    public delegate void LanguageChangedHandler(string new_language);

    public delegate void VoidHandler();

    public event AudioChangedHandler OnEffectVolumeChanged;

    public event KeyboardChangedHandler OnKeyboardChanged;

    public event LanguageChangedHandler OnLanguageChanged;

    public event AudioChangedHandler OnMusicVolumeChanged;

    public event VoidHandler OnSaveProfileChanged;

    public event BoolChangedHandler OnEdgeBlurChanged;

    public event AudioChangedHandler OnVoiceVolumeChanged;

    private int CurrentProfileIndex;

    /// <summary>
    /// When set, InitializeSave deletes the default save folder before loading.
    /// </summary>
    public bool DEBUG_MustRemoveSaveFiles;
    private List<PLAYER_PREFERENCE> PlayerProfileArray;

    public string SaveFileName { get; set; }

    public void ChangeEffectVolume(float new_volume)
    {
        PlayerProfileArray[CurrentProfileIndex].EffectVolume = new_volume;

        if (OnEffectVolumeChanged != null)
        {
            OnEffectVolumeChanged(new_volume);
        }

        Save();
    }

    public void ChangeKeyboard(string new_keyboard)
    {
        Debug.Log("Changing keyboard to : " + new_keyboard);
        PlayerProfileArray[CurrentProfileIndex].KeyboardLayout = new_keyboard;

        if (OnKeyboardChanged != null)
        {
            OnKeyboardChanged(new_keyboard);
        }

        Save();
    }

    public void ChangeLanguage(string new_language)
    {
        Debug.Log("Changing language to : " + new_language);
        PlayerProfileArray[CurrentProfileIndex].Language = new_language;

        if (OnLanguageChanged != null)
        {
            OnLanguageChanged(new_language);
        }

        Save();
    }

    public void ChangeMusicVolume(float new_volume)
    {
        PlayerProfileArray[CurrentProfileIndex].MusicVolume = new_volume;

        if (OnMusicVolumeChanged != null)
        {
            OnMusicVolumeChanged(new_volume);
        }

        Save();
    }

    public void ChangeVoiceVolume(float new_volume)
    {
        PlayerProfileArray[CurrentProfileIndex].VoiceVolume = new_volume;

        if (OnVoiceVolumeChanged != null)
        {
            OnVoiceVolumeChanged(new_volume);
        }

        Save();
    }

    public void ChangeEdgeBlur(bool new_value)
    {
        PlayerProfileArray[CurrentProfileIndex].EdgeBlurEnabled = new_value;

        if (OnEdgeBlurChanged != null)
        {
            OnEdgeBlurChanged(new_value);
        }

        Save();
    }

    /// <summary>
    /// Saves both this manager and the game controller, so dungeon progress and hero state are
    /// written together.
    /// </summary>
    public void CompleteDungeon(COMPLETABLE_DUNGEON completed_dungeon)
    {
        GetCurrentProfile().DungeonCompletionArray[(int)completed_dungeon] = true;
        Save();
        GAMEOBJECT_MANAGER.GameController.Save();
    }

    /// <summary>
    /// The default profile is added before RemoveSave runs. RemoveSave calls back into
    /// GetCurrentProfile, so the list is then non-empty and the rebuild does not repeat.
    /// </summary>
    public PLAYER_PREFERENCE GetCurrentProfile()
    {
        if (PlayerProfileArray == null || PlayerProfileArray.Count == 0)
        {
            CurrentProfileIndex = 0;
            PlayerProfileArray = new List<PLAYER_PREFERENCE>();
            PlayerProfileArray.Add(new PLAYER_PREFERENCE());

            RemoveSave();

            TryRecoverBackup();

            Save();
        }

        return PlayerProfileArray[CurrentProfileIndex];
    }

    /// <summary>
    /// Sorts by ordinal name, so the last folder is the one with the newest timestamp. Its files
    /// overwrite those in persistentDataPath. The change event fires only when a backup folder
    /// exists.
    /// </summary>
    public void TryRecoverBackup()
    {
        DirectoryInfo BackupDir = new DirectoryInfo(Application.persistentDataPath);
        DirectoryInfo[] backupFolderArray = BackupDir.GetDirectories();
        System.Array.Sort(backupFolderArray, (a, b) => string.CompareOrdinal(a.Name, b.Name));
        FileInfo[] filesArray;

        if(backupFolderArray.Length > 0)
        {
            filesArray = backupFolderArray[backupFolderArray.Length - 1].GetFiles();
            for (int i = 0; i < filesArray.Length; i++)
            {
                filesArray[i].CopyTo(Application.persistentDataPath + "/" + filesArray[i].Name, true);
            }
            if (OnSaveProfileChanged != null)
            {
                OnSaveProfileChanged();
            }
        }
    }

    public bool GetDungeonIsCompleted(COMPLETABLE_DUNGEON dungeon)
    {
        return GetCurrentProfile().DungeonCompletionArray[(int)dungeon];
    }

    public bool GetTutorialIsComplete()
    {
        return GetCurrentProfile().TutorialIsComplete;
    }

    /// <summary>
    /// Always ends with Save, which rewrites the file even right after a successful load.
    /// </summary>
    public void InitializeSave()
    {
        SaveFileName = "profiles.bin";

        if (DEBUG_MustRemoveSaveFiles)
        {
            ES2.DeleteDefaultFolder();
        }

        if (ES2.Exists(SaveFileName))
        {
            Load();
        }
        else
        {
            CurrentProfileIndex = 0;
            PlayerProfileArray = new List<PLAYER_PREFERENCE>();
            PlayerProfileArray.Add(new PLAYER_PREFERENCE());
        }

        Save();
    }

    public void Load()
    {
        CurrentProfileIndex = ES2.Load<int>(SaveFileName + "?tag=CurrentProfileIndex");
        PlayerProfileArray = ES2.LoadList<PLAYER_PREFERENCE>(SaveFileName + "?tag=PlayerProfileArray");
    }

    /// <summary>
    /// Deletes only the top-level files of persistentDataPath, then resets dungeon and tutorial
    /// progress, saves, and notifies listeners to reinitialize.
    /// </summary>
    public void RemoveSave()
    {
        DirectoryInfo di = new DirectoryInfo(Application.persistentDataPath);
        FileInfo[] files = di.GetFiles();
        for (int i = 0; i < files.Length; i++)
        {
            files[i].Delete();
        }
        GetCurrentProfile().DungeonCompletionArray = new bool[(int)COMPLETABLE_DUNGEON.None];
        GetCurrentProfile().TutorialIsComplete = false;
        Save();
        if (OnSaveProfileChanged != null)
        {
            OnSaveProfileChanged();
        }
    }

    public void Save()
    {
        ES2Writer writer = ES2Writer.Create(SaveFileName);
        writer.Write<int>(CurrentProfileIndex, "CurrentProfileIndex");
        writer.Write<PLAYER_PREFERENCE>(PlayerProfileArray, "PlayerProfileArray");
        writer.Save();
    }
    

    public void SetTutorialIsComplete(bool it_is_complete)
    {
        GetCurrentProfile().TutorialIsComplete = it_is_complete;
        Save();
    }

    /// <summary>
    /// Initialization is skipped if the list is already populated, for example when
    /// GetCurrentProfile built it earlier.
    /// </summary>
    private void Awake()
    {
        GAMEOBJECT_MANAGER.ProfileManager.OnSaveProfileChanged += ProfileManager_OnSaveProfileChanged;

        if (PlayerProfileArray == null)
        {
            InitializeSave();
        }
    }

    private void ProfileManager_OnSaveProfileChanged()
    {
        InitializeSave();
    }

    private void Start()
    {
    }
}
