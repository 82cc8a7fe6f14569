// Jobs G1-G11: moving the player, the tiles of a level (built, revealed, coloured, imported), the camera, and the ways
// to other places (dungeon tiles, scene changers, teleporters, the map, hub doors).
using System;
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>
/// Checks the world side of the game against a live engine. Each test boots, optionally with a
/// builder that adds objects to a scene's CONTENT while that scene is built, loads Scene_Hub, and
/// then plays through held keys, faked trigger messages and direct calls on components. Builders
/// run only when LoadScene builds a level, so what they place exists from the first playable frame.
/// Results are read from positions, active states, renderer flags, shader values, the ES2 save
/// files and Engine.Exceptions. The Tiled import tests instead write a .tmx file into the test's
/// save folder and call the loader directly.
/// </summary>
public class G_WORLD : GAME_TEST
{
	#region builders
	// The TileManager of the level being built (beside CONTENT; its inspector holds the tiles by layer).
	static TILE_ORGANIZER NewOrganizer()
	{
		// Takes the last live object named TileManager, so when several are live the latest in the
		// list wins. If there is none, FindLast returns null and GetComponent throws.
		return Engine.LiveObjects().FindLast(o => o.name == "TileManager").GetComponent<TILE_ORGANIZER>();
	}

	static GameObject Live(string name)
	{
		// Searches every live object by name, inactive ones included, which is why tests use it
		// for hidden tiles and decor. Find goes through GameObject.Find, which sees only active
		// objects. Returns the first match, or null.
		return Engine.LiveObjects().Find(o => o.name == name);
	}

	static AnimationClip Clip(string name)
	{
		// The clip has no curves; only its name is set.
		AnimationClip clip = new AnimationClip();
		clip.name = name;
		return clip;
	}

	static void Trigger(GameObject target, string message)
	{
		// SendMessage calls the named method on every component of target, passing the player's
		// collider, and so stands in for the physics engine reporting a trigger contact.
		target.SendMessage(message, Player.GetComponent<Collider>());
	}

	/// <summary>
	/// The extra frame after Release lets the game see the key come up before the position is read.
	/// The result is a displacement, so walking for 1 s at a maximum speed of 5 returns an x of
	/// about 5.
	/// </summary>
	static Vector3 Hold(KeyCode key, float seconds)
	{
		Vector3 start = Player.transform.position;
		Engine.Press(key);
		Run(seconds);
		Engine.Release(key);
		Engine.Frame(BOOT.FrameTime);
		return Player.transform.position - start;
	}

	static void Near(Vector3 expected, Vector3 actual, float tolerance = 0.05f)
	{
		Assert.True(Vector3.Distance(expected, actual) < tolerance, expected + " off by " + Vector3.Distance(expected, actual));
	}

	static HashSet<int> SavedLayers()
	{
		// Reads the tagged value straight from the hub's save file, so asserts see what was
		// written to disk rather than the live organizer.
		return ES2.LoadHashSet<int>("Scene_Hub_org.bin?tag=UncoveredLayerArray");
	}

	static List<string> SavedIds()
	{
		return ES2.LoadList<string>("Scene_Hub_org.bin?tag=ActivatedInteractableIdList");
	}

	static TELEPORTER Teleporter(GameObject parent, string name, string id)
	{
		// These child names and components make up the teleporter model. G9 later reaches
		// a_teleporter_tile/a_light_pilars by this path to check that the pillars follow the lock.
		GameObject root = BOOT.Node(parent, name, typeof(MeshRenderer));
		GameObject tile = BOOT.Node(root, "a_teleporter_tile");
		BOOT.Node(tile, "a_light_pilars");
		BOOT.Node(tile, "bottom_light", typeof(Light));
		foreach (string fx in new[] { "fx_paperbands_loop", "Enter_activated", "Enter_activated2" })
		{
			BOOT.Node(tile, fx, typeof(ParticleSystem));
		}
		TELEPORTER teleporter = root.AddComponent<TELEPORTER>();
		// This id is what RegisterUsedInteractable and the saved ActivatedInteractableIdList refer
		// to, as "tele_b" in G2 and "tele" in G9.
		teleporter.UniqueIdentifier = id;
		return teleporter;
	}

	static GameObject Flag(GameObject content, string name)
	{
		GameObject flag = BOOT.Node(content, name);
		// Starts inactive so a test can watch a reward turn it on; Find returns null for it until
		// then.
		flag.SetActive(false);
		return flag;
	}

	// The hub: a base tile (layer 0, x 0) and two tiles of layer 1 (x 30 with a decor, x 60), white until coloured; a
	// teleporter in the start zone; in zone 1 a teleporter with rewards and a word obstacle (in front of the frustum
	// camera); a reward object revealing layer 1 and colouring the tiles.
	static void BuildHub(string scene_name, GameObject content)
	{
		// Other scenes stay the blank level.
		if (scene_name != "Scene_Hub")
		{
			return;
		}
		TILE_ORGANIZER organizer = NewOrganizer();
		organizer.SpecialObjectAnimation = Clip("special_appear");
		organizer.PropAnimation = Clip("prop_appear");
		// With KeepTilesWhite and a TimeToColorTiles of 2, the tiles start at _Solidity 0 and,
		// once coloured, reach 1 over 2 s, as G4 measures.
		organizer.KeepTilesWhite = true;
		organizer.TimeToColorTiles = 2f;
		organizer.MaterialToChange = new Material(Shader.Find("tiles"));
		// Keys and amounts pair up: layer 0 holds 1 tile and layer 1 holds 2, matching the three
		// entries added below in the same order.
		organizer.TileKeyArray = new List<int> { 0, 1 };
		organizer.TileAmountArray = new List<int> { 1, 2 };
		GameObject tiles = BOOT.Node(content, "Tiles");
		foreach (string name in new[] { "tile_01_00", "tile_02_01", "tile_02_02" })
		{
			GameObject tile = BOOT.Node(tiles, name, typeof(MeshRenderer));
			// name[9] is the last digit of names shaped tile_0L_0N, so tile_01_00 sits at x 0,
			// tile_02_01 at x 30 and tile_02_02 at x 60.
			tile.transform.position = new Vector3((name[9] - '0') * 30f, 0f, 3f);
			organizer.TileValueArray.Add(new TILE_DESCRIPTION(0, 1) { TileGameObject = tile });
		}
		GameObject decor = BOOT.Node(tiles, "decor", typeof(MeshRenderer));
		// The decor is placed on entry 1 (tile_02_01) and listed as that tile's object, so it is
		// hidden and shown along with the tile.
		decor.transform.position = organizer.TileValueArray[1].TileGameObject.transform.position;
		organizer.TileValueArray[1].ObjectGameObjectArray = new List<GameObject> { decor };
		// Child throws if the blank level lacks Items/Zone_Start. The start zone is visible from
		// load, so teleporter_a is revealed at once.
		Teleporter(Child(content, "Items/Zone_Start"), "teleporter_a", "tele_a");
		// Zone_1 is created under Items, and what it holds stays hidden until layer 1 is revealed.
		GameObject zone = BOOT.Node(Child(content, "Items"), "Zone_1");
		TELEPORTER teleporter = Teleporter(zone, "teleporter_b", "tele_b");
		// The flag and the camera path are this teleporter's rewards. After tele_b is used and the
		// level reloads, G2 expects the flag back but no camera travelling.
		teleporter.gameObject.AddComponent<REWARD_ACTIVATE_GAMEOBJECT>().ActivatedGameObject = Flag(content, "flag");
		GameObject path = BOOT.Node(teleporter.gameObject, "path", typeof(CameraPath), typeof(CameraPathAnimator));
		teleporter.gameObject.AddComponent<REWARD_CAMERA_TRAVELLING>().CameraTravellingAnimation = path.GetComponent<CameraPathAnimator>();
		GameObject rock = BOOT.Node(zone, "rock", typeof(NavMeshObstacle), typeof(MeshRenderer), typeof(EFFECT_FOG));
		// At z 10, in front of the player's start.
		rock.transform.position = new Vector3(0f, 0f, 10f);
		BOOT.Node(rock, "fog", typeof(ParticleSystem));
		INTERACTABLE_REPEATING_PATTERN word = rock.AddComponent<INTERACTABLE_REPEATING_PATTERN>();
		word.UniqueIdentifier = "rock";
		word.DictionaryCategory = "easy";
		word.TextTemplate = BOOT.Node(rock, "word", typeof(TextMeshPro), typeof(MeshRenderer)).GetComponent<TextMeshPro>();
		// One object carries both rewards: G3 fires the reveal and G4 the colouring, each on its
		// own.
		BOOT.Node(content, "Reveal", typeof(REWARD_TILE_REVEAL), typeof(REWARD_COLOR_TILES)).GetComponent<REWARD_TILE_REVEAL>().LayerIndex = 1;
		// G2 expects the player to be placed here and RenderSettings.fog to be turned on.
		content.GetComponent<Map>().SpawnPoint.transform.position = new Vector3(6f, 0f, 3f);
		content.GetComponent<Map>().FogIsEnabled = true;
	}

