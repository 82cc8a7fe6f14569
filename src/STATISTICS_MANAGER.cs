/*
 * Collects gameplay statistics for the player from events it subscribes to, counting typed
 * characters, words, mistypes, deaths, combat wins and magic switches. It keeps a rolling
 * per-second character history to compute words per minute, and unlocks achievements when
 * thresholds are met. Awake builds the collections and then loads or resets the saved values;
 * Start subscribes to the events and creates debug plots that Update feeds every frame.
 * Achievements go to Steamworks only when SteamManager reports it is initialized, and stats only
 * when the game controller has also received them. All persisted values go to one ES2 file under
 * per-field tags, saved on achievement unlocks, combat deaths, combat end, game start and
 * application quit.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class STATISTICS_MANAGER : MonoBehaviour, ISaveable
{
    #region Runtime statistics

    /// <summary>
    /// Length in seconds of the rolling window used by GetWordsPerMinute. With the default 300, a
    /// speed is reported only once 30 one-second samples exist, and it is averaged over at most the
    /// last 300. Keep it above zero: at zero the whole history is trimmed away and the division
    /// yields NaN.
    /// </summary>
    public int TypingSpeedSampleSecondCount = 300;

    internal int CombatPlayerDeathCount { get; private set; }
    internal int OverallPlayerDeathCount { get; private set; }
    internal int CombatWon { get; private set; }
    internal int TotalMissedKey { get; private set; }
    internal int HighestNoMissStreak { get; private set; }
    internal int TypedWordCount { get; private set; }
    internal int MagicSwitchCount { get; private set; }
    internal int TotalTypedCharacterCount { get; private set; }
    /// <summary>
    /// The setter only ever raises the stored value: with 5 stored, assigning 3 leaves 5 and
    /// assigning 8 stores 8. Load and InitializeSave write the backing field directly, bypassing
    /// this rule.
    /// </summary>
    internal int HighestComboCount
    {
        get
        {
            return _HighestComboCount;
        }
        set
        {
            if (value > _HighestComboCount)
            {
                _HighestComboCount = value;
            }
        }
    }

    /// <summary>
    /// Public counters with no logic in this class; nothing here increments them, but they are
    /// saved, loaded and reset along with the other stats.
    /// </summary>
    internal int StepCount;
    internal int EnemyKilledCount;
    internal int EnemyBurnedCount;
    internal int EnemyZappedCount;
    internal int EnemyStoppedCount;
    internal int EnemyPushedCount;

    internal int NestClearedCount;

    internal int OpenenedChestCount;

    private int _HighestComboCount;
    /// <summary>
    /// Best value returned by GetWordsPerMinute so far; it is persisted and reported to Steam as
    /// highest_wpm.
    /// </summary>
    private float HighestWPM;

    #endregion Runtime statistics

    #region Save Instance Variable

    private string _SaveFileName;

    #endregion Save Instance Variable

    #region Save Instance Property

    public string SaveFileName//Save/Achievement file name
    {
        get
        {
            return _SaveFileName;
        }
        private set
        {
            _SaveFileName = value;
        }
    }

    #endregion Save Instance Property

    #region Data For Achievements

    /// <summary>
    /// Characters typed per one-second interval, newest at the front. Update pushes a sample for
    /// each second of typing time, and GetWordsPerMinute trims the oldest entries from the back.
    /// </summary>
    LinkedList<int> CharacterPerSecondArray;
    /// <summary>
    /// Typing time accumulated toward the next one-second sample; the fractional remainder carries
    /// over between samples.
    /// </summary>
    float WritingAvailableTimer;
    /// <summary>
    /// Characters counted during the current second, reset to zero when Update records the sample.
    /// </summary>
    int TypedCharacterCount;

    /// <summary>
    /// Real-time stamps of the most recent enemy deaths, newest first, capped at ten entries.
    /// </summary>
    LinkedList<float> DeathTimeArray;

    /// <summary>
    /// Characters typed since the last mistype; this value is not saved.
    /// </summary>
    int CurrentNoMissStreak;

    /// <summary>
    /// Names of achievements already unlocked, so that each one is sent to Steam and saved at most
    /// once.
    /// </summary>
    HashSet<string> UnlockedAchievementArray;

    /// <summary>
    /// Records which magic types were selected when a word was completed during the current combat;
    /// cleared when a combat starts.
    /// </summary>
    bool UsedFire;
    bool UsedIce;
    bool UsedLightning;
    bool UsedWind;
    #endregion Data For Achievements

    private void Awake()
    {
        WritingAvailableTimer = .0000001f;
        // Both lists must exist before InitializeSave runs, because its reset path and Load both
        // call Clear on CharacterPerSecondArray.
        DeathTimeArray = new LinkedList<float>();
        CharacterPerSecondArray = new LinkedList<int>();

        // A save profile change reloads or resets all stats through the same path as startup.
        GAMEOBJECT_MANAGER.ProfileManager.OnSaveProfileChanged += ProfileManager_OnSaveProfileChanged;    

        InitializeSave();
    }

    private void ProfileManager_OnSaveProfileChanged()
    {
        InitializeSave();
    }

    /// <summary>
    /// Names already in the set are ignored. Otherwise the achievement is sent to Steam and stored
    /// immediately when Steam is ready, and is recorded locally and saved either way. As a result,
    /// a local unlock made while Steam is unavailable is not resent by a later call.
    /// </summary>
    public void AddAchievement(string achievement_name)
    {
        if (!UnlockedAchievementArray.Contains(achievement_name))
        {
            if (SteamManager.Initialized)
            {
                Steamworks.SteamUserStats.SetAchievement(achievement_name);
                Steamworks.SteamUserStats.StoreStats();
            }

            UnlockedAchievementArray.Add(achievement_name);

            Save();
        }
    }


    /// <summary>
    /// Called for each completed word in combat; it marks the currently selected magic as used.
    /// Once all four flags are set within one combat, all_magic_battle is requested, and later
    /// requests are absorbed by AddAchievement's duplicate check.
    /// </summary>
    private void CheckMagicUsage()
    {
        switch (GAMEOBJECT_MANAGER.MagicManager.CurrentSelectedMagic)
        {
            case MAGIC_TYPE.Fire: UsedFire = true; break;
            case MAGIC_TYPE.Ice: UsedIce = true; break;
            case MAGIC_TYPE.Lightning: UsedLightning = true; break;
            case MAGIC_TYPE.Wind: UsedWind = true; break;

        }

        if (UsedFire && UsedIce && UsedLightning && UsedWind)
        {
            AddAchievement("all_magic_battle");
        }

    }

    /// <summary>
    /// Adds the death time at the front and drops entries beyond ten, so First is the newest and
    /// Last the tenth most recent. Example: ten deaths from 100 s to 128 s give a span of 28 ≤ 30
    /// and unlock quick_kill_10_in_30; if the oldest were at 95 s, the span would be 33 and nothing
    /// happens.
    /// </summary>
    private void COMBAT_ENEMY_OnEnemyDeath()
    {
        DeathTimeArray.AddFirst(Time.realtimeSinceStartup);
        while (DeathTimeArray.Count > 10)
        {
            DeathTimeArray.RemoveLast();
        }
        if (DeathTimeArray.Count == 10 && DeathTimeArray.First.Value - DeathTimeArray.Last.Value <= 30)
        {
            AddAchievement("quick_kill_10_in_30");
        }
    }

    private void COMBAT_TRIGGER_OnCombatWon()
    {
        CombatWon++;
    }

    /// <summary>
    /// Counts deaths reported by combat triggers and saves right away, unlike
    /// PLAYER_MOVEMENT_OnPlayerDeath, which only counts.
    /// </summary>
    private void COMBAT_TRIGGER_OnPlayerDeath()
    {
        CombatPlayerDeathCount++;

        Save();
    }
    /// <summary>
    /// Only switches made while the typing manager reports combat are counted. MagicSwitchCount is
    /// neither written by Save nor cleared by InitializeSave, so it totals combat switches for the
    /// lifetime of this component. The achievement is requested on the tenth switch and on every
    /// later one.
    /// </summary>
    private void MagicManager_OnSelectedMagicTypeChanged(MAGIC_TYPE new_magic_type)
    {
        if (GAMEOBJECT_MANAGER.TypingManager.ItIsInCombat)
        {
            MagicSwitchCount++;
            if (MagicSwitchCount >= 10)
            {
                AddAchievement("switch_magic_combat_10");
            }
        }
    }
    private void OnApplicationQuit()
    {
        Save();
    }

    private void PLAYER_MOVEMENT_OnPlayerDeath()
    {
        OverallPlayerDeathCount++;
    }

    /// <summary>
    /// Hooks this class to typing, movement, magic, combat and game-start events and creates the
    /// debug plots that Update fills each frame; the plot names here must match those passed to
    /// PlotAdd.
    /// </summary>
    private void Start()
    {
        GAMEOBJECT_MANAGER.TypingManager.OnWrittenWordChanged += TypingManager_OnWrittenWordChanged;
        GAMEOBJECT_MANAGER.TypingManager.OnWordCompleted += TypingManager_OnWordCompleted;
        GAMEOBJECT_MANAGER.TypingManager.OnMisType += TypingManager_OnMisType;

        GAMEOBJECT_MANAGER.Player.GetComponent<PLAYER_MOVEMENT>().OnPlayerDeath += PLAYER_MOVEMENT_OnPlayerDeath;

        GAMEOBJECT_MANAGER.MagicManager.OnSelectedMagicTypeChanged += MagicManager_OnSelectedMagicTypeChanged;

        GAMEOBJECT_MANAGER.TypingManager.OnCombatStarted += TypingManager_OnCombatStarted;
        GAMEOBJECT_MANAGER.TypingManager.OnCombatEnded += TypingManager_OnCombatEnded;


        COMBAT_TRIGGER.OnPlayerDeath += COMBAT_TRIGGER_OnPlayerDeath;
        COMBAT_TRIGGER.OnCombatWon += COMBAT_TRIGGER_OnCombatWon;
        COMBAT_ENEMY.OnEnemyDeath += COMBAT_ENEMY_OnEnemyDeath;

        GAMEOBJECT_MANAGER.GameController.OnGameStart += GameController_OnGameStart;

        PlotManager.Instance.PlotCreate("WPM", new Vector2(100, 15), 0, 150, Color.red, new Vector2(0, 50));
        PlotManager.Instance.PlotCreate("Player Death", new Vector2(100, 15), 0, 150, Color.red, new Vector2(0, 150));
        PlotManager.Instance.PlotCreate("Mistype", new Vector2(100, 15), 0, 150, Color.red, new Vector2(0, 200));
        PlotManager.Instance.PlotCreate("No Miss Streak", new Vector2(100, 15), 0, 50, Color.green, new Vector2(0, 250));
        PlotManager.Instance.PlotCreate("WordCountReal", new Vector2(100, 15), 0, 10000, Color.blue, new Vector2(0, 500));
    }

    private void GameController_OnGameStart()
    {
        Save();
    }

    private void TypingManager_OnCombatEnded()
    {
        Save();
    }

    /// <summary>
    /// Clearing the flags here limits the all-magic achievement to magic used within a single
    /// combat.
    /// </summary>
    private void TypingManager_OnCombatStarted()
    {
        UsedFire = false;
        UsedIce = false;
        UsedLightning = false;
        UsedWind = false;
    }

    /// <summary>
    /// A mistype ends the current no-miss streak; the highest streak already recorded is kept.
    /// </summary>
    private void TypingManager_OnMisType()
    {
        TotalMissedKey++;
        CurrentNoMissStreak = 0;
    }

    /// <summary>
    /// Words belonging to UI text are ignored. A counted word raises TypedWordCount and reports it
    /// to Steam when stats are available. It also counts one more character through
    /// UpdateCharacterTyped and, in combat, records the selected magic.
    /// </summary>
    private void TypingManager_OnWordCompleted(INTERACTABLE_TEXT owner_of_word)
    {
        if (owner_of_word.IsUI())
        {
            return;
        }

        TypedWordCount++;
        if (SteamManager.Initialized && GAMEOBJECT_MANAGER.GameController.StatsReceived)
        {
            Steamworks.SteamUserStats.SetStat("typed_words", TypedWordCount);
        }

        UpdateCharacterTyped();

        if (GAMEOBJECT_MANAGER.TypingManager.ItIsInCombat)
        {
            CheckMagicUsage();
        }
    }

    /// <summary>
    /// Counts a character only when the typed text grew, so deletions and unchanged lengths add
    /// nothing, and growth by several characters in one event still counts one. A null or UI target
    /// is ignored. Example: going from length 3 to 4 counts one character; going from 4 to 3 counts
    /// none.
    /// </summary>
    private void TypingManager_OnWrittenWordChanged(string current_typing, int previous_length, INTERACTABLE_TEXT current_target)
    {
        if (current_target == null || current_target.IsUI())
        {
            return;
        }

        if (current_typing.Length > previous_length)
        {
            UpdateCharacterTyped();
        }
    }

    /// <summary>
    /// While the player can type, time accumulates and each full second pushes that second's
    /// character count as a new sample. Subtracting 1 instead of zeroing keeps the overshoot, so
    /// 1.02 s leaves 0.02 s toward the next sample. Time when typing is unavailable adds no
    /// samples. Every frame the plots receive the current values, which also calls
    /// GetWordsPerMinute and trims the history.
    /// </summary>
    private void Update()
    {
        if (GAMEOBJECT_MANAGER.TypingManager.CanPlayerTypeWords())
        {
            WritingAvailableTimer += Time.deltaTime;
            if (WritingAvailableTimer >= 1)
            {
                CharacterPerSecondArray.AddFirst(TypedCharacterCount);
                TypedCharacterCount = 0;
                WritingAvailableTimer -= 1;
            }
        }

        PlotManager.Instance.PlotAdd("Player Death", OverallPlayerDeathCount);
        PlotManager.Instance.PlotAdd("Mistype", TotalMissedKey);
        PlotManager.Instance.PlotAdd("No Miss Streak", CurrentNoMissStreak);
        PlotManager.Instance.PlotAdd("WPM", GetWordsPerMinute());
        PlotManager.Instance.PlotAdd("WordCountReal", TypedWordCount);
    }

    /// <summary>
    /// Returns 0 until at least TypingSpeedSampleSecondCount / 10 samples exist. It then drops
    /// samples beyond the window from the oldest end and converts characters to words at five per
    /// word over count seconds. Example: 30 samples totalling 150 characters give (150 / 5) / (30 /
    /// 60) = 30 / 0.5 = 60 WPM.
    /// </summary>
    public float GetWordsPerMinute()
    {
        int count = 0;
        int sum = 0;
        // Taken before trimming, which only removes nodes from the back, so First stays valid.
        var itr = CharacterPerSecondArray.First;

        if (CharacterPerSecondArray.Count < TypingSpeedSampleSecondCount / 10f)
        {
            return 0;
        }

        while (CharacterPerSecondArray.Count > TypingSpeedSampleSecondCount)
        {
            CharacterPerSecondArray.RemoveLast();
        }

        while (itr != null)
        {
            sum += itr.Value;
            count++;
            itr = itr.Next;
        }

        return (sum / 5f) / (count / 60f);
        /*
         5 used instead of original sum(calculating number of backspace not included!)/5 because we want to simulate WPM over time
         Imagine we start typing with 100 WPM for 10 second. We would get (100 * 10)/5 = 200 /1minutes! wrong! 20 words per minute!
         Proper calculation:
         collected_word * 12 = 100 words per minute. Because ((10 second/60) minutes) /5 letters per word = 1/12 minutes per word
         current_collected_words /[( current_amount_time_without_mistake/1second) /5] = amount_of_word_per_time 
         */
    }

    /// <summary>
    /// Shared by both typing handlers. It bumps the current-second sample, the lifetime total and
    /// the no-miss streak, raising and reporting the best streak when it is beaten. It then
    /// recomputes WPM and keeps the highest value, reporting it to Steam as highest_wpm when stats
    /// are available.
    /// </summary>
    private void UpdateCharacterTyped()
    {
        TypedCharacterCount++;

        TotalTypedCharacterCount++;

        CurrentNoMissStreak++;
        
        if (HighestNoMissStreak < CurrentNoMissStreak)
        {
            HighestNoMissStreak = CurrentNoMissStreak;

            if (SteamManager.Initialized && GAMEOBJECT_MANAGER.GameController.StatsReceived)
            {
                Steamworks.SteamUserStats.SetStat("highest_no_miss", HighestNoMissStreak);
            }
        }

        float new_wpm = GetWordsPerMinute();
        if (GAMEOBJECT_MANAGER.StatisticsManager.HighestWPM < new_wpm)
        {
            GAMEOBJECT_MANAGER.StatisticsManager.HighestWPM = new_wpm;
            if (SteamManager.Initialized && GAMEOBJECT_MANAGER.GameController.StatsReceived)
            {
                Steamworks.SteamUserStats.SetStat("highest_wpm", GAMEOBJECT_MANAGER.StatisticsManager.HighestWPM);
            }
        }
    }

    #region Save
    /// <summary>
    /// If the fixed-name file exists, its tags are loaded. Otherwise every persisted stat, the
    /// achievement set and the sample history are reset to empty or zero.
    /// </summary>
    public void InitializeSave()
    {
        SaveFileName = "stat_manager.bin";

        if (ES2.Exists(SaveFileName))
        {
            Load();
        }
        else
        {
            UnlockedAchievementArray = new HashSet<string>();
            CharacterPerSecondArray.Clear();
            CombatPlayerDeathCount = OverallPlayerDeathCount = CombatWon = TotalMissedKey = HighestNoMissStreak = TypedWordCount = TotalTypedCharacterCount = 0;
            StepCount = EnemyKilledCount = _HighestComboCount = EnemyBurnedCount = EnemyZappedCount = EnemyStoppedCount = EnemyPushedCount = NestClearedCount = OpenenedChestCount = 0;
            HighestWPM = 0f;
        }
    }

    /// <summary>
    /// Each value is read only if its tag exists, so a missing tag leaves that field, or the
    /// achievement set, at its current value. Samples are appended in stored order, which keeps the
    /// newest-first order written by Save.
    /// </summary>
    public void Load()
    {
        if (ES2.Exists(SaveFileName + "?tag=CharacterPerSecondArray"))
        {
            var array = ES2.LoadArray<int>(SaveFileName + "?tag=CharacterPerSecondArray");
            CharacterPerSecondArray.Clear();
            foreach (var item in array)
            {
                CharacterPerSecondArray.AddLast(item);
            }
        }

        if (ES2.Exists(SaveFileName + "?tag=CombatPlayerDeathCount"))
        {
            CombatPlayerDeathCount = ES2.Load<int>(SaveFileName + "?tag=CombatPlayerDeathCount");
        }

        if (ES2.Exists(SaveFileName + "?tag=OverallPlayerDeathCount"))
        {
            OverallPlayerDeathCount = ES2.Load<int>(SaveFileName + "?tag=OverallPlayerDeathCount");
        }

        if (ES2.Exists(SaveFileName + "?tag=CombatWon"))
        {
            CombatWon = ES2.Load<int>(SaveFileName + "?tag=CombatWon");
        }

        if (ES2.Exists(SaveFileName + "?tag=TotalMissedKey"))
        {
            TotalMissedKey = ES2.Load<int>(SaveFileName + "?tag=TotalMissedKey");
        }
        if (ES2.Exists(SaveFileName + "?tag=HighestNoMissStreak"))
        {
            HighestNoMissStreak = ES2.Load<int>(SaveFileName + "?tag=HighestNoMissStreak");
        }

        if (ES2.Exists(SaveFileName + "?tag=TypedWordCount"))
        {
            TypedWordCount = ES2.Load<int>(SaveFileName + "?tag=TypedWordCount");
        }

        if (ES2.Exists(SaveFileName + "?tag=TotalTypedCharacterCount"))
        {
            TotalTypedCharacterCount = ES2.Load<int>(SaveFileName + "?tag=TotalTypedCharacterCount");
        }

        if (ES2.Exists(SaveFileName + "?tag=UnlockedAchievementArray"))
        {
            UnlockedAchievementArray = ES2.LoadHashSet<string>(SaveFileName + "?tag=UnlockedAchievementArray");
        }

        if (ES2.Exists(SaveFileName + "?tag=StepCount"))
        {
            StepCount = ES2.Load<int>(SaveFileName + "?tag=StepCount");
        }

        if (ES2.Exists(SaveFileName + "?tag=EnemyKilledCount"))
        {
            EnemyKilledCount = ES2.Load<int>(SaveFileName + "?tag=EnemyKilledCount");
        }

        if (ES2.Exists(SaveFileName + "?tag=_HighestComboCount"))
        {
            _HighestComboCount = ES2.Load<int>(SaveFileName + "?tag=_HighestComboCount");
        }

        if (ES2.Exists(SaveFileName + "?tag=EnemyBurnedCount"))
        {
            EnemyBurnedCount = ES2.Load<int>(SaveFileName + "?tag=EnemyBurnedCount");
        }

        if (ES2.Exists(SaveFileName + "?tag=EnemyZappedCount"))
        {
            EnemyZappedCount = ES2.Load<int>(SaveFileName + "?tag=EnemyZappedCount");
        }

        if (ES2.Exists(SaveFileName + "?tag=EnemyStoppedCount"))
        {
            EnemyStoppedCount = ES2.Load<int>(SaveFileName + "?tag=EnemyStoppedCount");
        }

        if (ES2.Exists(SaveFileName + "?tag=EnemyPushedCount"))
        {
            EnemyPushedCount = ES2.Load<int>(SaveFileName + "?tag=EnemyPushedCount");
        }

        if (ES2.Exists(SaveFileName + "?tag=HighestWPM"))
        {
            HighestWPM = ES2.Load<float>(SaveFileName + "?tag=HighestWPM");
        }

        if (ES2.Exists(SaveFileName + "?tag=NestClearedCount"))
        {
            NestClearedCount = ES2.Load<int>(SaveFileName + "?tag=NestClearedCount");
        }

        if (ES2.Exists(SaveFileName + "?tag=OpenenedChestCount"))
        {
            OpenenedChestCount = ES2.Load<int>(SaveFileName + "?tag=OpenenedChestCount");
        }
    }

    /// <summary>
    /// Writes every persisted field under the tag Load reads. Renaming a tag in only one of the two
    /// methods makes that stat keep its current value on load. A null achievement set is replaced
    /// by an empty one before writing. Nothing reaches the file until writer.Save is called at the
    /// end.
    /// </summary>
    public void Save()
    {
        ES2Writer writer = ES2Writer.Create(SaveFileName);

        int[] CharacterPerSecondArray_temp = new int[CharacterPerSecondArray.Count];

        if (UnlockedAchievementArray == null)
        {
            UnlockedAchievementArray = new HashSet<string>();
        }

        // CopyTo keeps list order, so the newest sample is stored first.
        CharacterPerSecondArray.CopyTo(CharacterPerSecondArray_temp, 0);
        writer.Write(CharacterPerSecondArray_temp, "CharacterPerSecondArray");
        writer.Write(CombatPlayerDeathCount, "CombatPlayerDeathCount");
        writer.Write(OverallPlayerDeathCount, "OverallPlayerDeathCount");

        writer.Write(CombatWon, "CombatWon");
        writer.Write(TotalMissedKey, "TotalMissedKey");
        writer.Write(HighestNoMissStreak, "HighestNoMissStreak");

        writer.Write(TypedWordCount, "TypedWordCount");

        writer.Write(TotalTypedCharacterCount, "TotalTypedCharacterCount");

        writer.Write(UnlockedAchievementArray, "UnlockedAchievementArray");

        writer.Write(StepCount, "StepCount");

        writer.Write(EnemyKilledCount, "EnemyKilledCount");

        writer.Write(_HighestComboCount, "_HighestComboCount");

        writer.Write(EnemyBurnedCount, "EnemyBurnedCount");

        writer.Write(EnemyZappedCount, "EnemyZappedCount");

        writer.Write(EnemyStoppedCount, "EnemyStoppedCount");

        writer.Write(EnemyPushedCount, "EnemyPushedCount");

        writer.Write(HighestWPM, "HighestWPM");

        writer.Write(NestClearedCount, "NestClearedCount");

        writer.Write(OpenenedChestCount, "OpenenedChestCount");

        writer.Save();
    }
    #endregion Save
}
