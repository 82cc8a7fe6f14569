/*
 * Runs a one-time scripted fight described by an XML resource. Start parses the file, maps child
 * spawners by object name, and resolves the respawn point and the victory, perfect victory and
 * defeat children. When the player walks into the trigger, Activate starts the first sequence.
 * Update waits for each sequence's own timer, then UpdateSequence dispatches queued events and
 * enemy spawns until the queue is empty and no spawned enemy remains. StartSequence then moves on
 * or, past the last sequence, finishes with rewards and victory events. A player death stops the
 * fight, and the respawn callback clears the spawners so the trigger can be entered again.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

public interface ICombatSequencer
{
    void Activate();
    void Deactivate();
    void PlayerDied();
}

public class COMBAT_TRIGGER : INTERACTABLE_OBJECT, ICombatSequencer
{
    /// <summary>
    /// When false, Activate and Deactivate switch the "Fight" sound parameter on and off; boss
    /// battles leave it untouched.
    /// </summary>
    public bool ItIsBossBattle = true;
    public string CombatInformationFile;

    /// <summary>
    /// Children found by the names held in the victory_event, perfect_victory_event and
    /// defeat_event XML nodes; each stays null when its node or child is absent, and every use
    /// checks for that.
    /// </summary>
    private Transform VictoryEvent, PerfectVictoryEvent, DefeatEvent;
    /// <summary>
    /// Pending nodes of the current sequence in file order, with its timer node left out;
    /// UpdateSequence dequeues from the front.
    /// </summary>
    private Queue<XML_NODE> EventArray;
    /// <summary>
    /// SequenceTimer counts scaled time since the current sequence started and is compared with the
    /// sequence's timer; EventTimer counts since the last dispatched node and is compared with the
    /// next queued node's timer.
    /// </summary>
    private float SequenceTimer;
    private float EventTimer;

    private bool ItIsActive, ItIsComplete;
    private GameObject MapIcon;
    private int SequenceIndex;
    /// <summary>
    /// SequenceEventCount is the queue size when a sequence starts, and SpawnedEventCount counts
    /// how many of those were dispatched; equality marks the sequence as fully dispatched.
    /// TotalEventCount and CurrentEventCount measure the same across the whole file.
    /// </summary>
    private int SequenceEventCount;
    private int SpawnedEventCount;
    private int TotalEventCount;
    private int CurrentEventCount;
    private Transform  PlayerRespawnPoint;
    private XML_NODE   RootNode;
    private List<XML_NODE> SequenceArray = new List<XML_NODE>();
    private Dictionary<string, COMBAT_SPAWNER>  SpawnerArray;
    private EFFECT_BASE SpecialEffect;
    /// <summary>
    /// Deaths across every attempt at this trigger; it is never reset, so the perfect victory event
    /// only fires if the player never died here.
    /// </summary>
    private int PlayerDeathCount;
    /// <summary>
    /// Knowledge skill level at or above which the map icon may show.
    /// </summary>
    private int MapIconKnowledgeLevel = 2;

    public delegate void VoidHandler();
    /// <summary>
    /// Static, so listeners hear the win and player death of every trigger without holding a
    /// reference to one instance.
    /// </summary>
    public static event VoidHandler OnCombatWon, OnPlayerDeath;

    /// <summary>
    /// Subscribes to the player's death for the length of the fight, resets SequenceIndex and
    /// starts combat at this trigger's position.
    /// </summary>
    public void Activate()
    {
        ItIsActive = true;

        GAMEOBJECT_MANAGER.Player.GetComponent<PLAYER_MOVEMENT>().OnPlayerDeath += COMBAT_TRIGGER_OnPlayerDeath;

        Reset();
        SequenceIndex = 0;
        if(SpecialEffect != null)
        {
            SpecialEffect.Hit();
        }
        GAMEOBJECT_MANAGER.Player.GetComponent<PLAYER_MOVEMENT>().StartCombat(transform.position);
    	// Requires a child tagged Respawn, since PlayerRespawnPoint is only set in Start.
    	GAMEOBJECT_MANAGER.GameController.NextSpawnPoint = PlayerRespawnPoint.position;

        SequenceArray.Clear();
        // The list is fetched again from RootNode, so a retried fight starts over from the first
        // sequence.
        SequenceArray = RootNode.GetChildernByName("sequence");
        CurrentEventCount = 0;
        StartSequence();

        if(!ItIsBossBattle)
            SoundParameterTransition("Fight", true);
    }

    /// <summary>
    /// Leaves ItIsActive set; only the respawn handler clears it.
    /// </summary>
    public void Deactivate()
    {
        GAMEOBJECT_MANAGER.TypingManager.ToggleCombatMode(false);
        GAMEOBJECT_MANAGER.Player.GetComponent<PLAYER_MOVEMENT>().StopCombat();

        GAMEOBJECT_MANAGER.Player.GetComponent<PLAYER_MOVEMENT>().OnPlayerDeath -= COMBAT_TRIGGER_OnPlayerDeath;

        if(!ItIsBossBattle)
            SoundParameterTransition("Fight", false);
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
    /// Fraction of non-timer nodes dispatched so far, for example 3 of 12 gives 0.25; a file with
    /// no events makes this 0/0, which is NaN in float division.
    /// </summary>
    public float GetProgressionPercentage()
    {
        return (float)CurrentEventCount / (float) TotalEventCount;
    }

    /// <summary>
    /// Kills the player and passes this trigger's Respawn child as the place to come back.
    /// </summary>
    public void PlayerDied()
    {
        GAMEOBJECT_MANAGER.Player.GetComponent<PLAYER_MOVEMENT>().Kill(PlayerRespawnPoint.position);
    }

    /// <summary>
    /// Restores a fight already won in a loaded save without replaying it. Rewards under every
    /// child named by an event node are re-applied with the after-reload flag, then the reward and
    /// the victory event follow, and ItIsComplete blocks OnTriggerEnter and Update. The perfect
    /// victory event is not replayed.
    /// </summary>
    public override void ReactivateAfterLoad()
    {
        if(SpecialEffect != null)
        {
            SpecialEffect.DisplayEffect();
        }

        foreach(XML_NODE node in SequenceArray)
        {
            foreach(XML_NODE event_node in node.GetChildTable())
            {
                if(event_node.Name == "event")
                {
                    Transform event_child = transform.Find(event_node.GetChildNodeByName("name").Value);
                    if(event_child != null)
                    {
                        ActivateEvent(event_child, true);
                    }
                }
            }
        }

        UnlockReward(true);

        if(VictoryEvent != null)
        {
            ActivateEvent(VictoryEvent, true);
        }

        ItIsComplete = true;
    }

    protected override void Awake()
    {
        base.Awake();

        SpecialEffect = GetComponentInChildren<EFFECT_BASE>();

        // The map icon and the listeners are only set up in play mode.
        if(Application.isPlaying)
        {
            // Two tile variants are checked, the mini one first; if neither is present, MapIcon
            // stays null and every icon handler skips.
            Transform tile_icon = transform.FindChild("a_combat_tile_mini/MapIcon_nest");
            if(tile_icon == null)
            {
                tile_icon = transform.FindChild("a_combat_tile/MapIcon_nest");
            }

            if(tile_icon != null)
            {
                MapIcon = tile_icon.gameObject;
                MapIcon.SetActive(GAMEOBJECT_MANAGER.SkillManager.GetKnowledgeLevel() >= MapIconKnowledgeLevel);
            }

            GAMEOBJECT_MANAGER.SkillManager.OnSkillLevelChanged += SkillManager_OnSkillLevelChanged;
            OnItIsRevealedChanged += COMBAT_TRIGGER_OnItIsRevealedChanged;
        }
    }

    /// <summary>
    /// An event is a child transform whose REWARD components, at any depth, are all activated; the
    /// flag tells them whether this is a replay after loading.
    /// </summary>
    void ActivateEvent(Transform event_child, bool it_is_after_reload)
    {
        REWARD[] reward_array = event_child.GetComponentsInChildren<REWARD>();
        foreach (REWARD reward in reward_array)
        {
            reward.Activate(it_is_after_reload, null);
        }
    }

    void COMBAT_TRIGGER_OnItIsRevealedChanged(bool new_value)
    {
        if(MapIcon != null)
        {
            // The icon needs both the revealed state and enough knowledge.
            MapIcon.SetActive(new_value && GAMEOBJECT_MANAGER.SkillManager.GetKnowledgeLevel() >= MapIconKnowledgeLevel);
        }
    }

    /// <summary>
    /// Runs on the player's death during an active fight: it stops combat, plays the effect's
    /// death, raises the static death event, counts the death and rolls the score back. The
    /// spawners and ItIsActive are left to the respawn handler.
    /// </summary>
    void COMBAT_TRIGGER_OnPlayerDeath()
    {
        Deactivate();
        if (SpecialEffect != null)
        {
            SpecialEffect.Die(false); 
        }
        if(OnPlayerDeath != null)
        {
            OnPlayerDeath();
        }
        PlayerDeathCount++;
        GAMEOBJECT_MANAGER.ScoreManager.LoadRollback();
    }

	/// <summary>
	/// This handler is subscribed in Start for the trigger's whole lifetime, so the ItIsActive
	/// check ignores respawns unrelated to this fight. Clearing ItIsActive re-arms OnTriggerEnter,
	/// and each spawner is reset and emptied before the defeat rewards fire.
	/// </summary>
	void COMBAT_TRIGGER_OnPlayerWillRespawn()
	{
        if(!ItIsActive)
            return;
		ItIsActive = false;

		foreach(COMBAT_SPAWNER spawner in SpawnerArray.Values)
		{
            if(spawner != null)
            {
                spawner.Reset();
                spawner.KillEnemies();
            }
		}

        if(DefeatEvent != null)
        {
            ActivateEvent(DefeatEvent, false);
        }
	}

    /// <summary>
    /// Timer children set the sequence's start delay and are read directly in Update, so they are
    /// kept out of the queue; every other node, event or enemy, is queued in order.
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

    protected override void OnDestroy()
    {
        base.OnDestroy();
        if(GAMEOBJECT_MANAGER.Player != null)
        {
            GAMEOBJECT_MANAGER.Player.GetComponent<PLAYER_MOVEMENT>().OnPlayerWillRespawn -= COMBAT_TRIGGER_OnPlayerWillRespawn;
        }
    }

    void OnTriggerEnter(Collider other)
    {
        // ItIsComplete keeps a won fight from restarting, and ItIsActive keeps a running one from
        // restarting on each entry.
        if(!ItIsActive && !ItIsComplete && other.CompareTag("Player"))
        {
            Activate();
        }
    }

    void Reset()
    {
    }

    void SkillManager_OnSkillLevelChanged(LEVELABLE_ATTRIBUTE attribute, int new_value)
    {
        // Shows or hides the icon to match ItIsRevealed once knowledge reaches the threshold;
        // other attributes and lower levels change nothing.
        if(attribute == LEVELABLE_ATTRIBUTE.Knowledge && new_value >= MapIconKnowledgeLevel && MapIcon != null)
        {
            MapIcon.SetActive(ItIsRevealed);
        }
    }

    void Start()
    {
        Dictionary<string, int> spawner_count_dictionary = new Dictionary<string, int>();
    
        SpawnerArray = new Dictionary<string, COMBAT_SPAWNER>();
        TextAsset text   = (TextAsset)Resources.Load("TextAsset/" + CombatInformationFile, typeof(TextAsset));
        RootNode = XML_PARSER.Parse(text.text);

        if(RootNode == null){
            Debug.LogError("RootNode is null. parsing: " + "TextAsset/" + CombatInformationFile);
        }


        // Only direct children are checked. Those tagged EnemySpawner are keyed by object name,
        // which the XML spawn_point values must match, and a duplicate name throws in
        // Dictionary.Add. The last child tagged Respawn becomes the respawn point.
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

        EventArray = new Queue<XML_NODE>();
        SequenceArray = RootNode.GetChildernByName("sequence");
        ItIsActive = false;

        if (RootNode.GetChildNodeByName("victory_event") != null)
        {
            VictoryEvent = transform.Find(RootNode.GetChildNodeByName("victory_event").Value); //name of victory event is stored in the victory tag in xml
        }

        if (RootNode.GetChildNodeByName("perfect_victory_event") != null)
        {
            PerfectVictoryEvent = transform.Find(RootNode.GetChildNodeByName("perfect_victory_event").Value); //name of perfect victory event is stored in the perfect victory tag in xml
        }

        if (RootNode.GetChildNodeByName("defeat_event") != null)
        {
            DefeatEvent = transform.Find(RootNode.GetChildNodeByName("defeat_event").Value); //name of defeat event is stored in the defeat tag in xml
        }

        TotalEventCount = 0;
        foreach(XML_NODE node in SequenceArray)
        {
            // A sequence's events are its children minus its timer nodes; for example, a sequence
            // with one timer and three enemies adds 3.
            TotalEventCount += node.GetChildTable().Count - node.GetChildernByName("timer").Count;
            foreach(XML_NODE event_node in node.GetChildTable())
            {
                // Counts enemy nodes per spawn_point over the whole file; two enemies at one
                // spawner and one at another give 2 and 1, and each total becomes that spawner's
                // TotalSpawnCount.
                if(event_node.Name == "enemy")
                {
                    int count;
                    XML_NODE spawn_point_node = event_node.GetChildNodeByName("spawn_point");
                    if(spawner_count_dictionary.TryGetValue(spawn_point_node.Value, out count))
                    {
                        count++;
                        spawner_count_dictionary[spawn_point_node.Value] = count;
                    }
                    else
                    {
                        count = 1;
                        spawner_count_dictionary.Add(spawn_point_node.Value, count);
                    }
                }
            }
        }

        foreach(KeyValuePair<string,int> KVP in spawner_count_dictionary)
        {
            if(SpawnerArray.ContainsKey(KVP.Key))
            {
                SpawnerArray[KVP.Key].TotalSpawnCount = KVP.Value;
            }
            else
            {
                Debug.LogError(KVP.Key + " from fight " + CombatInformationFile + " does not exist in scene. This error is not game threatening");
            }
        }

        if(GAMEOBJECT_MANAGER.Player != null)
        {
            // Registered here and removed in OnDestroy, unlike the death handler, which lives only
            // between Activate and Deactivate.
            GAMEOBJECT_MANAGER.Player.GetComponent<PLAYER_MOVEMENT>().OnPlayerWillRespawn += COMBAT_TRIGGER_OnPlayerWillRespawn;
        }
    }

    void StartSequence()
    {
        // Past the last sequence the fight is won. The trigger is recorded as used, marked
        // complete so Update stops, and rewarded. The victory event, the perfect victory event
        // (only with no deaths) and OnCombatWon follow. The Steam stat is only written when Steam
        // is initialized and stats were received.
        if(SequenceIndex >= SequenceArray.Count)
        {
            GAMEOBJECT_MANAGER.TileManagerLayer.RegisterUsedInteractable(UniqueIdentifier);
            ItIsComplete = true;

            UnlockReward(false);
            Deactivate();

            if(SpecialEffect != null)
            {
                SpecialEffect.Change();
            }

            if(VictoryEvent != null)
            {
                ActivateEvent(VictoryEvent, false);
            }

            if(PlayerDeathCount == 0 && PerfectVictoryEvent != null)
            {
                ActivateEvent(PerfectVictoryEvent, false);
            }

            if(OnCombatWon != null)
            {
                OnCombatWon();
            }

            GAMEOBJECT_MANAGER.StatisticsManager.NestClearedCount++;
            if(SteamManager.Initialized && GAMEOBJECT_MANAGER.GameController.StatsReceived)
            {
                Steamworks.SteamUserStats.SetStat("nest_cleared", GAMEOBJECT_MANAGER.StatisticsManager.NestClearedCount);
            }
        }
        else
        {
            // Otherwise the next sequence's nodes are queued, and its timers and counters restart
            // from zero.
            FillEventQueue(SequenceArray[SequenceIndex].GetChildTable());
            EventTimer = 0;
            SequenceTimer = 0;
            SpawnedEventCount = 0;
            SequenceEventCount = EventArray.Count;
        }
    }

    void Update()
    { 
        // While paused, neither timer advances.
        if(GAMEOBJECT_MANAGER.GameController != null &&  GAMEOBJECT_MANAGER.GameController.GameIsPaused) {return;}

        if(ItIsActive && !ItIsComplete)
        {
            // Difficulty scales how fast the sequence delay elapses; with a scaling of 2, a timer
            // of 3 is reached after 1.5 real seconds.
            SequenceTimer += Time.deltaTime * GAMEOBJECT_MANAGER.DifficultyManager.GetCombatSequenceTimeScaling();
            // InvariantCulture makes a value like 1.5 parse the same under every system locale.
            // Once the delay is reached, UpdateSequence runs every frame until the sequence ends.
            if(SequenceTimer >= float.Parse(SequenceArray[SequenceIndex].GetChildNodeByName("timer").Value, CultureInfo.InvariantCulture))
            {
                UpdateSequence();
            }
        }
    }

    void UpdateSequence()
    {
        // EventTimer only advances once the sequence delay has passed.
        EventTimer += Time.deltaTime * GAMEOBJECT_MANAGER.DifficultyManager.GetCombatEventTimeScaling();
        bool need_to_activate_event = false;

        // Several nodes may dispatch in one frame. After each one EventTimer is zero, so the next
        // goes at once only if its timer is zero or less, or no spawned enemy remains; otherwise
        // the loop ends and waits for later frames.
        do
        {
            need_to_activate_event = false;
            if (EventArray.Count > 0)
            {
                // An empty field lets the next node go early, so clearing all enemies speeds up
                // the wave.
                if (EventTimer >= float.Parse(EventArray.Peek().GetChildNodeByName("timer").Value, CultureInfo.InvariantCulture) || GetCurrentEnemyCount() == 0)
                {
                    XML_NODE current_node = EventArray.Dequeue();

                    if (current_node.Name == "event")
                    {
                        Transform event_child = transform.Find(current_node.GetChildNodeByName("name").Value);
                        if (event_child != null)
                        {
                            ActivateEvent(event_child, false);
                        }
                        else
                        {
                            Debug.LogWarning("Could not find child event " + event_child);
                        }
                    }
                    else
                    {
                        // Any node not named event is treated as an enemy spawn naming a spawner
                        // and an archetype.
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

        // The sequence ends only when every queued node was dispatched and all spawned enemies are
        // gone.
        if (SequenceEventCount == SpawnedEventCount && GetCurrentEnemyCount() == 0)
        {
            // StartSequence then refills the queue from the new index or, past the end, completes
            // the fight.
            FillEventQueue(SequenceArray[SequenceIndex].GetChildTable());
            SequenceIndex++;

            StartSequence();
        }
    }
}
