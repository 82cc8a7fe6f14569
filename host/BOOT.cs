// The engine's part of the start: Unity would load the boot scene and build each level scene; scenes are not written,
// so this creates the objects the boot code looks up by name or tag, with the inspector values the code needs, and a
// blank level (CONTENT with its Map, TileManager, the spawn point) for every scene name.
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;

public static class BOOT
{
	public const float FrameTime = 1f / 60f;
	public const string HeroLevelInformationFile = "hero_information";
	// The level scenes the code names (the new game's museum, the loading screen's titles), each with a collectible.
	static readonly string[] LevelScenes = { "Scene_Museum_2", "Scene_Dungeon_Fire", "Scene_Dungeon_Forest", "Scene_Dungeon_WaterSpring",
		"Scene_Dungeon_IceMountain", "Scene_Dungeon_LightCity", "Scene_Dungeon_DarkMine", "Scene_Dungeon_WindIsland", "Scene_Dungeon_Desert", "Scene_Hub" };

	// Creates the boot objects and wakes them as a scene load does: the profile manager first.
	public static void Start(string save_folder)
	{
		// Set before any boot object wakes, so everything reading Application.persistentDataPath
		// sees this folder. CreateDirectory does nothing when the folder already exists.
		Engine.Reset();
		Application.persistentDataPath = save_folder;
		System.IO.Directory.CreateDirectory(save_folder);
		// Scene loads go through BuildLevel(string), so any scene name gives a blank level.
		Engine.SceneBuilder = BuildLevel;
		// Resources are registered before anything wakes. PLAYER_ANIMATION.PawHit loads
		// "Effects/fx_paw_hit" on every footstep.
		Engine.RegisterResource("Prefabs/TileAnimationTemplate", TileAnimationTemplate());
		Engine.RegisterResource("Effects/fx_paw_hit", Node(null, "fx_paw_hit"));
		// Keys are the lowercased scene name plus "_0", e.g. "Scene_Hub" gives
		// "CollectibleImages/scene_hub_0".
		foreach (string scene_name in LevelScenes)
		{
			// Missing art: a blank image
			Engine.RegisterResource("CollectibleImages/" + scene_name.ToLower() + "_0", Sprite.Create(null, new Rect(0f, 0f, 1f, 1f), new Vector2(0f, 0f), 1f));
		}

		// Root nodes start inactive, so no component here runs Awake until Engine.Activate at the
		// end.
		GameObject profile_manager = Node(null, "ProfileManager", typeof(PLAYER_PROFILE_MANAGER));
		profile_manager.tag = "ProfileManager";

		// These managers must be awake before the player, because PLAYER_ANIMATION.Awake reaches
		// the typing and combo managers through GAMEOBJECT_MANAGER.
		GameObject managers = Node(null, "Managers", typeof(SCENE_MANAGER_COMPONENT), typeof(GAMEOBJECT_MANAGER), typeof(DictionaryList), typeof(DEBUG_CHEAT_HANDLER), typeof(SteamManager));
		GameObject game_controller = Node(managers, "GameController", typeof(GAME_CONTROLLER), typeof(MAGIC_MANAGER), typeof(TYPING_MANAGER), typeof(CONTROLS_CONTAINER),
			typeof(REWARD_MANAGER), typeof(SCORE_MANAGER), typeof(SCORE_COMBO_MANAGER), typeof(SKILL_MANAGER), typeof(COLLECTIBLE_MANAGER), typeof(DIFFICULTY_MANAGER),
			typeof(VOICEOVER_MANAGER), typeof(STATISTICS_MANAGER), typeof(AUDIO_MANAGER));
		game_controller.GetComponent<GAME_CONTROLLER>().HeroLevelInformationFile = HeroLevelInformationFile;
		game_controller.GetComponent<GAME_CONTROLLER>().DefaultScene = "Scene_main_menu";
		// This is the same list the collectible images were registered for, one per scene.
		game_controller.GetComponent<COLLECTIBLE_MANAGER>().SceneNameList = LevelScenes;

		GameObject main_parent = Node(null, "main_parent");
		BuildHud(Node(main_parent, "HUDManager", typeof(HUD_MANAGER)));
		Node(main_parent, "DEBUG_ERROR");

		GameObject player = BuildPlayer();

		GameObject main_camera = Node(null, "MainCamera", typeof(Camera), typeof(CAMERA_MAIN), typeof(Camera_Shaking), typeof(TiltShift), typeof(CC_Levels));
		main_camera.tag = "MainCamera";
		Node(main_camera, "ChapterTransitionCamera", typeof(Camera));
		// Looking down at the player from the level's default camera offset (Map.CameraOffset)
		main_camera.transform.rotation = Quaternion.LookRotation(new Vector3(-18f, -27f, 18f));
		Node(main_camera, "FrustumCamera", typeof(Camera));

		// The argument order is the wake order the comment above relies on: the profile manager
		// first, and the player only after the managers it subscribes to.
		Engine.Activate(profile_manager, managers, main_parent, player, main_camera);
	}