	static GameObject Child(GameObject root, string path)
	{
		// Transform.Find takes a slash-separated path relative to root. A missing path gives null,
		// and .gameObject then throws.
		return root.transform.Find(path).gameObject;
	}

	// A hub door needing 10 points to open layer 2, at (1, 0, 1).
	static void BuildDoor(string scene_name, GameObject content)
	{
		// Unlike BuildHub, this ignores scene_name, so every level that gets built holds a door.
		GameObject door = BOOT.Node(content, "interactable_door", typeof(NavMeshObstacle));
		door.transform.position = new Vector3(1f, 0f, 1f);
		// G11 checks that a_collectables_light2 lights up once the points are reached and is gone
		// after the door opens.
		foreach (string name in new[] { "fx_opening1", "a_collectables_light2", "bottom_light" })
		{
			BOOT.Node(door, name);
		}
		BOOT.Node(door, "MapIcon_apparition", typeof(SpriteRenderer));
		GameObject explore = BOOT.Node(door, "a_explore_tile", typeof(Animation));
		// a_explore_tile_circle is removed once the door has opened; G11 checks it before and
		// after a reload.
		foreach (string name in new[] { "a_explore_tile_circle", "a_explore_tile", "a_explore_tile_blocker" })
		{
			BOOT.Node(explore, name, typeof(MeshRenderer));
		}
		door.AddComponent<EFFECT_HUB_DOOR>();
		TILE_HUB_DOOR hub_door = door.AddComponent<TILE_HUB_DOOR>();
		hub_door.UniqueIdentifier = "door";
		// In G11, 9 points leave the door shut and 1 more opens it; 12 points open it too.
		hub_door.PointsRequiredCount = 10;
		hub_door.LayerIndex = 2;
	}
	#endregion

	#region G1 move the player
	[Fact]
	public void G1_DirectionKeysMoveThePlayerAtTheSkillSpeedAndShiftSprints()
	{
		Boot();
		LoadScene("Scene_Hub");
		SKILL_MANAGER skills = GAMEOBJECT_MANAGER.SkillManager;

		// D is held for half a second first so the player is already at full speed. Hold then
		// presses D again while it is still down and measures the next second.
		Engine.Press(KeyCode.D);
		Run(0.5f);
		Vector3 walked = Hold(KeyCode.D, 1f);
		Engine.Press(KeyCode.D);
		// Shift is pressed and released before the measured second, so the sprint has to stay on
		// after the key comes up.
		Press(KeyCode.LeftShift);
		Vector3 sprinted = Hold(KeyCode.D, 1f);

		// Allows up to 4% over: a maximum speed of 5 accepts 5 to 5.2 units in the second.
		Assert.InRange(walked.x, skills.GetMaximumSpeed(false), skills.GetMaximumSpeed(false) * 1.04f);
		Assert.Equal(0f, walked.z, 3);
		Assert.InRange(sprinted.x, skills.GetMaximumSpeed(true), skills.GetMaximumSpeed(true) * 1.04f);
		Assert.True(skills.GetMaximumSpeed(true) > skills.GetMaximumSpeed(false));
		// Counts the steps of the whole run, warm-up included.
		Assert.InRange(GAMEOBJECT_MANAGER.StatisticsManager.StepCount, 7, 9);
		Assert.Empty(Engine.Exceptions);
	}

	/// <summary>
	/// W moves straight along +z. Keypad8 is expected to move diagonally, at 45 degrees between -x
	/// and +z, hence 0.707 (one over the square root of two) on both axes, compared to 2 decimals.
	/// </summary>
	[Theory]
	[InlineData(KeyCode.W, 0f, 1f)]
	[InlineData(KeyCode.Keypad8, -0.707f, 0.707f)]
	public void G1_EachBoundKeyMovesAlongItsDirection(KeyCode key, float x, float z)
	{
		Boot();
		LoadScene("Scene_Hub");

		Vector3 direction = Hold(key, 1f).normalized;

		Assert.Equal(x, direction.x, 2);
		Assert.Equal(z, direction.z, 2);
	}

	[Fact]
	public void G1_NoMovingWhileTypingOrLocked()
	{
		Boot();
		LoadScene("Scene_Hub");
		PLAYER_MOVEMENT movement = Player.GetComponent<PLAYER_MOVEMENT>();

		// The first Space enters typing, where CanMove is false and D moves nothing; the second
		// Space leaves it.
		Press(KeyCode.Space);
		Assert.False(movement.CanMove());
		Assert.Equal(Vector3.zero, Hold(KeyCode.D, 0.5f));
		Press(KeyCode.Space);
		Assert.True(Hold(KeyCode.D, 0.5f).x > 1f);

		Run(0.5f);
		Assert.True(movement.CanMove());
		// Locking is tested apart from typing: while movement is forbidden, the player stays
		// exactly in place.
		movement.ForbidMovement();
		Assert.Equal(Vector3.zero, Hold(KeyCode.D, 0.5f));
		movement.AllowMovement();
		Assert.True(Hold(KeyCode.D, 0.5f).x > 1f);
	}

