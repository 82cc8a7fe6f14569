// Jobs C1-C8: nest combats, enemies, free enemy zones, the infinite arena with its leaderboard and HUD, death and respawn.
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Runs combat through four setups built into a fire dungeon or a Halloween arena scene: a nest
/// whose waves come from a combat file through two spawners, a free enemy zone with one guardian,
/// an infinite arena trigger, and the main menu's arena details with their leaderboard. Each Play
/// method boots with a builder that adds its setup to the scene and keeps it in a field, registers
/// the enemy prefab through Prefab, then loads the level. Tests start combats by sending
/// OnTriggerEnter with the player's collider, type the enemies' words, advance time, and check
/// enemies, shown results, statistics and HUD texts. Leaderboard tests seed scores through
/// Steamworks.SteamStore with keep-best uploads.
/// </summary>
public class C_COMBAT : GAME_TEST
{
	/// <summary>
	/// The dungeon that every nest and free zone is built into.
	/// </summary>
	const string Level = "Scene_Dungeon_Fire";

	static TYPING_MANAGER Typing
	{
		get { return GAMEOBJECT_MANAGER.TypingManager; }
	}

	static PLAYER_MOVEMENT Movement
	{
		get { return Player.GetComponent<PLAYER_MOVEMENT>(); }
	}

	// The enemy prefab a scene holds as Prefabs/<archetype>: the enemy on its trigger collider, its model and its word template;
	// the spell and word effects it needs.
	static COMBAT_ENEMY Prefab(string archetype, Type kind, int health_point = 1)
	{
		// Registers the spell, hit and death effects that enemies spawn by resource path. C2 calls
		// Prefab again after PlayNest to change the enemy kind and health, and the later
		// registration is the one that gets spawned.
		foreach (string effect in new string[] { "piou", "piou2", "piou3", "piou4", "monsters_death" })
		{
			Engine.RegisterResource("Effects/" + effect, BOOT.Node(null, effect, typeof(ParticleSystem)));
		}
		Engine.RegisterResource("Effects/fx_prepare_neutral", BOOT.Node(null, "fx_prepare_neutral", typeof(ParticleSystem), typeof(EFFECT_SPELL)));
		GameObject template = BOOT.Node(null, "word", typeof(MeshRenderer), typeof(TextMeshPro));
		Engine.MakeAsset(template);
		GameObject prefab = BOOT.Node(null, archetype, typeof(SphereCollider), typeof(NavMeshAgent));
		BOOT.Node(prefab, "model", typeof(Animator), typeof(MeshRenderer));
		COMBAT_ENEMY enemy = (COMBAT_ENEMY)prefab.AddComponent(kind);
		enemy.TextTemplate = template.GetComponent<TextMeshPro>();
		enemy.DictionaryCategory = "easy";
		// A zero alternative chance keeps every word from easy; the speed of 0.5, on both the
		// enemy and its agent, means 0.5 covered per second in the chase checks, and 10 points per
		// kill gives the 20 the arena tests expect.
		enemy.AlternativeDictionaryChance = 0f;
		enemy.ItMustReceiveHit = true;
		enemy.HealthPoint = health_point;
		enemy.Speed = 0.5f;
		prefab.GetComponent<NavMeshAgent>().speed = 0.5f;
		enemy.PointsOnDeath = 10;
		Engine.RegisterResource("Prefabs/" + archetype, prefab);
		return enemy;
	}

	// A nest as a level holds it: the trigger reading its file, its spawners, the respawn point, its reward and the event
	// children, each activating an object of the level.
	static T Nest<T>(GameObject content, string id) where T : INTERACTABLE_OBJECT
	{
		// The nest sits at (0, 0, 8) and its children use local positions: Spawner_A ends at (-4,
		// 0, 16) and the respawn at (0, 0, 4), where C8 expects the player after death.
		GameObject node = BOOT.Node(content.transform.Find("Items/Zone_Start").gameObject, "nest", typeof(BoxCollider));
		node.transform.position = new Vector3(0f, 0f, 8f);
		T nest = node.AddComponent<T>();
		nest.UniqueIdentifier = id;
		Child(node, "Spawner_A", new Vector3(-4f, 0f, 8f), "EnemySpawner").AddComponent<COMBAT_SPAWNER>();
		Child(node, "Spawner_B", new Vector3(4f, 0f, 8f), "EnemySpawner").AddComponent<COMBAT_SPAWNER>();
		Child(node, "Respawn", new Vector3(0f, 0f, -4f), "Respawn");
		// Each of the five results gets its own hidden Shown<name> object under content; the
		// Reward activator sits on the nest itself and the others on children named after them, so
		// Shown tells which ones fired.
		foreach (string name in new string[] { "Reward", "Event_Gate", "Victory", "Perfect", "Defeat" })
		{
			GameObject shown = BOOT.Node(content, "Shown" + name);
			shown.SetActive(false);
			GameObject holder = name == "Reward" ? node : Child(node, name, Vector3.zero, "Untagged");
			holder.AddComponent<REWARD_ACTIVATE_GAMEOBJECT>().ActivatedGameObject = shown;
		}
		return nest;
	}

