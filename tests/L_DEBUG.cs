// Jobs L1-L6: the F-key cheats, debug pins, the error indicator, debug plots, unique ids and the inspector debug switches.
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>
/// Drives the game through its simulated engine in xUnit tests of the debug tools: each test boots,
/// optionally loads the hub with extra objects built by a callback, sends key presses, advances
/// time with Run, and then asserts on the global managers. Cheat writes a command string into one
/// of the cheat handler's F-key arrays and plays the matching key chord, so every cheat test
/// depends on that slot being read when the key fires. Objects created inside a BootInHub callback
/// are captured in locals and only exist after BootInHub returns. Unity's overloaded == is used
/// wherever a destroyed object must compare equal to null.
/// </summary>
public class L_DEBUG : GAME_TEST
{
	/// <summary>
	/// Looked up on every access rather than cached, so each call reads the component found at that
	/// moment.
	/// </summary>
	static DEBUG_CHEAT_HANDLER Cheats
	{
		get { return Find("Managers").GetComponent<DEBUG_CHEAT_HANDLER>(); }
	}

	static PLAYER_MOVEMENT Movement
	{
		get { return Player.GetComponent<PLAYER_MOVEMENT>(); }
	}

	// Binds the command to the F key and presses it while holding the modifiers; the queued actions run once they are let go.
	static void Cheat(string[] commands, KeyCode f_key, string command, params KeyCode[] modifiers)
	{
		// F1 maps to index 0, so F3 writes slot 2 and F12 writes slot 11; this relies on Unity's
		// F-key codes being consecutive, and the array needs at least that many slots.
		commands[f_key - KeyCode.F1] = command;
		foreach (KeyCode modifier in modifiers)
		{
			Engine.Press(modifier);
		}
		Press(f_key);
		foreach (KeyCode modifier in modifiers)
		{
			Engine.Release(modifier);
		}
		// Advancing 0.1 s after the release gives the queued actions a frame to run, so asserts
		// placed right after Cheat already see their effects.
		Run(0.1f);
	}

	static void Hold(KeyCode key, float seconds)
	{
		Engine.Press(key);
		Run(seconds);
		Engine.Release(key);
		// The extra 0.1 s lets the release be processed before the caller asserts.
		Run(0.1f);
	}

	// A walking enemy of a combat, with its model, its word template and the death effect it spawns.
	static COMBAT_NORMAL_ENEMY Enemy(GameObject content, Vector3 position)
	{
		// Registered before the enemy exists so that killing it can spawn this effect.
		Engine.RegisterResource("Effects/monsters_death", BOOT.Node(null, "monsters_death"));
		GameObject template = BOOT.Node(null, "word", typeof(MeshRenderer), typeof(TextMeshPro));
		Engine.MakeAsset(template);
		GameObject enemy = BOOT.Node(content, "enemy");
		enemy.transform.position = position;
		BOOT.Node(enemy, "model", typeof(Animator), typeof(MeshRenderer));
		COMBAT_NORMAL_ENEMY combat_enemy = enemy.AddComponent<COMBAT_NORMAL_ENEMY>();
		combat_enemy.TextTemplate = template.GetComponent<TextMeshPro>();
		// Gives the enemy a dictionary category to draw its words from.
		combat_enemy.DictionaryCategory = "easy";
		return combat_enemy;
	}

	static T Item<T>(GameObject content, string zone, string name, string id) where T : INTERACTABLE_OBJECT
	{
		Transform items = content.transform.Find("Items");
		// Reuses an existing zone node under Items or creates one, so two items in Zone_Start
		// share a parent; content must already hold an Items child, or the Find on items fails.
		GameObject zone_object = items.Find(zone) != null ? items.Find(zone).gameObject : BOOT.Node(items.gameObject, zone);
		T item = BOOT.Node(zone_object, name).AddComponent<T>();
		item.UniqueIdentifier = id;
		return item;
	}

	// Boots and loads the hub, whose content also holds what fill adds.
	void BootInHub(Action<GameObject> fill = null)
	{
		Boot((scene, content) =>
		{
			// The callback is applied only to the hub's content, and a null fill just loads the
			// hub unchanged.
			if (scene == "Scene_Hub" && fill != null)
			{
				fill(content);
			}
		});
		LoadScene("Scene_Hub");
	}