	// Runs the frames of that many seconds.
	public static void Run(float seconds)
	{
		// Frames are counted by float steps. Run(1f) gives about 60 frames, and accumulated
		// rounding can add one more. Zero or negative seconds runs none.
		for (float time = 0f; time < seconds; time += FrameTime)
		{
			Engine.Frame(FrameTime);
		}
	}

	// Every scene is a blank level: what the code needs of a level scene.
	public static void BuildLevel(string scene_name)
	{
		BuildLevel(scene_name, null);
	}

	// A blank level, with what fill_content adds under its CONTENT before the level wakes.
	public static void BuildLevel(string scene_name, Action<GameObject> fill_content)
	{
		GameObject content = Node(null, "CONTENT", typeof(Map));
		Node(Node(content, "Items"), "Zone_Start");
		GameObject spawn_point = Node(content, "SpawnPoint");
		content.GetComponent<Map>().SpawnPoint = spawn_point;
		GameObject tile_manager = Node(null, "TileManager", typeof(TILE_ORGANIZER));
		tile_manager.tag = "AllTile";
		// fill_content runs while CONTENT is still inactive, so whatever it adds wakes together
		// with the level in Engine.Activate.
		if (fill_content != null)
		{
			fill_content(content);
		}
		Engine.Activate(content, tile_manager);
	}

	// The prefab TILE_ORGANIZER copies for each tile that appears: the paper unfolding under it.
	static GameObject TileAnimationTemplate()
	{
		GameObject template = Node(null, "TileAnimationTemplate", typeof(NavMeshObstacle));
		Node(Node(template, "paper_holder"), "tiles_creation_anim_paper", typeof(Animation), typeof(MeshRenderer));
		TILE_APPEARING_ANIMATOR animator = template.AddComponent<TILE_APPEARING_ANIMATOR>();
		animator.TileAnimation = new AnimationClip();
		animator.TileAnimation.name = "tile_appear";
		animator.ObjectAnimation = new AnimationClip();
		animator.ObjectAnimation.name = "object_appear";
		return template;
	}

	// An inactive object (woken later by Engine.Activate or SetActive) with its components.
	public static GameObject Node(GameObject parent, string name, params Type[] components)
	{
		GameObject node = new GameObject(name);
		// Only roots are deactivated. Children stay active themselves and wake with their root.
		if (parent == null)
		{
			node.SetActive(false);
		}
		else
		{
			// Passing false keeps the child at its parent's position, with identity local rotation
			// and scale.
			node.transform.SetParent(parent.transform, false);
		}
		// Components added to an object that is not yet active in the hierarchy defer Awake until
		// it becomes active.
		foreach (Type component in components)
		{
			node.AddComponent(component);
		}
		return node;
	}

