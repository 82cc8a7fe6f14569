/*
 * Runs an endless arena fight. Start groups the XML files of a Resources folder by a difficulty
 * number in their names and picks one at random. Activate replays the current file's sequences and
 * looks up the scene's Steam leaderboard. Sequences dispatch events and spawns as in the one-time
 * trigger, but after the last sequence StartSequence loads another random file, raising the
 * difficulty once enough files at the current level were played. A run ends only through
 * PlayerDied, which resets the spawners, rolls the score back and uploads the arena score to the
 * leaderboard.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

public class COMBAT_TRIGGER_INFINITE : INTERACTABLE_OBJECT, ICombatSequencer
{
    /// <summary>
    /// Maps each difficulty number to the files that carry it; filled once by RegisterCombatFiles.
    /// </summary>
    private Dictionary<int, List<TextAsset>> CombatSequencePerDifficultyArray;
    private TextAsset CurrentCombatInformationFile;

    /// <summary>
    /// For each difficulty, how many files must be loaded before moving to the next one;
    /// difficulties past the array's end use its last entry.
    /// </summary>
    public int[] FileToLevelUpCountArray;
    /// <summary>
    /// Subfolder under Resources/TextAsset/CombatArena whose files are loaded.
    /// </summary>
    public string FolderName;


    /// <summary>
    /// Handle set by OnLeaderboardFound; it stays at its default until a lookup succeeds.
    /// </summary>
    private Steamworks.SteamLeaderboard_t CurrentLeaderboard;
    private Queue<XML_NODE>     EventArray;

    private bool ItIsActive;
    private Transform  PlayerRespawnPoint;
    private XML_NODE   RootNode;
    private List<XML_NODE> SequenceArray = new List<XML_NODE>();

    private int SequenceIndex;
    private int SequenceEventCount;
    private int SpawnedEventCount;
    private int CurrentEventCount;
    /// <summary>
    /// Selects the file list to draw from. It is only set to zero in Start, so a new entry after a
    /// death continues at the difficulty already reached.
    /// </summary>
    private int CurrentCombatDifficulty= 0;

    /// <summary>
    /// Files loaded at the current difficulty, counting the one in use; LoadSequenceArray
    /// increments it, and a level-up sets it back to zero just before the next load.
    /// </summary>
    private int CurrentFileCount;

    private float SequenceTimer;
    private float EventTimer;

    private Dictionary<string, COMBAT_SPAWNER>  SpawnerArray;
    private EFFECT_BASE SpecialEffect;

    /// <summary>
    /// Reuses the file already loaded by Start or by the last file change, restarting it from its
    /// first sequence.
    /// </summary>
    public void Activate()
    {
        ItIsActive = true;
        Reset();
        SequenceIndex = 0;
        if(SpecialEffect != null)
        {
            SpecialEffect.Hit();
        }
        GAMEOBJECT_MANAGER.Player.GetComponent<PLAYER_MOVEMENT>().StartCombat(transform.position);

        SequenceArray.Clear();
        SequenceArray = RootNode.GetChildernByName("sequence");
        CurrentEventCount = 0;

        StartSequence();

        // The leaderboard is looked up by scene name asynchronously, and OnLeaderboardFound
        // receives the result.
        if(SteamManager.Initialized)
        {
            Steamworks.SteamAPICall_t handle = Steamworks.SteamUserStats.FindLeaderboard(GAMEOBJECT_MANAGER.GameController.CurrentScene);
            Steamworks.CallResult<Steamworks.LeaderboardFindResult_t> FindPersonalHighScore;
            FindPersonalHighScore = Steamworks.CallResult<Steamworks.LeaderboardFindResult_t>.Create(OnLeaderboardFound);

            FindPersonalHighScore.Set(handle);
        }

    }

    public void Deactivate()
    {
        // Clearing ItIsActive stops Update and lets OnTriggerEnter start the fight again.
        ItIsActive = false;
        GAMEOBJECT_MANAGER.TypingManager.ToggleCombatMode(false);
        GAMEOBJECT_MANAGER.Player.GetComponent<PLAYER_MOVEMENT>().StopCombat();
    }

    public int GetCurrentEnemyCount()
    {
        int enemy_count = 0;
        foreach(COMBAT_SPAWNER spawner in SpawnerArray.Values)
        {
            enemy_count += spawner.GetSpawnedEnemyCount();
        }
        return enemy_count;
    }
        
    /// <summary>
    /// Ends a run only while active, so repeated calls do nothing. The player is killed with the
    /// Respawn child as the return point, the score is rolled back and the spawners are reset. The
    /// arena score is then uploaded, and KeepBest keeps the leaderboard's higher value.
    /// </summary>
    public void PlayerDied()
    {
        if(ItIsActive)
        {
            if(SpecialEffect != null)
            {
                SpecialEffect.Die(false);
            }
            GAMEOBJECT_MANAGER.Player.GetComponent<PLAYER_MOVEMENT>().Kill(PlayerRespawnPoint.position);

            GAMEOBJECT_MANAGER.ScoreManager.LoadRollback();

            foreach(COMBAT_SPAWNER spawner in SpawnerArray.Values)
            {
                spawner.Reset();
            }

            if(SteamManager.Initialized)
            {
                // The arena score is cast to int, dropping any fraction.
                Steamworks.SteamAPICall_t handle = Steamworks.SteamUserStats.UploadLeaderboardScore(CurrentLeaderboard, Steamworks.ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodKeepBest, (int) GAMEOBJECT_MANAGER.ScoreManager.InspirationPointArena, null, 0);
                Steamworks.CallResult<Steamworks.LeaderboardScoreUploaded_t> SteamLeaderboardUploadScore;
                SteamLeaderboardUploadScore = Steamworks.CallResult<Steamworks.LeaderboardScoreUploaded_t>.Create(OnLeaderboardUploaded);
                SteamLeaderboardUploadScore.Set(handle);
            }
            ItIsActive = false;
        }
    }


    /// <summary>
    /// A zero found flag or an IO failure leaves CurrentLeaderboard unchanged.
    /// </summary>
    internal void OnLeaderboardFound(Steamworks.LeaderboardFindResult_t pCallback, bool bIOFailure) 
    {
        if(pCallback.m_bLeaderboardFound == 0 || bIOFailure)
        {
            Debug.Log("Leaderboard could not be found! " + GAMEOBJECT_MANAGER.GameController.CurrentScene);
            return;
        }

        CurrentLeaderboard = pCallback.m_hSteamLeaderboard;
    }


    /// <summary>
    /// On success, the arena ending screen shows whether the stored best changed, along with the
    /// previous and new global ranks; the canvas is found by its full scene path.
    /// </summary>
    internal void OnLeaderboardUploaded(Steamworks.LeaderboardScoreUploaded_t pCallback, bool bIOFailure) 
    {
        if(pCallback.m_bSuccess == 0 || bIOFailure)
        {
            Debug.Log("Leaderboard not updated! " + GAMEOBJECT_MANAGER.GameController.CurrentScene);
            return;
        }

        GameObject.Find("/main_parent/HUDManager/ArenaEndingCanvas").GetComponent<INTERFACE_ARENA_ENDING>().
                FillSteamDetails(pCallback.m_bScoreChanged != 0, pCallback.m_nGlobalRankPrevious, pCallback.m_nGlobalRankNew);
    }

    /// <summary>
    /// Nothing is restored after loading; the endless fight keeps no saved progress.
    /// </summary>
    public override void ReactivateAfterLoad()
    {
        
    }

    protected override void Awake()
    {
        base.Awake();
        SpecialEffect = GetComponentInChildren<EFFECT_BASE>();
    }

    void ActivateEvent(Transform event_child)
    {
        REWARD[] reward_array = event_child.GetComponentsInChildren<REWARD>();
        foreach (REWARD reward in reward_array)
        {
            reward.Activate(false, null);
        }
    }

	/// <summary>
	/// Stays subscribed for the trigger's lifetime and runs on every respawn, active or not,
	/// turning combat typing off and killing spawned enemies.
	/// </summary>
	void COMBAT_TRIGGER_INFINITE_OnPlayerWillRespawn()
	{
        GAMEOBJECT_MANAGER.TypingManager.ToggleCombatMode(false);

		foreach(COMBAT_SPAWNER spawner in SpawnerArray.Values)
		{
			spawner.KillEnemies();
		}
	}

    /// <summary>
    /// Timer children are read directly in Update, so only event and enemy nodes are queued.
    /// </summary>
    private void FillEventQueue(List<XML_NODE> event_list)
    {
        EventArray.Clear();
        foreach(XML_NODE node in event_list)
        {
            if(node.Name != "timer")
            {
                EventArray.Enqueue(node);
            }
        }
    }

    /// <summary>
    /// Picks a random file for the current difficulty; Random.Range with int bounds excludes the
    /// upper bound, so every index is reachable. The current difficulty must have an entry in the
    /// dictionary.
    /// </summary>
    private void LoadSequenceArray()
    {
        List<TextAsset> combat_file_array;
        combat_file_array = CombatSequencePerDifficultyArray[CurrentCombatDifficulty];
        CurrentCombatInformationFile = combat_file_array[UnityEngine.Random.Range(0, combat_file_array.Count)];
        RootNode = XML_PARSER.Parse(CurrentCombatInformationFile.text);

        if(RootNode == null){
            Debug.LogError("RootNode is null. parsing: " + CurrentCombatInformationFile.name);
        }

        CurrentFileCount++;

        // A fresh queue replaces the old one, and StartSequence refills it.
        EventArray = new Queue<XML_NODE>();
        SequenceArray = RootNode.GetChildernByName("sequence");
    }

    void OnDestroy()
    {
        if(GAMEOBJECT_MANAGER.Player != null)
        {
            GAMEOBJECT_MANAGER.Player.GetComponent<PLAYER_MOVEMENT>().OnPlayerWillRespawn -= COMBAT_TRIGGER_INFINITE_OnPlayerWillRespawn;
        }
    }

    void OnTriggerEnter(Collider other)
    {
        if(!ItIsActive && other.CompareTag("Player"))
        {
            Activate();
        }
    }

    /// <summary>
    /// File names are split on underscores, and the first token that parses as an integer is the
    /// difficulty; for example, wave_2_a gives 2.
    /// </summary>
    void RegisterCombatFiles()
    {
        string path = "TextAsset/CombatArena/" + FolderName + "/";
        CombatSequencePerDifficultyArray = new Dictionary<int, List<TextAsset>>();

        TextAsset[] file_array = Resources.LoadAll<TextAsset>(path);
        // parse the file name to extract difficulty level
        foreach(TextAsset file in file_array)
        {
            int difficulty = -1;
            string[] file_info = file.name.Split('_');
            for(int i = 0; i < file_info.Length; i++)
            {
                if(int.TryParse(file_info[i], out difficulty))
                {
                    break;
                }
                // TryParse writes 0 on failure, so the sentinel is restored before the next token
                // or the end of the loop.
                difficulty = -1;
            }
            // Files without a number are logged and left out.
            if(difficulty == -1)
            {
                Debug.LogError("Could not deduce difficulty level for file: " + file.name);
                continue;
            }

            List<TextAsset> result;
            if(CombatSequencePerDifficultyArray.TryGetValue(difficulty, out result))
            {
                result.Add(file);
            }
            else
            {
                result = new List<TextAsset>();
                result.Add(file);
                CombatSequencePerDifficultyArray.Add(difficulty, result);
            }
        }
    }

    void Reset()
    {
    }

    void Start()
    {
        // Files are grouped before the first load, because LoadSequenceArray reads the
        // difficulty-0 list.
        RegisterCombatFiles();
        CurrentCombatDifficulty  = 0;
        ItIsActive = false;
      
        SpawnerArray = new Dictionary<string, COMBAT_SPAWNER>();

        LoadSequenceArray();

        // Children tagged EnemySpawner are keyed by object name to match XML spawn_point values;
        // the Respawn-tagged child is the return point used by PlayerDied.
        foreach(Transform child in transform)
        {
            if (child.CompareTag("EnemySpawner"))
            {
                SpawnerArray.Add(child.name, child.gameObject.GetComponent<COMBAT_SPAWNER>());
            }
            else if(child.CompareTag("Respawn"))
            {
                PlayerRespawnPoint = child;
            }
        }

        if(GAMEOBJECT_MANAGER.Player != null)
        {
            GAMEOBJECT_MANAGER.Player.GetComponent<PLAYER_MOVEMENT>().OnPlayerWillRespawn += COMBAT_TRIGGER_INFINITE_OnPlayerWillRespawn;
        }
    }

    void StartSequence()
    {
        if(SequenceIndex >= SequenceArray.Count)
        {
            // With FileToLevelUpCountArray set to {2, 3}, finishing the second file at difficulty
            // 0 gives 2 <= 2. The counter resets, difficulty becomes 1, and the load below makes
            // the count 1, so difficulty 1 then needs three files. The comparison with the
            // dictionary's count stops at the highest difficulty when the keys run from 0 to n-1.
            bool level_up = FileToLevelUpCountArray[Mathf.Min(CurrentCombatDifficulty,FileToLevelUpCountArray.Length -1)] <= CurrentFileCount;
            SequenceArray.Clear();
            if(level_up && CurrentCombatDifficulty +1 < CombatSequencePerDifficultyArray.Count)
            {
                CurrentFileCount = 0;
                CurrentCombatDifficulty++;
            }
            // The new file must contain at least one sequence, since index 0 is read right after.
            SequenceIndex = 0;
            LoadSequenceArray();
        }
        FillEventQueue(SequenceArray[SequenceIndex].GetChildTable());
        EventTimer = 0;
        SequenceTimer = 0;
        SpawnedEventCount = 0;
        SequenceEventCount = EventArray.Count;
    }

    void Update()
    { 
        if(GAMEOBJECT_MANAGER.GameController != null &&  GAMEOBJECT_MANAGER.GameController.GameIsPaused) {return;}

        // There is no completion flag: sequences run as long as the fight is active.
        if(ItIsActive)
        {
            SequenceTimer += Time.deltaTime * GAMEOBJECT_MANAGER.DifficultyManager.GetCombatSequenceTimeScaling();
            // InvariantCulture parses values like 1.5 the same under every system locale; after
            // the delay, UpdateSequence runs every frame.
            if(SequenceTimer >= float.Parse(SequenceArray[SequenceIndex].GetChildNodeByName("timer").Value, CultureInfo.InvariantCulture))
            {	
                UpdateSequence();
            }
        }
    }

    void UpdateSequence()
    {
        EventTimer += Time.deltaTime * GAMEOBJECT_MANAGER.DifficultyManager.GetCombatEventTimeScaling();
        bool need_to_activate_event = false;
        // After each node EventTimer is zero, so further nodes go in the same frame only if their
        // timer is zero or less, or no spawned enemy is alive.
        do
        {
            need_to_activate_event = false;
            if (EventArray.Count > 0)
            {
                // An empty field lets the next node go early, so clearing enemies speeds the arena
                // up.
                if (EventTimer >= float.Parse(EventArray.Peek().GetChildNodeByName("timer").Value, CultureInfo.InvariantCulture) || GetCurrentEnemyCount() == 0)
                {
                    XML_NODE current_node = EventArray.Dequeue();

                    if (current_node.Name == "event")
                    {
                        Transform event_child = transform.Find(current_node.GetChildNodeByName("name").Value);
                        if (event_child != null)
                        {
                            ActivateEvent(event_child);
                        }
                        else
                        {
                            Debug.LogWarning("Could not find child event " + event_child);
                        }
                    }
                    else
                    {
                        string spawner_name = current_node.GetChildNodeByName("spawn_point").Value;
			            COMBAT_SPAWNER spawner;

			            if (SpawnerArray.TryGetValue(spawner_name, out spawner))
			            {
			                SpawnerArray[spawner_name].SpawnEnemy(current_node.GetChildNodeByName("archetype").Value);
			            }
			            else
			            {
			                Debug.LogWarning("ERROR: Spawner " + spawner_name + " does not exist");
			            }
                    }
                    need_to_activate_event = true;
                    EventTimer = 0;
                    SpawnedEventCount++;
                    CurrentEventCount++;
                }
            }
        } while (need_to_activate_event);

        // When the sequence is done, StartSequence refills the queue, loading a new file if the
        // last sequence has passed.
        if (SequenceEventCount == SpawnedEventCount && GetCurrentEnemyCount() == 0)
        {
            FillEventQueue(SequenceArray[SequenceIndex].GetChildTable());
            SequenceIndex++;

            StartSequence();
        }
    }
}