	[Fact]
	public void L1_CheatKeysOpenASceneAndGivePointsSkillsLanguageAndDifficulty()
	{
		Boot();

		// Ctrl+Shift+F12 opens the hub, and the 3.5 s run covers the scene load.
		Cheat(Cheats.ControlShiftedFKeyFunctions, KeyCode.F12, "open_scene:Scene_Hub", KeyCode.LeftControl, KeyCode.LeftShift);
		Run(3.5f);
		// Several commands are joined with & and each takes its argument after a colon; the
		// asserts expect Ice to go from 0 to 1 and Velocity to be set to 2.
		Cheat(Cheats.FKeyFunctions, KeyCode.F1, "add_points:50&unlock_skill:Fire&level_up_skill:Ice&set_skill_level:Velocity:2", KeyCode.LeftControl);
		// Difficulty ends at 7 - 2 = 5, and the time scale goes 1 + 1 - 0.5 = 1.5.
		Cheat(Cheats.ShiftedFKeyFunctions, KeyCode.F5, "change_language:french&difficulty_up:7&difficulty_down:2&speed_up:1&speed_down:0.5", KeyCode.LeftShift);

		Assert.Equal("Scene_Hub", Game.CurrentScene);
		Assert.True(GAMEOBJECT_MANAGER.ProfileManager.GetTutorialIsComplete());
		Assert.Equal(50f, GAMEOBJECT_MANAGER.ScoreManager.InspirationPointGlobal);
		Assert.False(GAMEOBJECT_MANAGER.SkillManager.IsSkillLocked(LEVELABLE_ATTRIBUTE.Fire));
		Assert.Equal(1, GAMEOBJECT_MANAGER.SkillManager.GetSkillLevel(LEVELABLE_ATTRIBUTE.Ice));
		Assert.Equal(2, GAMEOBJECT_MANAGER.SkillManager.GetSkillLevel(LEVELABLE_ATTRIBUTE.Velocity));
		Assert.Equal("french", GAMEOBJECT_MANAGER.ProfileManager.GetCurrentProfile().Language);
		Assert.Equal(5f, GAMEOBJECT_MANAGER.DifficultyManager.CurrentDifficultyLevel);
		Assert.Equal(1.5f, Time.timeScale);
		Assert.Empty(Engine.Exceptions);

		// The cheat takes an int, so the enum value is cast.
		Cheats.DEBUG_AddMagicType((int)MAGIC_TYPE.Wind);
		Assert.True(GAMEOBJECT_MANAGER.MagicManager.IsMagicAvailable(MAGIC_TYPE.Wind));

		// Both commands share one key press, returning the time scale to 1 and Velocity to level
		// 0.
		Cheat(Cheats.ShiftedFKeyFunctions, KeyCode.F5, "speed_reset&reset_skill", KeyCode.LeftShift);
		Assert.Equal(1f, Time.timeScale);
		Assert.Equal(0, GAMEOBJECT_MANAGER.SkillManager.GetSkillLevel(LEVELABLE_ATTRIBUTE.Velocity));
	}

	// Ctrl, Shift and Ctrl+Shift each run their own array; a Steam release runs none.
	[Theory]
	[InlineData(true, false, false, 1f)]
	[InlineData(false, true, false, 10f)]
	[InlineData(true, true, false, 100f)]
	[InlineData(true, true, true, 0f)]
	public void L1_ModifiersPickTheCommandArrayAndASteamReleaseHasNone(bool control, bool shift, bool steam_release, float points)
	{
		Boot();
		Game.ItIsSteamRelease = steam_release;
		// Slot 2 is F3 in every array, so each modifier combination leaves a different point
		// total: Ctrl alone 1, Shift alone 10, both 100.
		Cheats.FKeyFunctions[2] = "add_points:1";
		Cheats.ShiftedFKeyFunctions[2] = "add_points:10";

		// Right-hand modifiers are used here while the other tests use left ones, so the asserts
		// also require either side to count; with a Steam release no array runs and the points
		// stay 0.
		Cheat(Cheats.ControlShiftedFKeyFunctions, KeyCode.F3, "add_points:100", (control ? new[] { KeyCode.RightControl } : new KeyCode[0]).Concat(shift ? new[] { KeyCode.RightShift } : new KeyCode[0]).ToArray());

		Assert.Equal(points, GAMEOBJECT_MANAGER.ScoreManager.InspirationPointGlobal);
	}