	// A text of the interface, holding its localisation tag or its word.
	public static TextMeshProUGUI Text(GameObject parent, string name, string text, params Type[] components)
	{
		TextMeshProUGUI text_mesh = Node(parent, name, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
		text_mesh.text = text;
		foreach (Type component in components)
		{
			text_mesh.gameObject.AddComponent(component);
		}
		return text_mesh;
	}

	// A screen showing a movie (the loading and death transitions).
	static void Movie(GameObject parent, string name)
	{
		GameObject screen = Node(parent, name, typeof(RawImage));
		screen.GetComponent<RawImage>().material.SetTexture("_DiffuseTex", new MovieTexture());
		screen.AddComponent<EFFECT_TRANSITION>();
	}

	static void BuildHud(GameObject hud_manager)
	{
		Node(hud_manager, "FaderCanvas", typeof(Image), typeof(INTERFACE_FADER));

		GameObject magic = Node(hud_manager, "MagicCanvas");
		// foreach gives each iteration its own magic_type, so each button's delegate selects its
		// own magic.
		foreach (MAGIC_TYPE magic_type in new MAGIC_TYPE[] { MAGIC_TYPE.Fire, MAGIC_TYPE.Ice, MAGIC_TYPE.Lightning, MAGIC_TYPE.Wind })
		{
			// The skill's name of each magic
			Word(magic, magic_type.ToString().ToLower()).GetComponent<Button>().onClick.AddListener(delegate { GAMEOBJECT_MANAGER.MagicManager.SelectMagic((int)magic_type); });
		}

		GameObject loading = Node(hud_manager, "LoadingScreen");
		GameObject transition = Node(loading, "LoadingTransitionScreen");
		Movie(transition, "LoadingPreScreen");
		Movie(transition, "LoadingPostScreen");
		Text(Node(loading, "MainLoadingScreen"), "DungeonName", "", typeof(INTERFACE_NON_TYPEABLE_TEXT));
		Node(loading, "FirstImageCover");
		loading.AddComponent<INTERFACE_LOADING>();

		GameObject hud = Node(hud_manager, "HudCanvas");
		GameObject gauge = Node(Node(hud, "InfoDisplay"), "points_gauge");
		Node(gauge, "experience_points", typeof(Image));
		Node(gauge, "gained_points", typeof(Image));
		Text(Node(hud, "PointsInfoDisplay"), "Text", "0");
		Text(Node(hud, "PointsRequiredInfoDisplay"), "Text", "0");
		Text(Node(Node(hud, "Collectible_InfoPopUp_parent"), "Collectible_InfoPopUp", typeof(Animation)), "Text_collectible_nbr", "");
		Node(Node(hud, "LevelUp_InfoPopUp_parent"), "LevelUp_InfoPopUp", typeof(Animation));
		Node(Node(hud, "Reveal_InfoPopUp_parent"), "Reveal_InfoPopUp", typeof(Animation));
		Text(Node(hud, "DoorInfoDisplay"), "DoorPoints", "");
		// This is deactivated on its own so it stays hidden when the HUD wakes.
		Node(hud, "fire_tuto_image").SetActive(false);
		hud.AddComponent<INTERFACE_HUD>();

		GameObject skill = Node(hud_manager, "SkillCanvas");
		GameObject points = Node(skill, "AttributePointsBkg");
		Text(points, "AttributePointsText", "skill_points");
		Text(points, "AttributePointsValue", "0");
		// LEVELABLE_ATTRIBUTE.None serves as the count. There is one entry per attribute before
		// it, each with nine containers named "<name>_Container0" to "<name>_Container8".
		for (int i = 0; i < (int)LEVELABLE_ATTRIBUTE.None; i++)
		{
			string name = SKILL_MANAGER.GetLevelableAttributeName((LEVELABLE_ATTRIBUTE)i);
			INTERFACE_TEXT entry = Word(skill, name.ToLower());
			// This renames the object from the lowercased word to the attribute name as
			// SKILL_MANAGER returns it. The shown word stays lowercased.
			entry.name = name;
			for (int j = 0; j < 9; j++)
			{
				Node(Node(entry.gameObject, name + "_Container" + j), "filled");
			}
			Text(entry.gameObject, "DescriptionTemplate", "", typeof(INTERFACE_NON_TYPEABLE_TEXT));
			// LevelUpAction is called per iteration, so every delegate keeps its own attribute
			// name.
			entry.GetComponent<Button>().onClick.AddListener(LevelUpAction(skill, name));
		}
		skill.AddComponent<INTERFACE_PAUSE_SKILL>();

		Node(hud_manager, "CollectiblesCanvas", typeof(INTERFACE_BASE));
		Node(hud_manager, "MapCanvas", typeof(INTERFACE_BASE));
		Node(hud_manager, "OptionsCanvas", typeof(INTERFACE_BASE));
		Node(hud_manager, "PauseCanvas", typeof(INTERFACE_PAUSE));

		GameObject arena_ending = Node(hud_manager, "ArenaEndingCanvas");
		Text(Node(arena_ending, "PointsDisplay"), "Text", "");
		Text(Node(arena_ending, "HighScoreDisplay"), "Text", "");
		Text(Node(arena_ending, "RankDisplay"), "Text", "");
		arena_ending.AddComponent<INTERFACE_ARENA_ENDING>();

		GameObject arena_hud = Node(hud_manager, "ArenaHudCanvas");
		Text(Node(arena_hud, "PointsInfoDisplay"), "Text", "0");
		Text(Node(arena_hud, "HighScoreDisplay"), "Text", "0");
		arena_hud.AddComponent<INTERFACE_ARENA_HUD>();

		GameObject death = Node(hud_manager, "DeathCanvas");
		GameObject death_transition = Node(death, "DeathTransitionScreen");
		Movie(death_transition, "DeathPreScreen");
		Movie(death_transition, "DeathPostScreen");
		Text(Node(death, "DeathScreen"), "DeathText", "death_sentence_0", typeof(INTERFACE_NON_TYPEABLE_TEXT));
		death.AddComponent<INTERFACE_DEATH_SCREEN>();
	}

	// A typed entry of the interface: the word on an INTERFACE_TEXT whose button does the entry's action.
	public static INTERFACE_TEXT Word(GameObject parent, string word)
	{
		TextMeshProUGUI text_mesh = Text(parent, word, word, typeof(Button));
		// The object is inactive while INTERFACE_TEXT is added, so its Awake runs only after
		// TextTemplate and MagicType are set.
		text_mesh.gameObject.SetActive(false);
		INTERFACE_TEXT entry = text_mesh.gameObject.AddComponent<INTERFACE_TEXT>();
		entry.TextTemplate = text_mesh;
		entry.MagicType = MAGIC_TYPE.None;
		text_mesh.gameObject.SetActive(true);
		return entry;
	}

	// The skill canvas button's action: its LevelUp<attribute> method.
	static UnityEngine.Events.UnityAction LevelUpAction(GameObject skill_canvas, string attribute_name)
	{
		// SendMessage calls "LevelUp" plus the attribute name on every component of the skill
		// canvas that defines that method.
		return delegate { skill_canvas.SendMessage("LevelUp" + attribute_name); };
	}

	static GameObject BuildPlayer()
	{
		GameObject player = Node(null, "CameraLookAtPoint", typeof(NavMeshAgent), typeof(SphereCollider));
		player.tag = "Player";
		GameObject model = Node(player, "Model", typeof(Animator), typeof(MeshRenderer));
		// PLAYER_ANIMATION.Awake finds the foot and props bones by these exact names with
		// GameObject.Find, which only finds active objects.
		foreach (string bone in new string[] { "head_bone", "l_b_foot_bone", "r_b_foot_bone", "l_f_foot_bone", "r_f_foot_bone", "l_props_girl_bone", "r_props_girl_bone" })
		{
			Node(model, bone);
		}
		Animator animator = model.GetComponent<Animator>();
		// Each event calls the named PLAYER_ANIMATION method on the model. PawHit's argument must
		// be a key of its BoneTable.
		animator.AddEvent("cast_spell", "LaunchSpell", 0.3f);
		animator.AddEvent("cast_lightning_spell", "LaunchSpell", 0.3f);
		animator.AddEvent("trigger_death", "PlayerIsDead", 1f);
		animator.AddEvent("perform_left_180", "HalfTurnDone", 0.4f);
		animator.AddEvent("perform_right_180", "HalfTurnDone", 0.4f);
		animator.AddEvent("is_running", "PawHit", 0.3f, "l_f_foot_bone");
		// PlayerIsDead reaches PLAYER_MOVEMENT through transform.parent, so the model must stay a
		// direct child of the player.
		model.AddComponent<PLAYER_ANIMATION>();
		// This is added while the player is still inactive, so PLAYER_ANIMATION.Awake finds it
		// when subscribing to OnPlayerDeath.
		PLAYER_MOVEMENT movement = player.AddComponent<PLAYER_MOVEMENT>();
		movement.Acceleration = 40f;
		movement.Deceleration = 40f;
		return player;
	}
}