	static GameObject Child(GameObject parent, string name, Vector3 local_position, string tag)
	{
		GameObject child = BOOT.Node(parent, name);
		child.transform.localPosition = local_position;
		child.tag = tag;
		return child;
	}

	static COMBAT_ENEMY[] Enemies()
	{
		// Enemies with an empty current word are left out, so one typed to death but not yet
		// destroyed is not counted again.
		return UnityEngine.Object.FindObjectsOfType<COMBAT_ENEMY>().Where(enemy => enemy.GetCurrentText() != "").ToArray();
	}

	// Types the word of each enemy alive and lets the spells fly.
	static void TypeEnemies()
	{
		foreach (COMBAT_ENEMY enemy in Enemies())
		{
			Type(enemy.GetCurrentText());
		}
		// The 2.5 s lets the spells reach their targets before the next check.
		Run(2.5f);
	}

	// Whether holding the forward key moves the player.
	static bool Moves()
	{
		// Holds W for 0.3 s and compares positions; false means movement is blocked, as after a
		// death.
		Vector3 position = Player.transform.position;
		Engine.Press(KeyCode.W);
		Run(0.3f);
		Engine.Release(KeyCode.W);
		return Player.transform.position != position;
	}

	static bool Shown(string name)
	{
		return Find("Shown" + name) != null;
	}

	COMBAT_TRIGGER NestCombat;

	void PlayNest(string missing_spawner = null)
	{
		Boot((scene_name, content) =>
		{
			if (scene_name == Level)
			{
				NestCombat = Nest<COMBAT_TRIGGER>(content, "nest_1");
				NestCombat.CombatInformationFile = "nest_combat";
				if (missing_spawner != null)
				{
					// The spawner is destroyed inside the builder, before the level runs, so the
					// nest never has that child.
					UnityEngine.Object.DestroyImmediate(NestCombat.transform.Find(missing_spawner).gameObject);
				}
			}
		});
		Prefab("crawl_B", typeof(COMBAT_NORMAL_ENEMY));
		LoadScene(Level);
	}

	static void Enter(Component trigger)
	{
		// Calls the trigger handler by message with the player's collider, with no physics
		// contact.
		trigger.SendMessage("OnTriggerEnter", Player.GetComponent<Collider>());
	}

	// A free enemy zone: the zone's trigger, the trigger that spawns its guardian at SpawnPoint, its bounds, the respawn point.
	static COMBAT_ARENA Zone(GameObject content, string zone_name, bool it_respawns_after_reload)
	{
		Transform items = content.transform.Find("Items");
		// Reuses the named zone under Items if it exists, like Zone_Start, and creates it
		// otherwise; C3 passes Zone_1 to test a zone not yet revealed.
		GameObject zone_node = items.Find(zone_name) != null ? items.Find(zone_name).gameObject : BOOT.Node(items.gameObject, zone_name);
		GameObject node = BOOT.Node(zone_node, "free_enemy_zone", typeof(BoxCollider));
		// With the zone at (0, 0, 10), SpawnPoint lands at (0, 0, 16), PlayerRespawnPoint at (0,
		// 0, 3) and the bounds are a 20 by 20 box around the zone, values the C3 assertions use.
		node.transform.position = new Vector3(0f, 0f, 10f);
		Child(node, "SpawnPoint", new Vector3(0f, 0f, 6f), "Untagged");
		Child(node, "PlayerRespawnPoint", new Vector3(0f, 0f, -7f), "Untagged");
		Child(node, "MovementBounds", Vector3.zero, "Untagged").AddComponent<BoxCollider>().size = new Vector3(20f, 5f, 20f);
		Child(node, "Spawner", Vector3.zero, "Untagged").AddComponent<COMBAT_ARENA_SPAWNER>();
		COMBAT_ARENA zone = node.AddComponent<COMBAT_ARENA>();
		zone.UniqueIdentifier = "zone_1";
		zone.EnemyArchetype = "crawl_B";
		zone.ItRespawnsAfterReload = it_respawns_after_reload;
		return zone;
	}