	[Fact]
	public void L1_KillAllKillsTheEnemiesAndRevealZoneRevealsTheNextLayers()
	{
		COMBAT_NORMAL_ENEMY enemy = null;
		TILE_DOOR item = null;
		BootInHub(content =>
		{
			enemy = Enemy(content, new Vector3(0f, 0f, 10f));
			item = Item<TILE_DOOR>(content, "Zone_3", "noanim_door", "door");
		});
		Assert.False(item.ItIsRevealed);

		Cheat(Cheats.FKeyFunctions, KeyCode.F2, "kill_all&reveal_zone", KeyCode.LeftControl);
		// The 4.5 s run covers the kill and the reveal before the asserts.
		Run(4.5f);

		// Unity's == is used because a destroyed enemy compares equal to null, which Assert.Null
		// would not detect.
		Assert.True(enemy == null);
		Assert.Equal(1, GAMEOBJECT_MANAGER.StatisticsManager.EnemyKilledCount);
		Assert.True(item.ItIsRevealed);
	}

	// The world reset waits for the next scene load, which then shows the unlocked layers hidden again.
	[Theory]
	[InlineData("open_scene:Scene_Hub", true)]
	[InlineData("reset_world&open_scene:Scene_Hub", false)]
	public void L1_ResetWorldHidesTheUnlockedLayersAtTheNextLoad(string command, bool revealed)
	{
		TILE_DOOR item = null;
		BootInHub(content => item = Item<TILE_DOOR>(content, "Zone_0", "noanim_door", "door"));
		// Unlocking layer 0 reveals the Zone_0 door; the reload shows it revealed again unless
		// reset_world came first.
		GAMEOBJECT_MANAGER.TileManagerLayer.UnlockLayer(0);

		Cheat(Cheats.FKeyFunctions, KeyCode.F4, command, KeyCode.LeftControl);
		Run(3.5f);

		Assert.Equal(revealed, item.ItIsRevealed);
	}

	// The move cheat frees a locked player from the nav mesh (L6: DEBUG_ToggleMoveCheat, DEBUG_ResetMovementLock); a scripted move ends it.
	[Fact]
	public void L1_MoveCheatLetsALockedPlayerWalkUntilAScriptedMove()
	{
		BootInHub();
		Movement.ForbidMovement();
		Vector3 start = Player.transform.position;
		Hold(KeyCode.W, 0.5f);
		// While movement is forbidden, holding W must leave the player exactly where it started.
		Assert.Equal(start, Player.transform.position);

		Cheat(Cheats.ShiftedFKeyFunctions, KeyCode.F9, "move_cheat", KeyCode.LeftShift);
		Hold(KeyCode.W, 0.5f);
		Assert.NotEqual(start, Player.transform.position);
		// Under the move cheat the player walks with its NavMeshAgent switched off.
		Assert.False(Player.GetComponent<NavMeshAgent>().enabled);

		Movement.MoveToLocation(start);
		// The scripted move switches the agent back on, which ends the cheat.
		Assert.True(Player.GetComponent<NavMeshAgent>().enabled);
	}

	[Fact]
	public void L2_DebugPinsAreSpawnedColouredAndTheEndKeyRemovesThem()
	{
		Boot();
		GameObject prefab = BOOT.Node(null, "DEBUG_Pin");
		BOOT.Node(prefab, "head", typeof(MeshRenderer));
		// Spawned pins are built from this resource, which is why a pin's name is the clone name
		// followed by the given suffix.
		Engine.RegisterResource("DEBUG_Pin", prefab);

		GameObject pin = DEBUG_PIN_SPAWNER.SpawnDebugPin("_spawn", new Vector3(1f, 0f, 2f), Color.red);
		GameObject editor_pin = DEBUG_PIN_SPAWNER.SpawnDebugPinForEditor("_editor", Vector3.zero);
		Run(0.1f);
		Assert.Equal("DEBUG_Pin(Clone)_spawn", pin.name);
		Assert.Equal(new Vector3(1f, 0f, 2f), pin.transform.position);
		// The colour is read from the child renderer's material.
		Assert.Equal(Color.red, pin.GetComponentInChildren<MeshRenderer>().material.color);

		Press(KeyCode.End);
		Run(0.1f);

		// The End key must remove both the spawned pin and the editor pin.
		Assert.True(pin == null && editor_pin == null);
	}