	[Fact]
	public void G1_ALayoutWithoutItsOwnControlsFileKeepsTheQwertyControls()
	{
		Boot();
		LoadScene("Scene_Hub");

		// A layout with no controls file of its own has to fall back to the qwerty bindings, so D
		// still moves right and nothing throws.
		GAMEOBJECT_MANAGER.ProfileManager.ChangeKeyboard("azerty");

		Assert.True(Hold(KeyCode.D, 0.5f).x > 1f);
		Assert.Empty(Engine.Exceptions);
	}

	[Theory]
	[InlineData(KeyCode.W, KeyCode.S, "perform_right_180")]
	[InlineData(KeyCode.D, KeyCode.A, "perform_left_180")]
	public void G1_ReversingPlaysTheHalfTurnThenGoesBack(KeyCode forward, KeyCode back, string trigger)
	{
		Boot();
		LoadScene("Scene_Hub");
		PLAYER_ANIMATION animation = Player.GetComponentInChildren<PLAYER_ANIMATION>();
		Vector3 forward_move = Hold(forward, 0.5f);
		// The reversal starts here, and the final displacement is measured from this point.
		Vector3 turn_point = Player.transform.position;

		Engine.Press(back);
		// Three frames into the reversal, the animator bool is set and a further change of
		// direction is refused.
		Run(3 * BOOT.FrameTime);
		Assert.True(Player.GetComponentInChildren<Animator>().GetBool(trigger));
		Assert.False(animation.CanChangeDirection());
		Run(0.5f);
		Engine.Release(back);

		Assert.True(animation.CanChangeDirection());
		// A negative dot product means the player ended on the opposite side of the turn point
		// from the forward move.
		Assert.True(Vector3.Dot(Player.transform.position - turn_point, forward_move) < 0f);
	}

	[Fact]
	public void G1_OnIceThePlayerSlidesOnInOneDirectionUntilTheIceEnds()
	{
		Boot();
		LoadScene("Scene_Hub");
		Animator animator = Player.GetComponentInChildren<Animator>();
		// The ice box is centred at x 5 and is 12 wide, so it covers x -1 to 11 and z -2 to 2, and
		// the player near the origin stands on ice.
		NavMesh.AddArea(new Bounds(new Vector3(5f, 0f, 0f), new Vector3(12f, 2f, 4f)), NavMesh.GetAreaFromName("Ice"));

		Hold(KeyCode.D, 0.2f);
		Assert.True(animator.GetBool("is_sliding"));
		// Holding W while sliding must not steer. z stays 0 and x grows at the ice speed, so 0.5 s
		// gives 0.5 to 0.52 times MaximumMovementSpeedOnIce.
		Vector3 slid = Hold(KeyCode.W, 0.5f);
		Assert.InRange(slid.x / Player.GetComponent<PLAYER_MOVEMENT>().MaximumMovementSpeedOnIce, 0.5f, 0.52f);
		Assert.Equal(0f, slid.z);

		// With no key held, the slide goes on until the ice ends at x 11; the player stops between
		// 11 and 13 and is no longer sliding.
		Run(3f);
		Assert.False(animator.GetBool("is_sliding"));
		Assert.InRange(Player.transform.position.x, 11f, 13f);
	}
	#endregion