	COMBAT_ARENA FreeZone;

	void PlayZone(string zone_name = "Zone_Start", bool it_respawns_after_reload = false)
	{
		Boot((scene_name, content) =>
		{
			if (scene_name == Level)
			{
				FreeZone = Zone(content, zone_name, it_respawns_after_reload);
				// The level's own spawn point moves to (0, 0, 1), in front of the zone.
				content.transform.Find("SpawnPoint").position = new Vector3(0f, 0f, 1f);
			}
		});
		Prefab("crawl_B", typeof(COMBAT_NORMAL_ENEMY));
		LoadScene(Level);
	}

	const string Arena = "Scene_Arena_Halloween";

	COMBAT_TRIGGER_INFINITE ArenaCombat;

	// Boots with the arena scene holding its infinite trigger (files of CombatArena/Halloween) and what fill adds.
	void BootArena(Action<string, GameObject> fill = null)
	{
		Boot((scene_name, content) =>
		{
			if (scene_name == Arena)
			{
				ArenaCombat = Nest<COMBAT_TRIGGER_INFINITE>(content, "arena_1");
				ArenaCombat.FolderName = "Halloween";
				// A single entry of 1; with it C4 sees crawl_B in the first wave and crawl_D after
				// it.
				ArenaCombat.FileToLevelUpCountArray = new int[] { 1 };
			}
			if (fill != null)
			{
				fill(scene_name, content);
			}
		});
		Prefab("crawl_B", typeof(COMBAT_NORMAL_ENEMY));
		Prefab("crawl_D", typeof(COMBAT_NORMAL_ENEMY));
	}

	void PlayArena()
	{
		BootArena();
		// Arena mode is set before the load; entering the trigger and 1.1 s then bring the first
		// enemy.
		Game.GameIsInArenaMode = true;
		LoadScene(Arena);
		Enter(ArenaCombat);
		Run(1.1f);
	}

	static string Display(string canvas, string display)
	{
		// Reads the Text child of a display under the HUD canvas, by path.
		return Find("/main_parent/HUDManager/" + canvas + "/" + display + "/Text").GetComponent<TextMeshProUGUI>().text;
	}

	// The arena details canvas of the main menu: the leaderboard's ten entries, the arena name and its typed entries.
	static INTERFACE_ARENA_DETAILS Details(GameObject parent)
	{
		GameObject canvas = BOOT.Node(parent, "ArenaCanvas");
		GameObject layout = BOOT.Node(BOOT.Node(BOOT.Node(canvas, "Leaderboards"), "Panel"), "VertLayout");
		for (int i = 0; i < 10; i++)
		{
			GameObject entry = BOOT.Node(layout, "Entry_" + i);
			BOOT.Node(entry, "Avatar", typeof(Image));
			foreach (string text in new string[] { "Number", "Name", "Score" })
			{
				BOOT.Text(entry, text, "");
			}
		}
		BOOT.Text(BOOT.Node(canvas, "ArenaName"), "ArenaName", "");
		INTERFACE_ARENA_DETAILS details = canvas.AddComponent<INTERFACE_ARENA_DETAILS>();
		Word(canvas, "FilterWorld", "world", details.OnFilterWorldClicked);
		Word(canvas, "FilterFriends", "friends", details.OnFilterFriendsClicked);
		Word(canvas, "FilterMe", "mine", details.OnFilterMeClicked);
		Word(canvas, "Previous", "previous", details.OnPreviousClicked);
		Word(canvas, "Next", "next", details.OnNextClicked);
		Word(canvas, "Refresh", "refresh", details.OnRefreshClicked);
		Word(canvas, "Play", "play", details.OnArenaPlayClicked);
		return details;
	}

	static void Word(GameObject parent, string name, string word, UnityEngine.Events.UnityAction action)
	{
		INTERFACE_TEXT entry = BOOT.Word(parent, word);
		entry.name = name;
		entry.GetComponent<Button>().onClick.AddListener(action);
	}

	INTERFACE_ARENA_DETAILS ArenaDetails;

	// The main menu scene: its menu with the arena entry beside the option, stats and arena details canvases.
	void BuildMenu(string scene_name, GameObject content)
	{
		if (scene_name != "Scene_main_menu")
		{
			return;
		}
		GameObject canvases = BOOT.Node(content, "Menu");
		GameObject main = BOOT.Node(canvases, "MainMenuCanvas");
		BOOT.Node(canvases, "OptionsCanvas", typeof(INTERFACE_BASE));
		BOOT.Node(canvases, "StatsCanvas", typeof(INTERFACE_BASE));
		ArenaDetails = Details(canvases);
		BOOT.Word(main, "new game").name = "New Game";
		BOOT.Word(main, "continue").name = "Continue";
		Word(main, "Arena", "arena", main.AddComponent<INTERFACE_MAIN_MENU>().OnArenaGameButtonClicked);
	}