	// A logged error shows the error indicator, a warning does not (L3); a player keeps the given ids, duplicates are reported, and the
	// inspector's id marker is removed (L5).
	[Theory]
	[InlineData("first", false)]
	[InlineData("door", true)]
	public void L3_L5_ADuplicateIdIsLoggedAsAnErrorThatShowsTheIndicator(string first_id, bool error_shown)
	{
		TILE_DOOR first = null, second = null;
		BootInHub(content =>
		{
			first = Item<TILE_DOOR>(content, "Zone_Start", "door_a", first_id);
			first.gameObject.AddComponent<vBugGameObjectReflectable>();
			second = Item<TILE_DOOR>(content, "Zone_Start", "door_b", "door");
		});

		// The indicator is the DEBUG_ERROR child of main_parent, and only its own active flag is
		// checked.
		Assert.Equal(error_shown, Find("main_parent").transform.Find("DEBUG_ERROR").gameObject.activeSelf);
		Assert.Equal(first_id, first.UniqueIdentifier);
		Assert.Equal("door", second.UniqueIdentifier);
		// Unity's == is used because the removed marker compares equal to null.
		Assert.True(first.GetComponent<vBugGameObjectReflectable>() == null);
	}

	// In the editor out of play mode, an empty or duplicated id gets a new one, registered, with the inspector's id marker (L5).
	[Fact]
	public void L5_InEditModeEmptyAndDuplicatedIdsGetNewRegisteredOnes()
	{
		// The engine is reset and the edit-mode flags are set before any door is created, so every
		// door below is handled as in the editor outside play mode.
		Engine.Reset();
		Application.isEditor = true;
		Application.isPlaying = false;

		// Order matters: the first door claims "door", so only the copy counts as a duplicate and
		// gets a new id.
		TILE_DOOR first = EditorDoor("door"), copy = EditorDoor("door"), blank = EditorDoor("");

		Assert.Equal("door", first.UniqueIdentifier);
		Assert.NotEqual("door", copy.UniqueIdentifier);
		Assert.False(string.IsNullOrEmpty(blank.UniqueIdentifier));
		// The registry must map the copy's new id back to the copy's own instance.
		Assert.Equal(copy.GetInstanceID(), UNIQUE_ID_REGISTRY.GetInstanceId(copy.UniqueIdentifier));
		Assert.NotNull(blank.GetComponent<vBugGameObjectReflectable>());
	}

	static TILE_DOOR EditorDoor(string id)
	{
		GameObject node = BOOT.Node(null, "door");
		TILE_DOOR door = node.AddComponent<TILE_DOOR>();
		door.UniqueIdentifier = id;
		// The id is assigned before the node is activated.
		node.SetActive(true);
		return door;
	}

	[Fact]
	public void L4_PlotsReceiveThePlayerSpeedMistypesAndDifficulty()
	{
		BootInHub();

		// Walking feeds PlayerSpeed; the asserts expect typing q to record one mistype and the WPM
		// sample to be 0.
		Hold(KeyCode.W, 0.5f);
		Press(KeyCode.Space);
		Type("q");
		Cheat(Cheats.FKeyFunctions, KeyCode.F6, "difficulty_up:3", KeyCode.LeftControl);

		var plots = PlotManager.Instance.Plots;
		Assert.True(plots["PlayerSpeed"].Max() > 0f);
		Assert.Equal(1f, plots["Mistype"].Last());
		Assert.Equal(3f, plots["Difficulty"].Last());
		// The hub is expected to publish an Enemy Factor plot as well.
		Assert.Equal(0f, plots["WPM"].Last());
		Assert.Contains("Enemy Factor", plots.Keys);
	}

