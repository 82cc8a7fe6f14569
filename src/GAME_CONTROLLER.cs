/*
 * Runs the game's scene flow, hero level and save file. LoadScene records the target scene, pauses
 * the game and stores the scene name; the loading screen's "displayed" event then runs the load
 * through the parent's SCENE_MANAGER_COMPONENT, and its "removed" event unpauses and takes a
 * timestamped backup of the save folder. The hero level rises after a combat win or a global
 * inspiration change outside combat, when inspiration meets the threshold read from an XML text
 * asset; each level-up is saved at once. When the save profile changes, InitializeSave runs again
 * and reloads this controller's save file or resets it to defaults.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Steamworks;
using UnityEngine;

public class GAME_CONTROLLER : MonoBehaviour, ISaveable
{
    /// <summary>
    /// Becomes LastPlayerPosition when a save happens during combat, in place of the player's
    /// current transform position.
    /// </summary>
    public Vector3 NextSpawnPoint;

    public delegate void VoidHandler();

    public delegate void HeroLevelChangedHandler(int new_level);

    public delegate void GamePauseStateHandler(bool new_value);

    public event VoidHandler OnGameStart;

    public event HeroLevelChangedHandler OnHeroLevelChanged;

    public event VoidHandler OnSceneLoaded;

    public event VoidHandler OnSceneLoadStarted;

    public event GamePauseStateHandler OnGamePauseStateChanged;

    public delegate void SceneWillLoadHandler(string scene_name);

    public event SceneWillLoadHandler OnSceneWillLoad;

    /// <summary>
    /// Loaded first by Start and used as the fallback scene on save; LoadScene never records it as
    /// LatestSceneLoaded.
    /// </summary>
    public string DefaultScene = "Scene_Museum_2";

    /// <summary>
    /// Resource name looked up under "TextAsset/" by ParseHeroLevelInformationFile during Awake.
    /// </summary>
    public string HeroLevelInformationFile;

    public bool ItIsSteamRelease;

    internal string CurrentScene;

    /// <summary>
    /// Arena mode stops LoadScene from recording the scene and blocks both level-up paths.
    /// </summary>
    internal bool GameIsInArenaMode;
    internal bool GameIsInMenuMode;

    internal bool GameIsInEndingMode;

    private bool _GameIsPaused;

    protected Callback<UserStatsReceived_t> UserStatsReceivedCallback;

    /// <summary>
    /// Starts at 0 on a fresh save and rises by one per LevelHeroUp; both callers require it to be
    /// below InspirationLevelArray.Length first, so it never exceeds that length.
    /// </summary>
    private int HeroLevel;

    /// <summary>
    /// Inspiration thresholds in the order their nodes appear in the level file; index n is the
    /// amount needed to go from level n to n+1.
    /// </summary>
    private int[] InspirationLevelArray;

    private Vector3 LastPlayerPosition;

    private SCENE_MANAGER_COMPONENT SceneManager;

    public string SceneToLoad { get; set; }

    public string LatestSceneLoaded { get; set; }

    public string SaveFileName { get; private set; }

    public bool StatsReceived { get; private set; }

    internal bool GameIsCompleted;

    /// <summary>
    /// The setter raises OnGamePauseStateChanged on every assignment, even when the value does not
    /// change.
    /// </summary>
    public bool GameIsPaused
    {
        get
        {
            return _GameIsPaused;
        }
        set
        {
            _GameIsPaused = value;
            if (OnGamePauseStateChanged != null)
            {
                OnGamePauseStateChanged(_GameIsPaused);
            }
        }
    }

    public int GetHeroLevel()
    {
        return HeroLevel;
    }

    /// <summary>
    /// Clamps the index to Length-2, so the last entry serves only as a level-up threshold. For a
    /// 5-entry array: level 3 reads index 2, and level 10 reads index 3; level 0 returns 0.
    /// </summary>
    public int GetInspirationRequiredForCurrentLevel()
    {
        if (HeroLevel == 0 || InspirationLevelArray == null)
        {
            return 0;
        }

        return InspirationLevelArray[Mathf.Min(HeroLevel - 1, InspirationLevelArray.Length - 2)];
    }

    /// <summary>
    /// Clamps the index to Length-1. For a 5-entry array: level 3 reads index 3, and level 10 reads
    /// index 4, the last entry.
    /// </summary>
    public int GetInspirationRequiredForLevelUp()
    {
        if (InspirationLevelArray == null)
        {
            return 0;
        }

        return InspirationLevelArray[Mathf.Min(HeroLevel, InspirationLevelArray.Length - 1)];
    }

    /// <summary>
    /// Prunes old backup folders, then loads the saved values or falls back to defaults when no
    /// save file exists.
    /// </summary>
    public void InitializeSave()
    {
        SaveFileName = "game_controller.bin";
        RemoveOldBackup();
        if (ES2.Exists(SaveFileName))
        {
            Load();
        }
        else
        {
            HeroLevel = 0;
            LatestSceneLoaded = DefaultScene;
            LastPlayerPosition = Vector3.zero;
            GameIsCompleted = false;
        }
    }

    /// <summary>
    /// Listeners are told the new level before it is written to disk.
    /// </summary>
    public void LevelHeroUp()
    {
        HeroLevel++;
        if (OnHeroLevelChanged != null)
        {
            OnHeroLevelChanged(HeroLevel);
        }

        Save();
    }

    // ISaveable
    public void FlagSaveStart()
    {
        // Marks the save as in progress by writing SaveDone=false; FlagSaveDone later writes true.
        ES2Writer writer = ES2Writer.Create(SaveFileName);
        writer.Write<bool>(false, "SaveDone");
        writer.Save();
    }

    public void FlagSaveDone()
    {
        ES2Writer writer = ES2Writer.Create(SaveFileName);
        writer.Write<bool>(true, "SaveDone");
        writer.Save();
    }

    /// <summary>
    /// Reads back the tags Save writes. GameIsCompleted is checked before it is read, so a file
    /// that lacks that tag loads as not completed.
    /// </summary>
    public void Load()
    {
        HeroLevel = ES2.Load<int>(SaveFileName + "?tag=HeroLevel");
        LatestSceneLoaded = ES2.Load<string>(SaveFileName + "?tag=LatestSceneLoaded");
        LastPlayerPosition = ES2.Load<Vector3>(SaveFileName + "?tag=LastPlayerPosition");
        if (ES2.Exists(SaveFileName + "?tag=GameIsCompleted"))
        {
            GameIsCompleted = ES2.Load<bool>(SaveFileName + "?tag=GameIsCompleted");
        }
        else
        {
            GameIsCompleted = false;
        }
        
    }

    /// <summary>
    /// The scene is not loaded here. Pausing and storing SceneToLoad prepare for
    /// GAME_CONTROLLER_OnLoadingDisplayed, which performs the actual load.
    /// </summary>
    public void LoadScene(string scene_name)
    {
        if (scene_name != DefaultScene && GameIsInArenaMode == false)
        {
            LatestSceneLoaded = scene_name;
        }

        if (OnSceneWillLoad != null)
        {
            OnSceneWillLoad(scene_name);
        }

        GameIsPaused = true;

        SceneToLoad = scene_name;
    }

    /// <summary>
    /// Picks the scene and spawn point to resume from. The ending scene sends the player back to
    /// the desert dungeon until the game is completed, and to the hub after that. The default scene
    /// leads to the hub safe point once the tutorial is done. Any other scene restores the exact
    /// saved position through "use_position".
    /// </summary>
    public void ResumeLastScene()
    {
        if(LatestSceneLoaded == "Scene_Ending")
        {
            if (GameIsCompleted == false)
            {
                GAMEOBJECT_MANAGER.Player.GetComponent<PLAYER_MOVEMENT>().NextSpawnPoint = "SpawnPoint_BeforeEnd";
                LoadScene("Scene_Dungeon_Desert");
            }
            else
            {
                GAMEOBJECT_MANAGER.Player.GetComponent<PLAYER_MOVEMENT>().NextSpawnPoint = "SpawnPoint_Desert";
                LoadScene("Scene_Hub");
            }
            

            return;
        }

        if (LatestSceneLoaded == DefaultScene && GAMEOBJECT_MANAGER.ProfileManager.GetCurrentProfile().TutorialIsComplete == true)
        {
            GAMEOBJECT_MANAGER.Player.GetComponent<PLAYER_MOVEMENT>().NextSpawnPoint = "SpawnPoint_HubSafePoint";
            LoadScene("Scene_Hub");
        }
        else
        {
            GAMEOBJECT_MANAGER.Player.GetComponent<PLAYER_MOVEMENT>().NextSpawnPointPosition = LastPlayerPosition;
            GAMEOBJECT_MANAGER.Player.GetComponent<PLAYER_MOVEMENT>().NextSpawnPoint = "use_position";
            LoadScene(LatestSceneLoaded);
        }
    }

    /// <summary>
    /// An empty or null scene becomes DefaultScene, so a resume always has a scene to load. The
    /// position is not refreshed in menu or ending mode, and the previous value is kept.
    /// </summary>
    public void Save()
    {
        if (LatestSceneLoaded == null || LatestSceneLoaded == string.Empty)
        {
            LatestSceneLoaded = DefaultScene;
        }
        if (!GameIsInMenuMode && !GameIsInEndingMode)
        {
            SavePlayerPosition();
        }

        ES2Writer writer = ES2Writer.Create(SaveFileName);
        writer.Write<int>(HeroLevel, "HeroLevel");
        writer.Write<string>(LatestSceneLoaded, "LatestSceneLoaded");
        writer.Write<Vector3>(LastPlayerPosition, "LastPlayerPosition");
        writer.Write<bool>(GameIsCompleted, "GameIsCompleted");
        writer.Save();
    }

    /// <summary>
    /// During combat it stores NextSpawnPoint rather than the live position.
    /// </summary>
    private void SavePlayerPosition()
    {
        if(GAMEOBJECT_MANAGER.TypingManager.ItIsInCombat)
        {
            LastPlayerPosition = NextSpawnPoint;
        }
        else
        {
            LastPlayerPosition = GAMEOBJECT_MANAGER.Player.transform.position;
        }
        
    }

    /// <summary>
    /// The level file is parsed before InitializeSave, so the thresholds exist before any level-up
    /// can happen. Menu mode starts on, which keeps early saves from reading the player's position.
    /// </summary>
    private void Awake()
    {
        ParseHeroLevelInformationFile();

        InitializeSave();

        GameIsInMenuMode = true;

        GAMEOBJECT_MANAGER.ProfileManager.OnSaveProfileChanged += ProfileManager_OnSaveProfileChanged;

        COMBAT_TRIGGER.OnCombatWon += COMBAT_TRIGGER_OnCombatWon;

        Application.targetFrameRate = 120;

        GAMEOBJECT_MANAGER.HudManager.transform.Find("LoadingScreen").GetComponent<INTERFACE_LOADING>().OnLoadingDisplayed += GAME_CONTROLLER_OnLoadingDisplayed;
        GAMEOBJECT_MANAGER.HudManager.transform.Find("LoadingScreen").GetComponent<INTERFACE_LOADING>().OnLoadingRemoved += GAME_CONTROLLER_OnLoadingRemoved;

        
    }

    /// <summary>
    /// Unpauses the game, saves only when in ending mode outside the menu, and then backs up the
    /// save files.
    /// </summary>
    private void GAME_CONTROLLER_OnLoadingRemoved()
    {
        GameIsPaused = false;
        if(GameIsInMenuMode == false && GameIsInEndingMode == true)
        {
            Save();
        }
        BackupSave();
    }

    /// <summary>
    /// Runs only once the tutorial is complete. It creates a subfolder named by the UTC time
    /// (yyyyMMddHHmmss) followed by CurrentScene, and copies into it only the top-level files of
    /// persistentDataPath, not its subfolders.
    /// </summary>
    private void BackupSave()
    {
        if(GAMEOBJECT_MANAGER.ProfileManager.GetCurrentProfile().TutorialIsComplete == true)
        {
            DirectoryInfo BackupDir = new DirectoryInfo(Application.persistentDataPath);
            string backupFolder = DateTime.Now.ToUniversalTime().ToString("yyyyMMddHHmmss") + CurrentScene;
            DirectoryInfo backupSubDir = BackupDir.CreateSubdirectory(backupFolder);
            FileInfo[] backupFilesArray = BackupDir.GetFiles();
            Debug.Log(BackupDir);
            for (int i = 0; i < backupFilesArray.Length; i++)
            {
                backupFilesArray[i].CopyTo(backupSubDir.FullName + "/" + backupFilesArray[i].Name);
            }
        }
    }

    /// <summary>
    /// Sorts every subfolder of persistentDataPath by ordinal name, which puts the timestamp-named
    /// backups in age order, and deletes all but the last five. With 8 folders, indexes 0 to 2 are
    /// removed; with 5 or fewer, nothing is removed.
    /// </summary>
    private void RemoveOldBackup()
    {
        DirectoryInfo BackupDir = new DirectoryInfo(Application.persistentDataPath);
        DirectoryInfo[] backupFolderArray = BackupDir.GetDirectories();
        Array.Sort(backupFolderArray, (a, b) => string.CompareOrdinal(a.Name, b.Name));
        for (int i = 0; i < backupFolderArray.Length - 5; i++)
        {
            backupFolderArray[i].Delete(true);
        }
    }

    /// <summary>
    /// Uses the SCENE_MANAGER_COMPONENT field assigned in Start, not Unity's SceneManager class.
    /// </summary>
    private void GAME_CONTROLLER_OnLoadingDisplayed()
    {
        Destroy(GAMEOBJECT_MANAGER.RootObject);
        GAMEOBJECT_MANAGER.Player.GetComponentInChildren<Renderer>().enabled = true;
        SceneManager.LoadScene(SceneToLoad);
    }

    /// <summary>
    /// Allows at most one level per win, even when inspiration covers several thresholds.
    /// </summary>
    private void COMBAT_TRIGGER_OnCombatWon()
    {
        if(GAMEOBJECT_MANAGER.ScoreManager.InspirationPointGlobal >= GetInspirationRequiredForLevelUp() && GameIsInArenaMode == false && HeroLevel < InspirationLevelArray.Length)
        {
            LevelHeroUp();
        }
    }

    private void OnApplicationQuit()
    {
    }

    /// <summary>
    /// Mode flags are set from the scene name before references are reacquired and listeners are
    /// notified.
    /// </summary>
    private void OnSceneFinishedLoading(string scene_name)
    {
        CurrentScene = scene_name;
        GameIsInMenuMode = CurrentScene == "Scene_main_menu";
        GameIsInEndingMode = CurrentScene == "Scene_Ending";
        GAMEOBJECT_MANAGER.AquireReferences();

        OnSceneLoaded();

        GAMEOBJECT_MANAGER.TileManagerLayer.LoadLevel();

        if (OnGameStart != null)
        {
            OnGameStart();
        }
    }

    private void OnSceneStartedLoading(string scene_name)
    {
        OnSceneLoadStarted();
    }

    /// <summary>
    /// Ignores callbacks for other app IDs and any result other than OK.
    /// </summary>
    private void OnUserStatsReceived(UserStatsReceived_t pCallback)
    {      
        if (pCallback.m_nGameID == SteamUtils.GetAppID().m_AppId)
        {
            if (pCallback.m_eResult == EResult.k_EResultOK)
            {
                StatsReceived = true;
            }
        }
    }

    /// <summary>
    /// Each child value of the "inspiration" node goes through int.Parse, so any non-integer value
    /// throws.
    /// </summary>
    private void ParseHeroLevelInformationFile()
    {
        TextAsset levelFile = Resources.Load<TextAsset>("TextAsset/" + HeroLevelInformationFile);
        XML_NODE current_file = XML_PARSER.Parse(levelFile.text);
        XML_NODE inspiration_node = current_file.GetChildNodeByName("inspiration");

        InspirationLevelArray = new int[inspiration_node.GetChildTable().Count];

        int i = 0;
        foreach (XML_NODE current_node in inspiration_node.GetChildTable())
        {
            InspirationLevelArray[i] = int.Parse(current_node.Value);
            i++;
        }
    }

    private void ProfileManager_OnSaveProfileChanged()
    {
        InitializeSave();
    }

    /// <summary>
    /// Skipped during combat; any inspiration gained in combat is checked instead by
    /// COMBAT_TRIGGER_OnCombatWon.
    /// </summary>
    private void ScoreManager_OnGlobalInspirationChange(float new_value)
    {
        if (GAMEOBJECT_MANAGER.TypingManager.ItIsInCombat)
        {
            return;
        }

        if (new_value >= GetInspirationRequiredForLevelUp() && GameIsInArenaMode == false && HeroLevel < InspirationLevelArray.Length)
        {
            LevelHeroUp();
        }
    }

    /// <summary>
    /// The Steam stats callback is registered before stats are requested, so the reply is not
    /// missed. Neither happens unless SteamManager initialized.
    /// </summary>
    private void Start()
    {
        SceneManager = transform.parent.GetComponent<SCENE_MANAGER_COMPONENT>();

        GAMEOBJECT_MANAGER.ScoreManager.OnGlobalInspirationChange += ScoreManager_OnGlobalInspirationChange;

        LoadScene(DefaultScene);

        if (SteamManager.Initialized)
        {
            UserStatsReceivedCallback = Callback<UserStatsReceived_t>.Create(OnUserStatsReceived);

            SteamUserStats.RequestCurrentStats();
        }
    }

    private void Update()
    {
        if (Input.GetKeyUp(KeyCode.Print) && !Input.GetKey(KeyCode.RightControl) && !Input.GetKey(KeyCode.RightAlt))
        {
            // The date and time parts are not zero-padded, so for example January 5 gives
            // "_202315"-style digits of varying length.
            string date_num = "_" + DateTime.Now.Year + DateTime.Now.Month + DateTime.Now.Day;
            string time_num = "_" + DateTime.Now.Hour + "-" + DateTime.Now.Minute + "-" + DateTime.Now.Second + "-" + DateTime.Now.Millisecond;
            Directory.CreateDirectory("Screenshots");

            // The second argument is the supersize factor, so the image is saved at twice the
            // screen resolution.
            Application.CaptureScreenshot("Screenshots/screenshot" + date_num + time_num + ".png", 2);

        }

        if (GAMEOBJECT_MANAGER.GameController != null && GAMEOBJECT_MANAGER.GameController.GameIsPaused)
        {
            return;
        }
    }
}