	// Entries shown on the details canvas: rank, name and score of each, in order.
	string[] Entries()
	{
		Transform layout = ArenaDetails.transform.Find("Leaderboards/Panel/VertLayout");
		// Only active entries are read, each as rank, name and score joined by spaces, for example
		// 1 User 1 99.
		return Enumerable.Range(0, 10).Select(i => layout.Find("Entry_" + i)).Where(entry => entry.gameObject.activeSelf)
			.Select(entry => string.Join(" ", new string[] { "Number", "Name", "Score" }.Select(text => entry.Find(text).GetComponent<TextMeshProUGUI>().text))).ToArray();
	}

	static void Upload(Steamworks.CSteamID user, int score)
	{
		// Keep-best upload, so a lower later score for the same user leaves the higher one on the
		// board.
		Steamworks.SteamStore.Upload(Steamworks.SteamStore.FindOrCreate(Arena).Handle, user, Steamworks.ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodKeepBest, score);
	}

	static void Browse(string word)
	{
		Type(word);
		Run(0.1f);
	}

	[Fact]
	public void C1_TypingEveryEnemyWordWinsTheNestCombatForGood()
	{
		PlayNest();
		int won = 0;
		COMBAT_TRIGGER.OnCombatWon += () => won++;

		// Combat and typing start on entry; one enemy is up at 1.1 s, and the gate event fires
		// between 1.1 s and 1.6 s.
		Enter(NestCombat);
		Assert.True(Typing.ItIsInCombat && Typing.IsWriting());
		Run(1.1f);
		Assert.Single(Enemies());
		Assert.False(Shown("Event_Gate"));
		Run(0.5f);
		Assert.True(Shown("Event_Gate"));

		TypeEnemies();
		Run(1f);
		Assert.Single(Enemies());
		// After the second wave the combat ends, movement returns, and Reward, Victory and Perfect
		// show without Defeat, with one win and one cleared nest counted.
		TypeEnemies();

		Assert.False(Typing.ItIsInCombat);
		Assert.True(Moves());
		Assert.True(Shown("Reward") && Shown("Victory") && Shown("Perfect") && !Shown("Defeat"));
		Assert.Equal(1, won);
		Assert.Equal(1, GAMEOBJECT_MANAGER.StatisticsManager.NestClearedCount);
		Assert.Empty(Engine.Exceptions);

		// After a reload the gate and victory stay shown and entering does not restart the combat.
		LoadScene("Scene_Hub");
		LoadScene(Level);
		Assert.True(Shown("Event_Gate") && Shown("Victory"));
		Enter(NestCombat);
		Assert.False(Typing.ItIsInCombat);
	}

	[Fact]
	public void C1_AWinAfterADeathGivesTheVictoryButNotThePerfectOne()
	{
		PlayNest();
		Enter(NestCombat);
		Run(1.1f);
		// The enemy's touch kills the player; 8 s covers death and respawn before the retry, which
		// then wins without Perfect.
		Enter(Enemies()[0]);
		Run(8f);

		Enter(NestCombat);
		Run(1.1f);
		TypeEnemies();
		Run(1f);
		TypeEnemies();

		Assert.True(Shown("Victory") && !Shown("Perfect"));
	}