	// COMBAT_ENEMY.DEBUG_TestMode: the enemy walks to DEBUG_Target instead of its own target.
	[Theory]
	[InlineData(false, 0f)]
	[InlineData(true, 5f)]
	public void L6_EnemyTestModeWalksToTheDebugTarget(bool test_mode, float x)
	{
		COMBAT_NORMAL_ENEMY enemy = null;
		BootInHub(content =>
		{
			enemy = Enemy(content, new Vector3(0f, 0f, 10f));
			enemy.DEBUG_TestMode = test_mode;
			enemy.DEBUG_Target = BOOT.Node(content, "target").transform;
			enemy.DEBUG_Target.position = new Vector3(6f, 0f, 10f);
			enemy.Speed = 1f;
			// Speed is fixed at 1 and unaffected by difficulty, so the distance covered in 6 s
			// does not depend on the difficulty level.
			enemy.IsAffectedByDifficulty = false;
		});

		Run(6f);

		// A precision of 1 rounds both values to one decimal place; without test mode the enemy's
		// x stays at 0.
		Assert.Equal(x, enemy.transform.position.x, 1);
	}

	// PIANO_TILES.DEBUG_UpdateColors: colours changed in the inspector show at once.
	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void L6_PianoTileUpdateColorsShowsColourEdits(bool update_colors)
	{
		PIANO_TILES tile = null;
		BootInHub(content =>
		{
			tile = Item<PIANO_TILES>(content, "Zone_Start", "piano", "piano");
			// Two materials are given because the tile colours the second one.
			tile.gameObject.AddComponent<MeshRenderer>().sharedMaterials = new[] { new Material(Shader.Find("Standard")), new Material(Shader.Find("Standard")) };
			tile.DEBUG_UpdateColors = update_colors;
		});

		// The colour is changed after the hub has loaded, so only the per-frame update can apply
		// it.
		tile.InactiveColor = Color.blue;
		Run(0.1f);

		// Reading materials returns the renderer's own instances, which is where the tile writes
		// _Diffusecolor.
		Assert.Equal(update_colors, tile.GetComponent<MeshRenderer>().materials[1].GetColor("_Diffusecolor").Equals(Color.blue));
	}

	// TILE_HUB_DOOR.DEBUG_AlwaysPlayCinematic: entering plays the door's rewards, standing in it does not open it.
	[Fact]
	public void L6_HubDoorAlwaysPlayCinematicPlaysTheRewardsWithoutOpening()
	{
		GameObject cinematic = null;
		BootInHub(content =>
		{
			TILE_HUB_DOOR door = Item<TILE_HUB_DOOR>(content, "Zone_Start", "hub_door", "hub_door");
			door.DEBUG_AlwaysPlayCinematic = true;
			door.LayerIndex = 4;
			cinematic = BOOT.Node(content, "cinematic");
			cinematic.SetActive(false);
			door.gameObject.AddComponent<REWARD_ACTIVATE_GAMEOBJECT>().ActivatedGameObject = cinematic;
		});
		GameObject door_object = Find("hub_door");

		// SendMessage calls the door's trigger handlers directly with the player's collider.
		door_object.SendMessage("OnTriggerEnter", Player.GetComponent<Collider>());
		door_object.SendMessage("OnTriggerStay", Player.GetComponent<Collider>());
		Run(0.1f);

		Assert.True(cinematic.activeSelf);
		// Standing in the door does not reveal its layer, 4.
		Assert.False(GAMEOBJECT_MANAGER.TileManagerLayer.LayerIsRevealed(4));
	}

	// PLAYER_PROFILE_MANAGER.DEBUG_MustRemoveSaveFiles: a profile reload (new game) wipes the profile's settings too.
	[Theory]
	[InlineData(false, "french")]
	[InlineData(true, "english")]
	public void L6_MustRemoveSaveFilesWipesTheProfileOnReload(bool must_remove, string language)
	{
		Boot();
		GAMEOBJECT_MANAGER.ProfileManager.ChangeLanguage("french");
		GAMEOBJECT_MANAGER.ProfileManager.DEBUG_MustRemoveSaveFiles = must_remove;

		// With the flag set, the reload returns the language to english; without it, french is
		// kept.
		GAMEOBJECT_MANAGER.ProfileManager.RemoveSave();

		Assert.Equal(language, GAMEOBJECT_MANAGER.ProfileManager.GetCurrentProfile().Language);
	}
}