	#region G2-G4 tiles of a level
	[Fact]
	public void G2_LevelHidesTheLockedLayersAndZonesAndPlacesThePlayer()
	{
		Boot(BuildHub);

		LoadScene("Scene_Hub");

		// Live is needed here because the hidden tile is inactive.
		GameObject hidden_tile = Live("tile_02_01");
		Assert.False(hidden_tile.activeInHierarchy);
		Assert.False(hidden_tile.GetComponent<Renderer>().enabled);
		// A tile of a locked layer ends up three levels under TileLayerParent_1, while layer 0's
		// tile stays under CONTENT/Tiles.
		Assert.Equal("TileLayerParent_1", hidden_tile.transform.parent.parent.parent.name);
		Assert.False(Live("decor").GetComponent<Renderer>().enabled);
		Assert.NotNull(Find("CONTENT/Tiles/tile_01_00"));
		// Zones are moved to transfered_ names. A hidden teleporter is also wrapped in a _parent
		// object and given an appearing animator.
		Assert.True(Find("CONTENT/transfered_Zone_Start/teleporter_a").GetComponent<TELEPORTER>().ItIsRevealed);
		GameObject hidden = Find("CONTENT/transfered_Zone_1/teleporter_b_parent/teleporter_b");
		Assert.False(hidden.GetComponent<TELEPORTER>().ItIsRevealed);
		Assert.False(hidden.GetComponent<Renderer>().enabled);
		Assert.NotNull(hidden.GetComponent<INTERACTABLE_APPEARING_ANIMATOR>());
		Assert.True(GAMEOBJECT_MANAGER.TileManagerLayer.MapIsLoaded);
		Assert.Equal(new Vector3(6f, 0f, 3f), Player.transform.position);
		Assert.True(RenderSettings.fog);
		// The camera background takes the level's ClearColor.
		Assert.Equal(GAMEOBJECT_MANAGER.CurrentLevel.ClearColor, GAMEOBJECT_MANAGER.MainCamera.GetComponent<Camera>().backgroundColor);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void G2_ReloadShowsTheSavedLayersAndReactivatesTheUsedInteractablesWithoutTheirCinematic()
	{
		Boot(BuildHub);
		LoadScene("Scene_Hub");
		// Unlocking the layer and registering tele_b write the save that the reload below reads
		// back.
		GAMEOBJECT_MANAGER.TileManagerLayer.UnlockLayer(1);
		GAMEOBJECT_MANAGER.TileManagerLayer.RegisterUsedInteractable("tele_b");

		LoadScene("Scene_Hub");

		Assert.True(Find("CONTENT/Tiles/tile_02_01").GetComponent<Renderer>().enabled);
		// Revealed at load, teleporter_b sits straight under its zone, with no _parent wrapper.
		Assert.True(Find("CONTENT/transfered_Zone_1/teleporter_b").GetComponent<TELEPORTER>().ItIsRevealed);
		// Its flag reward is replayed but its camera travelling is not, so the camera is not
		// animated and the player can move.
		Assert.NotNull(Find("CONTENT/flag"));
		Assert.False(GAMEOBJECT_MANAGER.MainCamera.ItIsAnimated);
		Assert.True(Hold(KeyCode.D, 0.5f).x > 1f);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void G2_ALevelWithoutItemsStillReactivatesItsPlacedInteractablesSkippingOnesWithoutId()
	{
		// The level keeps the door with id "door" but loses Items, so it has no zones at all.
		// DestroyImmediate removes Items during the build itself rather than at the end of the
		// frame. The gate's TILE_DOOR gets no UniqueIdentifier.
		Boot((scene_name, content) =>
		{
			BuildDoor(scene_name, content);
			UnityEngine.Object.DestroyImmediate(Child(content, "Items"));
			BOOT.Node(content, "interactable_gate", typeof(TILE_DOOR));
		});
		LoadScene("Scene_Hub");
		GAMEOBJECT_MANAGER.TileManagerLayer.RegisterUsedInteractable("door");

		LoadScene("Scene_Hub");

		Assert.True(GAMEOBJECT_MANAGER.TileManagerLayer.MapIsLoaded);
		// The registered door comes back opened with its light removed, and the gate without an id
		// is passed over without an exception.
		Assert.Null(Find("CONTENT/interactable_door/a_collectables_light2"));
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void G3_RevealRewardShowsTheLayerThenItsWordsAndSavesIt()
	{
		Boot(BuildHub);
		LoadScene("Scene_Hub");
		INTERACTABLE_REPEATING_PATTERN rock = Live("rock").GetComponent<INTERACTABLE_REPEATING_PATTERN>();
		// Before the reveal, the rock is not among the texts offered while typing; the second
		// Space leaves typing again.
		Press(KeyCode.Space);
		Assert.DoesNotContain(rock, GAMEOBJECT_MANAGER.TypingManager.GetActiveTextArray());
		Press(KeyCode.Space);

		Find("CONTENT/Reveal").GetComponent<REWARD_TILE_REVEAL>().Activate(false);

		// The layer is saved as soon as the reward fires, before any frame runs.
		Assert.Contains(1, SavedLayers());
		// After 2 s the layer's tiles are active and visible, but its words are not revealed yet.
		Run(2f);
		Assert.True(Live("tile_02_01").activeInHierarchy && Live("tile_02_02").GetComponent<Renderer>().enabled);
		Assert.False(rock.ItIsRevealed);
		// 4.5 s later the tiles sit under TileAnimationParent, the decor is fully solid, and the
		// rock and teleporter_b are revealed.
		Run(4.5f);
		Assert.NotNull(Find("TileManager/TileAnimationParent/TileLayerParent_1/tile_02_01"));
		Renderer decor = Find("TileManager/TileAnimationParent/TileLayerParent_1/decor").GetComponent<Renderer>();
		Assert.True(decor.enabled);
		Assert.Equal(1f, decor.material.GetFloat("_Solidity"));
		Assert.True(rock.ItIsRevealed && Live("teleporter_b").GetComponent<TELEPORTER>().ItIsRevealed);
		Press(KeyCode.Space);
		Assert.Contains(rock, GAMEOBJECT_MANAGER.TypingManager.GetActiveTextArray());
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void G3_ColliderRevealShowsOnlyTheTilesInsideAndKeepsTheLayerLocked()
	{
		Boot((scene_name, content) =>
		{
			BuildHub(scene_name, content);
			GameObject zone = BOOT.Node(content, "Zone", typeof(BoxCollider), typeof(REWARD_TILE_REVEAL));
			zone.transform.position = new Vector3(30f, 0f, 3f);
			zone.GetComponent<BoxCollider>().size = new Vector3(4f, 4f, 4f);
			zone.GetComponent<REWARD_TILE_REVEAL>().LayerIndex = 1;
			zone.GetComponent<REWARD_TILE_REVEAL>().UseColliderForZone = true;
		});
		LoadScene("Scene_Hub");

		// The 4-wide box at (30, 0, 3) holds tile_02_01 at x 30 but not tile_02_02 at x 60. Only
		// tiles inside it are shown, and layer 1 stays unrevealed.
		Find("CONTENT/Zone").GetComponent<REWARD_TILE_REVEAL>().Activate(false);
		Run(5f);

		Assert.True(Live("tile_02_01").GetComponent<Renderer>().enabled);
		Assert.False(Live("tile_02_02").activeInHierarchy);
		Assert.False(GAMEOBJECT_MANAGER.TileManagerLayer.LayerIsRevealed(1));
	}

	[Fact]
	public void G4_ColorTilesFadesTheSolidityInOverItsTimeAndSaves()
	{
		Boot(BuildHub);
		LoadScene("Scene_Hub");
		Material tiles = GAMEOBJECT_MANAGER.TileManagerLayer.MaterialToChange;
		// With KeepTilesWhite, the shared tile material starts at _Solidity 0.
		Assert.Equal(0f, tiles.GetFloat("_Solidity"));

		Find("CONTENT/Reveal").GetComponent<REWARD_COLOR_TILES>().Activate(false);
		Run(1f);
		// Half of the 2 s TimeToColorTiles gives about 0.5, checked within 0.45 to 0.55.
		Assert.InRange(tiles.GetFloat("_Solidity"), 0.45f, 0.55f);
		Run(1.1f);

		Assert.Equal(1f, tiles.GetFloat("_Solidity"));
		// After colouring, KeepTilesWhite is saved as false.
		Assert.False(ES2.Load<bool>("Scene_Hub_org.bin?tag=KeepTilesWhite"));
	}
	#endregion

	#region G5 import a Tiled map
	// A tileset (its image, then tile 0 with a property), a 2 x 2 layer (gids 1, 2, empty, 1) and an object of gid 2 with a
	// property; written in data_text when given, with no encoding attribute when encoding is null.
	string WriteMap(string data_text = null, string encoding = "base64")
	{
		// Each cell is a 4-byte little-endian gid in Tiled's base64 layout, read row by row.
		// Setting bytes 0, 4 and 12 therefore fills cells one, two and four and leaves cell three
		// at 0, which is empty.
		byte[] data = new byte[16];
		data[0] = 1;
		data[4] = 2;
		data[12] = 1;
		// Inside the save folder, which Dispose deletes.
		string path = Path.Combine(SaveFolder, "hub.tmx");
		// A given data_text replaces the base64 body, and a null encoding drops the attribute.
		File.WriteAllText(path, "<map tilewidth='32'><tileset name='ground' tilewidth='32'><image source='ground.png'/><tile id='0'><properties><property name='kind' value='grass'/></properties></tile></tileset>"
			+ "<layer name='Ground' width='2' height='2'><data" + (encoding == null ? "" : " encoding='" + encoding + "'") + ">" + (data_text ?? Convert.ToBase64String(data)) + "</data></layer><objectgroup name='Props'><object gid='2' x='32' y='32' name='chest'>"
			+ "<properties><property name='word' value='gold'/></properties></object></objectgroup></map>");
		return path;
	}

	static tileLoader NewLoader(int association_count, string tag = "Map")
	{
		// With the tag "Map" the object gets LAYER_HUB; any other tag gets a MeshRenderer instead.
		GameObject map = BOOT.Node(null, tag, typeof(tileLoader), tag == "Map" ? typeof(LAYER_HUB) : typeof(MeshRenderer));
		map.tag = tag;
		Engine.Activate(map);
		tileLoader loader = map.GetComponent<tileLoader>();
		// Association i maps tile id i of tileset ground to gid i + 1, so gid 1 places ground_0
		// and gid 2 places ground_1. With a count of 1, gid 2 has no prefab.
		loader.tiles = new tileAssociation[association_count];
		for (int i = 0; i < association_count; i++)
		{
			GameObject prefab = BOOT.Node(null, "ground_" + i, typeof(MeshRenderer));
			Engine.MakeAsset(prefab);
			loader.tiles[i] = new tileAssociation { tileset = "ground", id = i, gid = i + 1, prefab = prefab };
		}
		return loader;
	}

	[Fact]
	public void G5_LoadTmxPlacesTheTilesAndObjectsAndFillsTheOrganizer()
	{
		Boot();
		// The Element loader runs first; its placed objects become the decor of the organizer
		// entries that the Map loader fills below.
		tileLoader decors = NewLoader(2, "Element");
		Assert.True(decors.loadTMX(WriteMap()));
		tileLoader loader = NewLoader(2);
		// The standIn on ground_1 points at ground_0 with a 90 degree offset, so the gid 2 cell is
		// built as ground_0(Clone) turned 90 degrees about y (child 1).
		standIn turned = loader.tiles[1].prefab.AddComponent<standIn>();
		turned.sourcePrefab = loader.tiles[0].prefab;
		turned.rotationOffset = 90f;

		Assert.True(loader.loadTMX(WriteMap()));

		Transform map = loader.transform;
		// Three non-empty cells plus the chest make four children.
		Assert.Equal(4, map.childCount);
		Assert.Equal(new Vector3(3f, 0f, 3f), map.GetChild(2).localPosition);
		Assert.Equal("ground_0(Clone)", map.GetChild(1).name);
		Assert.Equal(90f, map.GetChild(1).localEulerAngles.y, 3);
		tiledObjectProperties chest = map.Find("chest").GetComponent<tiledObjectProperties>();
		Assert.Equal("gold", chest.keys[0].value);
		Near(new Vector3(0f, 0f, 3f), chest.transform.localPosition);
		TILE_ORGANIZER organizer = GAMEOBJECT_MANAGER.TileManagerLayer;
		// Keys {0, 1} get amounts {2, 1}. Entry 1 holds the third tile and takes the Element
		// loader's third child as its object.
		Assert.Equal(new List<int> { 0, 1 }, organizer.TileKeyArray);
		Assert.Equal(new List<int> { 2, 1 }, organizer.TileAmountArray);
		Assert.Same(map.GetChild(2).gameObject, organizer.TileValueArray[1].TileGameObject);
		Assert.Same(decors.transform.GetChild(2).gameObject, organizer.TileValueArray[1].ObjectGameObjectArray[0]);
	}

	[Fact]
	public void G5_ObjectLayersLoadAloneOrAfterTheTilesWithTheirPrefabRotationAndTilesetTileProperties()
	{
		Boot();
		tileLoader loader = NewLoader(2);
		loader.tiles[1].prefab.transform.localRotation = Quaternion.Euler(30f, 0f, 0f);
		string path = WriteMap();
		// The chest loses its own properties and, placed from the gid 2 prefab, keeps that
		// prefab's 30 degree x rotation.
		File.WriteAllText(path, File.ReadAllText(path).Replace("<properties><property name='word' value='gold'/></properties>", ""));
		GameObject[] created = null;
		string kind = null;

		Assert.True(loader.loadTMX(path, ref created));
		Assert.Equal(5, created.Length);
		Assert.Equal(30f, loader.transform.Find("chest").localEulerAngles.x, 3);
		// An object layer can also be loaded again on its own by name, and tileset tile properties
		// are read with getTileProperty.
		Assert.True(loader.loadTMXObjectLayer(path, "Props"));
		Assert.True(loader.getTileProperty("ground", 0, "kind", ref kind));
		Assert.Equal("grass", kind);
	}

	/// <summary>
	/// The rows cover a path that does not exist, the written file with short replacement base64
	/// data, base64 text declared as csv, a loader with one association so gid 2 has no prefab, and
	/// a body of tile elements with no encoding attribute. Each must make loadTMX return false.
	/// </summary>
	[Theory]
	[InlineData("missing", "AQAAAA==", "base64", 2)]
	[InlineData("hub.tmx", "AQAAAA==", "base64", 2)]
	[InlineData("hub.tmx", null, "csv", 2)]
	[InlineData("hub.tmx", null, "base64", 1)]
	[InlineData("hub.tmx", "<tile gid='1'/>", null, 2)]
	public void G5_MapsThatCannotBeBuiltAreRefused(string file, string data, string encoding, int association_count)
	{
		Boot();
		tileLoader loader = NewLoader(association_count);
		string path = WriteMap(data, encoding);

		// "missing" adds a suffix to the written path, so no file exists there.
		Assert.False(loader.loadTMX(file == "missing" ? path + ".missing" : path));
	}
	#endregion

	#region G6-G7 camera
	[Fact]
	public void G6_CameraFollowsThePlayerWithTheLevelOffsetAndItsVolumes()
	{
		Boot((scene_name, content) =>
		{
			BOOT.Node(content, "volume", typeof(BoxCollider), typeof(CAMERA_CHANGER)).GetComponent<CAMERA_CHANGER>().NewOffset = new Vector3(0f, 5f, 0f);
			BOOT.Node(content, "map_camera", typeof(CAMERA_MAP)).transform.position = new Vector3(0f, 50f, 0f);
			BOOT.Node(content, "follower", typeof(PLAYER_FOLLOWER));
		});
		LoadScene("Scene_Hub");
		Transform camera = GAMEOBJECT_MANAGER.MainCamera.transform;
		Vector3 offset = GAMEOBJECT_MANAGER.CurrentLevel.CameraOffset;
		// At load the camera sits exactly at the level offset from the origin.
		Assert.Equal(offset, camera.position);

		Hold(KeyCode.D, 1f);
		// The camera lags: after 1 s of walking it trails its target by more than 1 unit on x.
		Assert.True(camera.position.x < Player.transform.position.x + offset.x - 1f);
		Run(2f);
		// After 2 more seconds it has settled within 0.05.
		Near(Player.transform.position + offset, camera.position);
		// The map camera follows only the player's x and keeps y 50 and z 0, while PLAYER_FOLLOWER
		// copies the player's position exactly.
		Assert.Equal(new Vector3(Player.transform.position.x, 50f, 0f), Find("CONTENT/map_camera").transform.position);
		Assert.Equal(Player.transform.position, Find("CONTENT/follower").transform.position);

		// Entering the volume raises the camera by NewOffset's 5 on y, and leaving it brings the
		// camera back.
		Trigger(Find("CONTENT/volume"), "OnTriggerEnter");
		Run(2f);
		Assert.Equal(offset.y + 5f, camera.position.y, 2);
		Trigger(Find("CONTENT/volume"), "OnTriggerExit");
		Run(2f);
		Assert.Equal(offset.y, camera.position.y, 2);
	}

	[Fact]
	public void G6_TeleportSnapsKeepingOnlyTheVolumesAroundThePlayerAndShakingReturnsInPlace()
	{
		Boot((scene_name, content) =>
		{
			foreach (string name in new[] { "here", "there" })
			{
				GameObject volume = BOOT.Node(content, name, typeof(BoxCollider), typeof(CAMERA_CHANGER));
				// NewOffset's y is the name length, so here gets 4 and there gets 5. here is
				// placed at the teleport target and there at the origin.
				volume.GetComponent<CAMERA_CHANGER>().NewOffset = new Vector3(0f, name.Length, 0f);
				volume.transform.position = name == "here" ? new Vector3(50f, 0f, 50f) : Vector3.zero;
			}
		});
		LoadScene("Scene_Hub");
		Transform camera = GAMEOBJECT_MANAGER.MainCamera.transform;
		// Both volumes are entered while the player is at the origin.
		Trigger(Find("CONTENT/here"), "OnTriggerEnter");
		Trigger(Find("CONTENT/there"), "OnTriggerEnter");

		// After a teleport and a single frame, the camera has snapped to the target plus the level
		// offset within 0.001, with no lag.
		Player.GetComponent<PLAYER_MOVEMENT>().TeleportPlayer(new Vector3(50f, 0f, 50f));
		Engine.Frame(BOOT.FrameTime);
		Near(new Vector3(50f, 0f, 50f) + GAMEOBJECT_MANAGER.CurrentLevel.CameraOffset, camera.position, 0.001f);
		Run(2f);

		// After 2 s, only here, around the new position, still counts, giving an extra 4 rather
		// than 5 or 9.
		Near(new Vector3(50f, 0f, 50f) + GAMEOBJECT_MANAGER.CurrentLevel.CameraOffset + new Vector3(0f, 4f, 0f), camera.position);
		Vector3 resting = camera.localPosition;
		// A shake moves the camera off its resting local position; once the shake has ended, the
		// camera must be back there.
		camera.GetComponent<Camera_Shaking>().CameraShake(0.5f, 1f);
		Run(0.2f);
		Assert.NotEqual(resting, camera.localPosition);
		Run(1.5f);
		Assert.False(camera.GetComponent<Camera_Shaking>().ItIsShaking);
		Near(resting, camera.localPosition);
	}

	[Fact]
	public void G6_ASecondShakeDuringTheFirstStillEndsInPlace()
	{
		Boot();
		GameObject shaken = BOOT.Node(null, "shaken", typeof(Camera_Shaking));
		Engine.Activate(shaken);

		// The second shake starts 0.2 s into the first. The object starts at local zero, so ending
		// anywhere else would mean an offset from the first shake was kept.
		shaken.GetComponent<Camera_Shaking>().CameraShake(0.5f, 1f);
		Run(0.2f);
		shaken.GetComponent<Camera_Shaking>().CameraShake(0.5f, 1f);
		Run(1f);

		Assert.Equal(Vector3.zero, shaken.transform.localPosition);
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void G7_TravellingPlaysThePathFiringItsRewardsWhileTheMovementIsForbidden(bool it_uses_fader)
	{
		Boot((scene_name, content) =>
		{
			GameObject cinematic = BOOT.Node(content, "cinematic");
			GameObject path = BOOT.Node(cinematic, "path", typeof(CameraPath), typeof(CameraPathAnimator));
			BOOT.Node(path, "start").transform.position = new Vector3(0f, 10f, 0f);
			BOOT.Node(path, "end").transform.position = new Vector3(40f, 10f, 0f);
			CameraPathAnimator animator = path.GetComponent<CameraPathAnimator>();
			animator.animationDuration = 2f;
			// The custom event is named show_flag, like the sibling object carrying the
			// REWARD_ACTIVATE_GAMEOBJECT, and sits at 0.25 of the path.
			animator.customEvents.Add(new CameraPathAnimator.CustomEvent("show_flag", 0.25f));
			BOOT.Node(cinematic, "show_flag", typeof(REWARD_ACTIVATE_GAMEOBJECT)).GetComponent<REWARD_ACTIVATE_GAMEOBJECT>().ActivatedGameObject = Flag(content, "flag");
			REWARD_CAMERA_TRAVELLING travelling = BOOT.Node(cinematic, "reward").AddComponent<REWARD_CAMERA_TRAVELLING>();
			travelling.CameraTravellingAnimation = animator;
			travelling.ItUsesFader = it_uses_fader;
		});
		LoadScene("Scene_Hub");
		Transform camera = GAMEOBJECT_MANAGER.MainCamera.transform;

		Find("CONTENT/cinematic/reward").GetComponent<REWARD_CAMERA_TRAVELLING>().Activate(false);
		// Holding D for 1.5 s moves nothing, because movement is forbidden while the 2 s path
		// plays.
		Assert.Equal(Vector3.zero, Hold(KeyCode.D, 1.5f));

		Assert.True(GAMEOBJECT_MANAGER.MainCamera.ItIsAnimated);
		// The camera is on the path, at height 10, and the show_flag event has already activated
		// the flag.
		Assert.Equal(10f, camera.position.y, 2);
		Assert.NotNull(Find("CONTENT/flag"));
		// 4 s after the start the path is over and control is back; 2 s later the camera follows
		// the player again. Both fader settings must give this.
		Run(2.5f);
		Assert.False(GAMEOBJECT_MANAGER.MainCamera.ItIsAnimated);
		Assert.True(Hold(KeyCode.D, 0.5f).x > 1f);
		Run(2f);
		Near(Player.transform.position + GAMEOBJECT_MANAGER.CurrentLevel.CameraOffset, camera.position);
	}
	#endregion

	#region G8-G11 ways to other places
	[Fact]
	public void G8_DungeonTileAndExitRewardLoadTheScenesAtTheirLinkedSpawnPoints()
	{
		// The same builder runs for every scene and branches on its name.
		Boot((scene_name, content) =>
		{
			if (scene_name == "Scene_Hub")
			{
				BOOT.Node(content, "SpawnPoint_Fire").transform.position = new Vector3(9f, 0f, 1f);
				TILE_DUNGEON dungeon = BOOT.Node(content, "dungeon").AddComponent<TILE_DUNGEON>();
				BOOT.Node(dungeon.gameObject, "MapIcon_chapter", typeof(SpriteRenderer));
				dungeon.LinkedDungeonName = "Scene_Dungeon_Fire";
				dungeon.LinkedSpawnPoint = "SpawnPoint_Entrance";
			}
			else if (scene_name == "Scene_Dungeon_Fire")
			{
				BOOT.Node(content, "SpawnPoint_Entrance").transform.position = new Vector3(2f, 0f, 8f);
				REWARD_CHANGE_SCENE exit = BOOT.Node(content, "exit").AddComponent<REWARD_CHANGE_SCENE>();
				exit.LinkedSceneName = "Scene_Hub";
				exit.LinkedSpawnPoint = "SpawnPoint_Fire";
			}
		});
		LoadScene("Scene_Hub");

		// Entering the dungeon tile loads Scene_Dungeon_Fire at SpawnPoint_Entrance (2, 0, 8); the
		// exit reward then returns the player to the hub at SpawnPoint_Fire (9, 0, 1).
		Trigger(Find("CONTENT/dungeon"), "OnTriggerEnter");
		Run(3.5f);
		Assert.Equal("Scene_Dungeon_Fire", Game.CurrentScene);
		Assert.Equal(new Vector3(2f, 0f, 8f), Player.transform.position);

		Find("CONTENT/exit").GetComponent<REWARD_CHANGE_SCENE>().Activate(false);
		Run(3.5f);
		Assert.Equal("Scene_Hub", Game.CurrentScene);
		Assert.Equal(new Vector3(9f, 0f, 1f), Player.transform.position);
		Assert.Empty(Engine.Exceptions);
	}

	[Theory]
	[InlineData(false, null)]
	[InlineData(true, "ICN_map_fire_big_done")]
	public void G8_DungeonIconShowsOnceRevealedWithKnowledgeAndMarksACompletedDungeon(bool it_is_completed, string sprite)
	{
		Boot((scene_name, content) =>
		{
			// There are three dungeon tiles: fire in the start zone with an icon, no_icon without
			// a MapIcon_chapter child, and hidden in Zone_1. no_icon must not cause an exception.
			GameObject dungeon = BOOT.Node(Child(content, "Items/Zone_Start"), "dungeon", typeof(PLAYER_INTEREST), typeof(NavMeshObstacle));
			BOOT.Node(dungeon, "MapIcon_chapter", typeof(SpriteRenderer));
			dungeon.AddComponent<TILE_DUNGEON>().UniqueIdentifier = "fire";
			BOOT.Node(Child(content, "Items/Zone_Start"), "no_icon", typeof(PLAYER_INTEREST)).AddComponent<TILE_DUNGEON>().UniqueIdentifier = "no_icon";
			NewOrganizer().SpecialObjectAnimation = Clip("special_appear");
			GameObject hidden = BOOT.Node(BOOT.Node(Child(content, "Items"), "Zone_1"), "hidden", typeof(PLAYER_INTEREST));
			BOOT.Node(hidden, "MapIcon_chapter", typeof(SpriteRenderer));
			hidden.AddComponent<TILE_DUNGEON>().UniqueIdentifier = "hidden";
		});
		if (it_is_completed)
		{
			// The dungeon is completed before the scene is loaded.
			GAMEOBJECT_MANAGER.ProfileManager.CompleteDungeon(COMPLETABLE_DUNGEON.FireCave);
		}
		LoadScene("Scene_Hub");
		GameObject icon = Live("dungeon").transform.Find("MapIcon_chapter").gameObject;
		Assert.False(icon.activeSelf);

		// Raising Knowledge shows the icon of the revealed dungeon, while the one in the hidden
		// zone stays off.
		GAMEOBJECT_MANAGER.SkillManager.LevelSkillUp(LEVELABLE_ATTRIBUTE.Knowledge, true);

		Assert.True(icon.activeSelf);
		Assert.False(Live("hidden").transform.Find("MapIcon_chapter").gameObject.activeSelf);
		Assert.True(Live("dungeon").GetComponent<NavMeshObstacle>().carving);
		Assert.Empty(Engine.Exceptions);
		// An uncompleted dungeon leaves the icon without a sprite; a completed one gives it the
		// done sprite.
		Assert.Equal(sprite, icon.GetComponent<SpriteRenderer>().sprite == null ? null : icon.GetComponent<SpriteRenderer>().sprite.name);
	}

	[Fact]
	public void G8_SceneChangerNeedsTheWholeStandAndLeavingEarlyAborts()
	{
		Boot((scene_name, content) =>
		{
			// This builder ignores the scene name, so Scene_Dungeon_Forest also gets
			// SpawnPoint_Back at (7, 0, 7), the arrival point asserted below.
			BOOT.Node(content, "SpawnPoint_Back").transform.position = new Vector3(7f, 0f, 7f);
			GameObject changer = BOOT.Node(content, "changer");
			GameObject tile = BOOT.Node(changer, "a_teleporter_tile");
			BOOT.Node(tile, "fx_paperbands_loop", typeof(ParticleSystem));
			BOOT.Node(tile, "Enter_activated", typeof(ParticleSystem));
			BOOT.Node(changer, "a_collectables_light2");
			BOOT.Node(changer, "bottom_light");
			changer.AddComponent<EFFECT_SCENE_CHANGER>();
			INTERACTABLE_SCENE_CHANGER scene_changer = changer.AddComponent<INTERACTABLE_SCENE_CHANGER>();
			scene_changer.SceneName = "Scene_Dungeon_Forest";
			scene_changer.LinkedSpawnPoint = "SpawnPoint_Back";
		});
		LoadScene("Scene_Hub");
		GameObject changer = Find("CONTENT/changer");
		GameObject pillar = changer.transform.Find("a_collectables_light2").gameObject;

		// Standing for 1.5 s starts the effects and hides the pillar light but does not change the
		// scene. Leaving then restores the pillar and aborts.
		Trigger(changer, "OnTriggerEnter");
		Run(1.5f);
		Assert.True(changer.transform.Find("a_teleporter_tile/fx_paperbands_loop").GetComponent<ParticleSystem>().isPlaying);
		Assert.False(pillar.activeSelf);
		Trigger(changer, "OnTriggerExit");
		Run(1f);
		Assert.True(pillar.activeSelf);
		Assert.Equal("Scene_Hub", Game.CurrentScene);

		// On a fresh stand the player's renderer is hidden after 2.1 s. 4 s later the player is in
		// Scene_Dungeon_Forest at SpawnPoint_Back and can move.
		Trigger(changer, "OnTriggerEnter");
		Run(2.1f);
		Assert.False(Player.GetComponentInChildren<Renderer>().enabled);
		Run(4f);
		Assert.Equal("Scene_Dungeon_Forest", Game.CurrentScene);
		Assert.Equal(new Vector3(7f, 0f, 7f), Player.transform.position);
		Assert.True(Hold(KeyCode.D, 0.5f).x > 1f);
	}

	// A teleporter (1 s to load, 1 s to port) to an exit at (20, 0, 20), that shows a flag.
	static void BuildTeleporter(string scene_name, GameObject content)
	{
		GameObject exit = BOOT.Node(content, "exit");
		exit.transform.position = new Vector3(20f, 0f, 20f);
		TELEPORTER teleporter = Teleporter(BOOT.Node(content, "interactable_tp"), "teleporter", "tele");
		teleporter.TeleporterExit = exit;
		teleporter.TeleportTimeToLoad = 1f;
		teleporter.TeleportTimeToPort = 1f;
		teleporter.gameObject.AddComponent<REWARD_ACTIVATE_GAMEOBJECT>().ActivatedGameObject = Flag(content, "flag");
	}

	[Fact]
	public void G9_TeleporterHidesThePlayerThenMovesItToTheExitWithItsRewardsSaved()
	{
		Boot(BuildTeleporter);
		LoadScene("Scene_Hub");
		GameObject teleporter = Find("CONTENT/interactable_tp/teleporter");

		Trigger(teleporter, "OnTriggerEnter");
		// At 1.1 s, past the 1 s load time, the player is deactivated and the reward has not been
		// given yet.
		Run(1.1f);
		Assert.False(Player.activeSelf);
		Assert.Null(Find("CONTENT/flag"));
		// By 2.1 s, after the 1 s port as well, the player is back at the exit, the flag is
		// active, the id is saved once and the last position is saved in game_controller.bin.
		Run(1f);

		Assert.True(Player.activeSelf);
		Assert.Equal(new Vector3(20f, 0f, 20f), Player.transform.position);
		Assert.NotNull(Find("CONTENT/flag"));
		Assert.Equal(new List<string> { "tele" }, SavedIds());
		Assert.Equal(new Vector3(20f, 0f, 20f), ES2.Load<Vector3>("game_controller.bin?tag=LastPlayerPosition"));
	}

	[Fact]
	public void G9_LockedTeleporterWaitsForItsLockAndAnArrivalDoesNotSendBack()
	{
		Boot((scene_name, content) =>
		{
			BuildTeleporter(scene_name, content);
			REWARD_LOCK teleporter_lock = Child(content, "interactable_tp/teleporter").AddComponent<REWARD_LOCK>();
			teleporter_lock.LockIdentifier = 3;
		});
		LoadScene("Scene_Hub");
		GameObject teleporter = Find("CONTENT/interactable_tp/teleporter");
		GameObject pillars = teleporter.transform.Find("a_teleporter_tile/a_light_pilars").gameObject;
		// While lock 3 is shut, the pillars are off.
		Assert.False(pillars.activeSelf);

		// A single stay message leads to nothing in 2.5 s: the player stays active at the origin.
		Trigger(teleporter, "OnTriggerStay");
		Run(2.5f);
		Assert.True(Player.activeSelf && Player.transform.position == Vector3.zero);

		// Opening lock 3 turns the pillars on at once, and the same stay now teleports.
		GAMEOBJECT_MANAGER.RewardManager.OpenLock(3);
		Assert.True(pillars.activeSelf);
		Trigger(teleporter, "OnTriggerStay");
		Run(2.5f);
		Assert.Equal(new Vector3(20f, 0f, 20f), Player.transform.position);

		// Just after arriving, staying does not start another teleport, so the player is still
		// active 1.1 s later. Only after OnTriggerExit does a new stay start one, hiding the
		// player within 1.1 s.
		Trigger(teleporter, "OnTriggerStay");
		Run(1.1f);
		Assert.True(Player.activeSelf);
		Trigger(teleporter, "OnTriggerExit");
		Trigger(teleporter, "OnTriggerStay");
		Run(1.1f);
		Assert.False(Player.activeSelf);
	}

	[Fact]
	public void G10_TypingADungeonOnTheMapTeleportsToItAndClosesThePause()
	{
		// Typing "fire" on the map is expected to send the player to this spawn point at (30, 0,
		// 5).
		Boot((scene_name, content) => BOOT.Node(content, "SpawnPoint_FireCave").transform.position = new Vector3(30f, 0f, 5f));
		LoadScene("Scene_Hub");
		TextMeshProUGUI text = BOOT.Text(Find("/main_parent/HUDManager").transform.Find("MapCanvas").gameObject, "fire", "fire");
		// In Unity, components added to an inactive object get no Awake or OnEnable until
		// SetActive(true). That work therefore runs with TextTemplate and MagicType already set.
		text.gameObject.SetActive(false);
		INTERFACE_TEXT_TELEPORTER entry = text.gameObject.AddComponent<INTERFACE_TEXT_TELEPORTER>();
		entry.TextTemplate = text;
		entry.MagicType = MAGIC_TYPE.None;
		text.gameObject.SetActive(true);
		// Escape pauses the game with the map, and 0.5 s lets it open.
		Press(KeyCode.Escape);
		Run(0.5f);

		// The word is typed one letter per frame. Afterwards the pause must be closed and the
		// player at the spawn point.
		Type("fire");
		Run(0.5f);

		Assert.False(Game.GameIsPaused);
		Assert.Equal(new Vector3(30f, 0f, 5f), Player.transform.position);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void G11_HubDoorOpensWithThePointsAndUnlocksItsLayerWhenEntered()
	{
		Boot(BuildDoor);
		LoadScene("Scene_Hub");
		GameObject door = Find("CONTENT/interactable_door");
		GameObject popup = Find("/main_parent/HUDManager/HudCanvas/Reveal_InfoPopUp_parent/Reveal_InfoPopUp");
		// Warping the player one unit from the door makes the HUD's DoorInfoDisplay show the 10
		// points required.
		Player.GetComponent<NavMeshAgent>().Warp(new Vector3(1f, 0f, 2f));
		Run(0.1f);
		Assert.Equal("10", Find("/main_parent/HUDManager/HudCanvas/DoorInfoDisplay/DoorPoints").GetComponent<TextMeshProUGUI>().text);

		// 12 points pass the 10 needed: the light turns on, the map icon changes and the popup
		// plays level_up.
		GAMEOBJECT_MANAGER.ScoreManager.AddInspiration(12, Vector3.zero);
		Assert.True(door.transform.Find("a_collectables_light2").gameObject.activeSelf);
		Assert.Equal("ICN_map_door_big", door.transform.Find("MapIcon_apparition").GetComponent<SpriteRenderer>().sprite.name);
		Assert.True(popup.GetComponent<Animation>().IsPlaying("level_up"));
		// Staying in the trigger then walks the player onto the door within 1 s (0.15 tolerance)
		// and opens layer 2. The saved layers become {2} and the ids {"door"}, the light is
		// removed and the points display is gone.
		Trigger(door, "OnTriggerStay");
		Run(1f);

		Near(door.transform.position, Player.transform.position, 0.15f);
		Assert.Equal(new HashSet<int> { 2 }, SavedLayers());
		Assert.Equal(new List<string> { "door" }, SavedIds());
		Assert.False(door.transform.Find("a_collectables_light2").gameObject.activeSelf);
		Assert.Null(Find("/main_parent/HUDManager/HudCanvas/DoorInfoDisplay"));
		// The popup has started hiding by 15.5 s after the door was entered.
		Run(14.5f);
		Assert.True(popup.GetComponent<Animation>().IsPlaying("hide_notif"));
	}

	[Fact]
	public void G11_HubDoorStaysShutBelowThePointsAndStaysOpenAfterReload()
	{
		Boot(BuildDoor);
		LoadScene("Scene_Hub");
		GameObject door = Find("CONTENT/interactable_door");

		// 9 points are one short, so the stay does nothing: the player stays at the origin, the
		// circle remains and layer 2 stays hidden.
		GAMEOBJECT_MANAGER.ScoreManager.AddInspiration(9, Vector3.zero);
		Trigger(door, "OnTriggerStay");
		Run(1f);
		Assert.Equal(Vector3.zero, Player.transform.position);
		Assert.NotNull(Find("CONTENT/interactable_door/a_explore_tile/a_explore_tile_circle"));
		Assert.False(GAMEOBJECT_MANAGER.TileManagerLayer.LayerIsRevealed(2));

		// The 10th point is added and the reload follows the stay with no Run between them. After
		// the reload the door is open, with the circle and light gone and layer 2 revealed.
		GAMEOBJECT_MANAGER.ScoreManager.AddInspiration(1, Vector3.zero);
		Trigger(door, "OnTriggerStay");
		LoadScene("Scene_Hub");

		Assert.Null(Find("CONTENT/interactable_door/a_explore_tile/a_explore_tile_circle"));
		Assert.Null(Find("CONTENT/interactable_door/a_collectables_light2"));
		Assert.True(GAMEOBJECT_MANAGER.TileManagerLayer.LayerIsRevealed(2));
	}
	#endregion
}