	[Fact]
	public void C1_AnEnemyOfASpawnerMissingInTheSceneIsSkippedAndTheCombatStillWon()
	{
		PlayNest("Spawner_B");
		Enter(NestCombat);
		Run(1.1f);

		// With Spawner_B destroyed, one round of typing and 1 s end the combat with a victory and
		// no exception.
		TypeEnemies();
		Run(1f);

		Assert.False(Typing.ItIsInCombat);
		Assert.True(Shown("Victory"));
		Assert.Empty(Engine.Exceptions);
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void C1_EnteringARunningCombatAgainLeavesItRunning(bool arena)
	{
		Component combat;
		if (arena)
		{
			PlayArena();
			combat = ArenaCombat;
		}
		else
		{
			PlayNest();
			Enter(NestCombat);
			Run(1.1f);
			combat = NestCombat;
		}

		// Entering again while running must not add a second enemy.
		Enter(combat);
		Run(1.1f);

		Assert.Single(Enemies());
	}

	[Fact]
	public void C1_TheNestReadsItsDecimalTimersUnderACommaDecimalCulture()
	{
		PlayNest();
		// Entry and timers run under a comma decimal culture; the nest file's decimal timers must
		// still parse so the gate shows after 2 s.
		UnderCommaDecimalCulture(() =>
		{
			Enter(NestCombat);
			Run(2f);
		});
		Assert.True(Shown("Event_Gate"));
		Assert.Empty(Engine.Exceptions);
	}

	[Theory]
	[InlineData(typeof(COMBAT_NORMAL_ENEMY))]
	[InlineData(typeof(COMBAT_NAVMESH_ENEMY))]
	public void C2_EnemyChasesThePlayerTakesAWordPerHitPointAndDies(Type kind)
	{
		PlayNest();
		// Replaces the prefab with the tested kind and two hit points; in 1 s at speed 0.5 the
		// enemy moves 0.5, within 10 degrees of the line to the player.
		Prefab("crawl_B", kind, 2);
		int deaths = 0;
		COMBAT_ENEMY.OnEnemyDeath += () => deaths++;
		Enter(NestCombat);
		Run(1.1f);
		COMBAT_ENEMY enemy = Enemies()[0];
		Vector3 start = enemy.transform.position;
		Run(1f);
		Assert.Equal(0.5f, Vector3.Distance(start, enemy.transform.position), 1);
		Assert.True(Vector3.Angle(enemy.transform.position - start, Player.transform.position - start) < 10f);

		// The first round takes one hit point, the second kills: one death, one kill, a death
		// effect under the enemy, the spawner's count at zero and the object gone 3 s later.
		TypeEnemies();
		Assert.Equal(0, deaths);
		TypeEnemies();
		Assert.Equal(1, deaths);
		Assert.Equal(1, GAMEOBJECT_MANAGER.StatisticsManager.EnemyKilledCount);
		Assert.NotNull(enemy.transform.Find("monsters_death(Clone)"));
		Assert.Equal(0, NestCombat.transform.Find("Spawner_A").GetComponent<COMBAT_SPAWNER>().GetSpawnedEnemyCount());
		Run(3f);
		Assert.True(enemy == null);

		// The other enemy's touch kills the player.
		Enter(Enemies()[0]);
		Assert.True(Movement.ItIsDead);
	}

	// An ice hit that lands while the enemy gets its speed back from the knockback of the previous one.
	[Fact]
	public void C2_AnEnemyHitAgainWhileItGetsBackItsSpeedGetsItAllBack()
	{
		PlayNest();
		// Three hit points, knockback level 1 and ice selected: two hits 2.2 s apart, and after 4
		// s the agent's speed must be back at the prefab's 0.5.
		COMBAT_ENEMY prefab = Prefab("crawl_B", typeof(COMBAT_NAVMESH_ENEMY), 3);
		prefab.MagicType = MAGIC_TYPE.None;
		prefab.IceEffect = BOOT.Node(prefab.gameObject, "fx_ice");
		BOOT.Node(prefab.IceEffect, "fx_ice_strike", typeof(Animation));
		Engine.RegisterResource("Effects/fx_prepare_ice", BOOT.Node(null, "fx_prepare_ice", typeof(ParticleSystem), typeof(EFFECT_SPELL)));
		GAMEOBJECT_MANAGER.SkillManager.SetSkillLevel(LEVELABLE_ATTRIBUTE.Knockback, 1, true);
		GAMEOBJECT_MANAGER.MagicManager.UnlockMagic(MAGIC_TYPE.Ice);
		GAMEOBJECT_MANAGER.MagicManager.CurrentSelectedMagic = MAGIC_TYPE.Ice;
		Enter(NestCombat);
		Run(1.1f);
		COMBAT_ENEMY enemy = Enemies()[0];

		Type(enemy.GetCurrentText());
		Run(2.2f);
		Type(enemy.GetCurrentText());
		Run(4f);

		Assert.Equal(0.5f, enemy.GetComponent<NavMeshAgent>().speed);
	}

	[Theory]
	[InlineData(typeof(COMBAT_NORMAL_ENEMY))]
	[InlineData(typeof(COMBAT_NAVMESH_ENEMY))]
	public void C2_AnEnemyWaitsWhileTheGameIsPausedAndKeepsToItsBounds(Type kind)
	{
		PlayZone();
		Prefab("crawl_B", kind);
		Transform bounds = FreeZone.transform.Find("MovementBounds");
		// Bounds moved to a 4 by 4 box at z = 16, whose near edge is at z = 14: while paused for 1
		// s the enemy stays at 16, and after 6 s of chase it stops at 14.
		bounds.position = new Vector3(0f, 0f, 16f);
		bounds.GetComponent<BoxCollider>().size = new Vector3(4f, 5f, 4f);
		Enter(FreeZone.transform.Find("Spawner"));
		Enter(FreeZone);
		COMBAT_ENEMY enemy = UnityEngine.Object.FindObjectOfType<COMBAT_ENEMY>();

		Press(KeyCode.Escape);
		Run(1f);
		Assert.Equal(16f, enemy.transform.position.z, 1);
		Press(KeyCode.Escape);
		Run(6f);
		Assert.Equal(14f, enemy.transform.position.z, 1);
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void C3_AFreeEnemyGuardsItsPointChasesThePlayerInItsZoneAndStaysDefeatedUnlessItRespawns(bool it_respawns_after_reload)
	{
		PlayZone("Zone_Start", it_respawns_after_reload);
		int defeated = 0;
		COMBAT_ARENA.OnEnemyDefeated += () => defeated++;
		// Entering the spawner twice must still give a single guardian, standing at SpawnPoint (0,
		// 0, 16).
		Enter(FreeZone.transform.Find("Spawner"));
		Enter(FreeZone.transform.Find("Spawner"));
		COMBAT_ENEMY enemy = UnityEngine.Object.FindObjectsOfType<COMBAT_ENEMY>().Single();
		Run(1f);
		Assert.Equal(new Vector3(0f, 0f, 16f), enemy.transform.position);

		Enter(FreeZone);
		Run(3f);
		// In 3 s at 0.5 the guardian chases to 14.5; once the player leaves the zone it walks back
		// 0.5 in 1 s to 15.
		Assert.Equal(14.5f, enemy.transform.position.z, 1);
		FreeZone.SendMessage("OnTriggerExit", Player.GetComponent<Collider>());
		Run(1f);
		Assert.Equal(15f, enemy.transform.position.z, 1);

		Press(KeyCode.Space);
		TypeEnemies();
		Assert.Equal(1, defeated);
		Run(3f);
		// Only with ItRespawnsAfterReload does the guardian return after the reload.
		LoadScene("Scene_Hub");
		LoadScene(Level);
		Enter(FreeZone.transform.Find("Spawner"));
		Assert.Equal(it_respawns_after_reload ? 1 : 0, UnityEngine.Object.FindObjectsOfType<COMBAT_ENEMY>().Length);
		Assert.Empty(Engine.Exceptions);
	}

	[Theory]
	[InlineData("Zone_Start", 1)]
	[InlineData("Zone_1", 0)]
	public void C3_TheGuardianOnlyAppearsInARevealedZone(string zone_name, int guardian_count)
	{
		PlayZone(zone_name);

		Enter(FreeZone.transform.Find("Spawner"));

		Assert.Equal(guardian_count, UnityEngine.Object.FindObjectsOfType<COMBAT_ENEMY>().Length);
	}

	[Fact]
	public void C3_TheGuardianTouchingThePlayerKillsItToTheZoneRespawnPointAndLeaves()
	{
		PlayZone();
		Enter(FreeZone.transform.Find("Spawner"));
		Enter(FreeZone);
		Run(0.1f);

		// The guardian's touch kills; after 8 s the player is alive at the zone's respawn point
		// (0, 0, 3) and the guardian is gone.
		Enter(UnityEngine.Object.FindObjectOfType<COMBAT_ENEMY>());
		Run(8f);

		Assert.False(Movement.ItIsDead);
		Assert.Equal(new Vector3(0f, 0f, 3f), Player.transform.position);
		Assert.Empty(UnityEngine.Object.FindObjectsOfType<COMBAT_ENEMY>());
	}

	[Fact]
	public void C3_ALiveGuardianIsLeftWithItsLevel()
	{
		PlayZone();
		Enter(FreeZone.transform.Find("Spawner"));
		Assert.Single(UnityEngine.Object.FindObjectsOfType<COMBAT_ENEMY>());

		// The scene change destroys the live guardian along with its level.
		LoadScene("Scene_Hub");

		Assert.Empty(UnityEngine.Object.FindObjectsOfType<COMBAT_ENEMY>());
	}

	[Fact]
	public void C4_TheArenaClimbsInDifficultyAndOnDeathUploadsTheScoreAndShowsTheResult()
	{
		PlayArena();
		// Waves go crawl_B, then crawl_D twice; dying uploads 20 for two kills at 10 each and
		// shows rank 1.
		Assert.Equal("crawl_B(Clone)", Enemies().Single().name);
		TypeEnemies();
		Run(1f);
		Assert.Equal("crawl_D(Clone)", Enemies().Single().name);
		TypeEnemies();
		Run(1f);
		Assert.Equal("crawl_D(Clone)", Enemies().Single().name);

		Enter(Enemies()[0]);
		Run(0.1f);
		Assert.Equal(20, Steamworks.SteamStore.BoardsByName[Arena].Ranked.Single().m_nScore);
		Assert.Equal("20", Display("ArenaEndingCanvas", "PointsDisplay"));
		Assert.Equal("1", Display("ArenaEndingCanvas", "RankDisplay"));
		Assert.Empty(Engine.Exceptions);
	}

	[Theory]
	[InlineData(5, "2 > 1", 20)]
	[InlineData(30, "1", 30)]
	public void C4_TheLeaderboardKeepsTheBestScoreAndTheResultShowsTheRankChange(int previous_score, string rank, int kept_score)
	{
		PlayArena();
		// Another user holds 15. From 5, the run's 20 replaces the old score and the rank moves
		// from 2 to 1; from 30, keep-best keeps 30 and the rank stays 1.
		Upload(new Steamworks.CSteamID(7UL), 15);
		Upload(Steamworks.SteamStore.LocalUser, previous_score);
		TypeEnemies();
		Run(1f);
		TypeEnemies();
		Run(1f);

		Enter(Enemies()[0]);
		Run(0.1f);

		Assert.Equal(rank, Display("ArenaEndingCanvas", "RankDisplay"));
		Assert.Equal(kept_score, Steamworks.SteamStore.BoardsByName[Arena].Ranked[0].m_nScore);
	}

	[Fact]
	public void C5_PlayingAnArenaFromItsDetailsLoadsItsSceneInArenaMode()
	{
		BootArena(BuildMenu);
		Type("arena");
		Run(0.5f);

		Type("play");
		Run(3.5f);

		Assert.Equal(Arena, Game.CurrentScene);
		Assert.True(Game.GameIsInArenaMode);
		// The arena visit must not become the scene recorded as the latest one loaded.
		Assert.NotEqual(Arena, Game.LatestSceneLoaded);
		Enter(ArenaCombat);
		Assert.True(Typing.ItIsInCombat);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void C5_TheEventMenuStartsItsArenaInArenaModeWithPauseAllowed()
	{
		BootArena((scene_name, content) =>
		{
			if (scene_name == "Scene_main_menu")
			{
				GameObject main = BOOT.Node(content, "MainMenuCanvas");
				BOOT.Node(content, "OptionsCanvas", typeof(INTERFACE_BASE));
				// The event menu's arena entry loads the arena directly, with no details canvas
				// between.
				Word(main, "Arena", "arena", main.AddComponent<INTERFACE_MAIN_MENU_JALRERA>().OnArenaGameButtonClicked);
			}
		});

		Type("arena");
		Run(3.5f);

		Assert.Equal(Arena, Game.CurrentScene);
		Assert.True(Game.GameIsInArenaMode && GAMEOBJECT_MANAGER.HudManager.PauseIsAllowed);
	}

	[Fact]
	public void C6_TheArenaLeaderboardShowsTheWorldPagesFriendsAndTheUsersOwnEntry()
	{
		Boot(BuildMenu);
		for (int user = 1; user <= 14; user++)
		{
			// Users 1 to 14 score 99 down to 86 and the local user 50, so it ranks 15th; page one
			// shows ranks from 1 with the user's entry in the tenth slot, and the next page holds
			// ranks 10 to 15, six entries.
			Upload(new Steamworks.CSteamID((ulong)user), 100 - user);
		}
		Upload(Steamworks.SteamStore.LocalUser, 50);
		Type("arena");
		Run(0.1f);

		Assert.Equal("Halloween", ArenaDetails.transform.Find("ArenaName/ArenaName").GetComponent<TextMeshProUGUI>().text);
		Assert.Equal(new[] { "1 User 1 99", "2 User 2 98" }, Entries().Take(2));
		Assert.Equal("15 Player 50", Entries()[9]);
		Assert.NotNull(ArenaDetails.transform.Find("Leaderboards/Panel/VertLayout/Entry_0/Avatar").GetComponent<Image>().sprite);

		Browse("next");
		Assert.Equal(new[] { "10 User 10 90", "11 User 11 89" }, Entries().Take(2));
		Assert.Equal(6, Entries().Length);
		Browse("previous");
		Assert.Equal("1 User 1 99", Entries()[0]);
		Browse("friends");
		Assert.Equal(new[] { "15 Player 50" }, Entries());
		Browse("world");
		Assert.Equal(10, Entries().Length);
	}

	[Theory]
	[InlineData("friends")]
	[InlineData("mine")]
	public void C6_FriendsAndOwnFiltersShowTheUsersEntryEvenFirstInTheWorld(string filter)
	{
		Boot(BuildMenu);
		// The local user leads with 70, so friends and mine both show only its first-place entry.
		Upload(new Steamworks.CSteamID(7UL), 60);
		Upload(Steamworks.SteamStore.LocalUser, 70);
		Type("arena");
		Run(0.1f);

		Browse(filter);

		Assert.Equal(new[] { "1 Player 70" }, Entries());
	}

	[Fact]
	public void C7_TheArenaHudShowsTheArenaPointsAndHighScoreFromZeroEachGame()
	{
		PlayArena();
		GameObject hud = Find("/main_parent/HUDManager/ArenaHudCanvas");
		// One kill gives 10 points and a high score of 10; reloading the arena puts the points
		// back to 0 but keeps the high score, and leaving arena mode hides the HUD.
		TypeEnemies();
		Assert.Equal("10", Display("ArenaHudCanvas", "PointsInfoDisplay"));
		Assert.Equal("10", Display("ArenaHudCanvas", "HighScoreDisplay"));

		LoadScene(Arena);
		Assert.Equal("0", Display("ArenaHudCanvas", "PointsInfoDisplay"));
		Assert.Equal("10", Display("ArenaHudCanvas", "HighScoreDisplay"));
		Game.GameIsInArenaMode = false;
		LoadScene("Scene_Hub");
		Assert.False(hud.activeSelf);
	}

	[Fact]
	public void C8_DeathInANestShowsASentenceRollsTheScoreBackAndRespawnsForAnotherTry()
	{
		PlayNest();
		Enter(NestCombat);
		Run(1.1f);
		TypeEnemies();
		Assert.Equal(10f, GAMEOBJECT_MANAGER.ScoreManager.InspirationPointGlobal);
		Run(1f);
		float difficulty = GAMEOBJECT_MANAGER.DifficultyManager.CurrentDifficultyLevel;

		// Death resets inspiration to 0 and lowers difficulty by 5; at 3 s one of the 13 death
		// sentences shows, and at 7.5 s the player is back at (0, 0, 4) with Defeat shown, no
		// enemy left and the nest ready again.
		Enter(Enemies()[0]);
		Assert.True(Movement.ItIsDead);
		Assert.False(Typing.IsWriting() || Typing.ItIsInCombat || Moves());
		Assert.Equal(0f, GAMEOBJECT_MANAGER.ScoreManager.InspirationPointGlobal);
		Assert.Equal(difficulty - 5f, GAMEOBJECT_MANAGER.DifficultyManager.CurrentDifficultyLevel);
		Run(3f);
		TextMeshProUGUI sentence = Find("/main_parent/HUDManager/DeathCanvas/DeathScreen/DeathText").GetComponent<TextMeshProUGUI>();
		Assert.Contains(sentence.text, Enumerable.Range(0, 13).Select(i => TEXT_SENTENCE_MANAGER.GetSentence("death_sentence_" + i)));
		Run(4.5f);
		Assert.False(Movement.ItIsDead);
		Assert.Equal(new Vector3(0f, 0f, 4f), Player.transform.position);
		Assert.True(Shown("Defeat"));
		Assert.Empty(UnityEngine.Object.FindObjectsOfType<COMBAT_ENEMY>());

		Enter(NestCombat);
		Assert.True(Typing.ItIsInCombat);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void C8_DeathInTheArenaEndsTheRunAndRespawnsForTheNext()
	{
		PlayArena();
		// Two runs in a row must each end with 0 points, a live player at (0, 0, 4) and no enemy;
		// the message names the run that fails.
		for (int run = 0; run < 2; run++)
		{
			TypeEnemies();
			Run(1f);
			Enter(Enemies()[0]);
			Run(8f);
			Assert.Equal("0", Display("ArenaHudCanvas", "PointsInfoDisplay"));

			Assert.False(Movement.ItIsDead, "run " + run);
			Assert.Equal(new Vector3(0f, 0f, 4f), Player.transform.position);
			Assert.Empty(UnityEngine.Object.FindObjectsOfType<COMBAT_ENEMY>());
			Enter(ArenaCombat);
			Run(1.1f);
		}
		Assert.Empty(Engine.Exceptions);
	}
}
