// Jobs H1-H15: the puzzles and interactables of the levels, typed, stepped on or unlocked.
using System;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

public class H_PUZZLES : GAME_TEST
{
	// Boots into the hub holding what build adds to its CONTENT; the spell and the effects of finished words are registered.
	void Play(Action<GameObject> build)
	{
		Boot((scene_name, content) =>
		{
			if (scene_name == "Scene_Hub")
			{
				build(content);
			}
		});
		foreach (string spell in new string[] { "none", "neutral" })
		{
			Prefab("Effects/fx_prepare_" + spell, typeof(ParticleSystem), typeof(EFFECT_SPELL)).GetComponent<EFFECT_SPELL>().FixedTravelTime = true;
		}
		foreach (string effect in new string[] { "piou", "piou2", "piou3", "piou4" })
		{
			Prefab("Effects/" + effect, typeof(ParticleSystem));
		}
		LoadScene("Scene_Hub");
	}

	static GameObject Prefab(string path, params Type[] components)
	{
		GameObject prefab = BOOT.Node(null, path.Split('/').Last(), components);
		Engine.RegisterResource(path, prefab);
		return prefab;
	}

	// A world word of that class in the FrustumCamera's view, at x along the line z = 30.
	static T Word<T>(GameObject parent, string name, float x, params Type[] components) where T : INTERACTABLE_WORLD_TEXT
	{
		GameObject node = BOOT.Node(parent, name, components);
		node.transform.position = new Vector3(x, 0f, 30f);
		T word = node.AddComponent<T>();
		word.UniqueIdentifier = name;
		word.DictionaryCategory = "easy";
		word.TextTemplate = BOOT.Node(null, "TextTemplate", typeof(TextMeshPro), typeof(MeshRenderer)).GetComponent<TextMeshPro>();
		return word;
	}

	static GameObject Zone(GameObject content)
	{
		return content.transform.Find("Items/Zone_Start").gameObject;
	}

	static bool Saved(string unique_identifier)
	{
		string file = Path.Combine(Application.persistentDataPath, "Scene_Hub_org.bin");
		return File.Exists(file) && ES2.LoadList<string>("Scene_Hub_org.bin?tag=ActivatedInteractableIdList").Contains(unique_identifier);
	}

	// Types the object's current word in typing mode.
	static void TypeWord(INTERACTABLE_TEXT word)
	{
		if (!GAMEOBJECT_MANAGER.TypingManager.IsWriting())
		{
			Press(KeyCode.Space);
		}
		Type(word.GetCurrentText());
		Run(0.3f);
	}

	[Fact]
	public void H1_ChestWordsHitItTheLastOpensItAndItStaysOpenAfterAReload()
	{
		INTERACTABLE_REPEATING_PATTERN chest = null;
		Play(content =>
		{
			chest = Word<INTERACTABLE_REPEATING_PATTERN>(Zone(content), "chest", 0f, typeof(NavMeshObstacle), typeof(Animation), typeof(MeshRenderer), typeof(EFFECT_METAL_CHEST));
			chest.DictionaryCategory = "obstacle";
			chest.PointsOnDeath = 10;
		});
		Animation animation = chest.GetComponent<Animation>();

		TypeWord(chest);
		Assert.StartsWith("metal_chest_loop", animation.Cast<AnimationState>().Single(state => animation.IsPlaying(state.name)).name);
		TypeWord(chest);
		TypeWord(chest);
		Assert.True(animation.IsPlaying("metal_chest_opening"));
		Assert.False(chest.GetComponent<NavMeshObstacle>().carving);
		Assert.Equal(10f, GAMEOBJECT_MANAGER.ScoreManager.InspirationPointGlobal);
		Assert.True(Saved("chest"));
		Run(2f);
		Assert.True(chest == null);

		LoadScene("Scene_Hub");
		chest = Find("CONTENT").GetComponentInChildren<INTERACTABLE_REPEATING_PATTERN>();
		Assert.Equal("", chest.GetCurrentText());
		Assert.Empty(Engine.Exceptions);
	}

	[Theory]
	[InlineData(typeof(EFFECT_CODE_CHEST), null, "a_code_chest_opening", "", "")]
	[InlineData(typeof(EFFECT_PAPERCHEST), "Assets_hit_anim", "paperchest_opening", "", "")]
	[InlineData(typeof(EFFECT_PAPERCHEST_BIG), "Assets_hit_anim", "a_paperchest_big_opening", "", "")]
	[InlineData(typeof(EFFECT_ROCK), null, "a_destructible1_anim", "", "")]
	[InlineData(typeof(EFFECT_SPIDER_NEST), null, "a_destructible2_anim", "", "")]
	[InlineData(typeof(EFFECT_TRUNK), null, "a_destructible3", "", "")]
	[InlineData(typeof(EFFECT_CODE_STALAGMITES), null, "a_destructible4_opening", "", "")]
	[InlineData(typeof(EFFECT_CODE_STALAGMITES2), null, "a_destructible4b_opening", "", "")]
	[InlineData(typeof(EFFECT_DESERT), null, "a_destructible_desert_anim", "", "")]
	[InlineData(typeof(EFFECT_DESERT2), null, "a_destructible_desert2_anim", "fx_waiting", "fx_waiting,fx_active")]
	[InlineData(typeof(EFFECT_JAR), null, "a_destructible_jars_opening", "", "")]
	[InlineData(typeof(EFFECT_JUNK), null, "a_destructible_junk_anim", "", "")]
	[InlineData(typeof(EFFECT_OBELISK), null, "a_destructible_obelisk_anim", null, "")]
	[InlineData(typeof(EFFECT_FLOWER), null, "a_destructible_flower_opening", null, "anim_parent")]
	[InlineData(typeof(EFFECT_TEARABLE_WALL), null, "tearable_wall_opening", "", "")]
	[InlineData(typeof(EFFECT_ICE_BRIDGE), null, null, "a_crevice_bridge_00/a_crevice_bridge_ghost", "a_crevice_bridge_00/a_crevice_bridge_ghost")]
	[InlineData(typeof(EFFECT_ICE_DOOR), null, null, null, "")]
	[InlineData(typeof(EFFECT_MECHANICAL_BRIDGE), "a_lightcity_bridge_opening0", null, "a_lightcity_bridge/a_lightcity_bridge_ghost", "a_lightcity_bridge/a_lightcity_bridge_ghost")]
	[InlineData(typeof(EFFECT_LANTERN), null, "a_city_lantern_impact", null, "")]
	[InlineData(typeof(EFFECT_FOG), null, null, null, "")]
	public void H1_EachObstacleEffectPlaysItsHitAndItsDeath(Type effect, string hit_clip, string die_clip, string gone, string children)
	{
		INTERACTABLE_REPEATING_PATTERN obstacle = null;
		Play(content =>
		{
			obstacle = Word<INTERACTABLE_REPEATING_PATTERN>(Zone(content), "obstacle", 0f, typeof(NavMeshObstacle), typeof(Animation), typeof(MeshRenderer), typeof(ParticleSystem));
			obstacle.DictionaryCategory = "obstacle";
			foreach (string path in children.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
			{
				path.Split('/').Aggregate(obstacle.gameObject, (parent, name) => BOOT.Node(parent, name));
			}
			obstacle.gameObject.AddComponent(effect);
		});
		Engine.RegisterResource("spiderweb_2sidedpaper", new Material(Shader.Find("Custom/2sidedpaper")));
		Animation animation = obstacle.GetComponent<Animation>();
		Transform gone_object = gone == null ? null : gone == "" ? obstacle.transform : obstacle.transform.Find(gone);

		TypeWord(obstacle);
		Assert.True(hit_clip == null || animation.IsPlaying(hit_clip));
		TypeWord(obstacle);
		TypeWord(obstacle);
		Assert.True(die_clip == null || animation.IsPlaying(die_clip));
		Assert.True(Saved("obstacle"));
		Run(3f);

		Assert.True(gone == null || gone_object == null || !gone_object.gameObject.activeSelf);
		Assert.False(obstacle != null && obstacle.GetComponent<NavMeshObstacle>().carving);
		Assert.Empty(Engine.Exceptions);
	}

	static AnimationCurve Curve(float from, float to)
	{
		return new AnimationCurve(new Keyframe(0f, from), new Keyframe(1f, to));
	}

	static MeshRenderer EmissiveTile(GameObject parent, string name)
	{
		MeshRenderer tile = BOOT.Node(parent, name, typeof(MeshRenderer)).GetComponent<MeshRenderer>();
		tile.sharedMaterial = new Material(Shader.Find("Standard")) { name = "mine_ground_emissive" };
		tile.sharedMaterial.SetFloat("_Emissivemult", 2f);
		return tile;
	}

	static INTERACTABLE_SMALL_CRYSTAL SmallCrystal(GameObject parent, string name, float x, params Light[] lights)
	{
		INTERACTABLE_SMALL_CRYSTAL crystal = Word<INTERACTABLE_SMALL_CRYSTAL>(parent, name, x, typeof(SphereCollider));
		BOOT.Node(crystal.gameObject, "o_small_light_crystal", typeof(MeshRenderer));
		crystal.GetComponent<SphereCollider>().radius = 5f;
		crystal.ItMustReceiveHit = true;
		crystal.FullLightTime = 3f;
		crystal.LightUpCurve = Curve(0f, 1f);
		crystal.LoopCurve = Curve(1f, 1f);
		crystal.LightDownCurve = Curve(1f, 0f);
		crystal.AffectedLightArray = lights;
		crystal.AffectedMeshArray = new MeshRenderer[0];
		return crystal;
	}

	[Fact]
	public void H2_SmallCrystalWordLightsItsSphereRevealingWordsAndEnemiesUntilItsTimeIsOver()
	{
		INTERACTABLE_SMALL_CRYSTAL crystal = null;
		INTERACTABLE_REPEATING_PATTERN hidden = null;
		COMBAT_ENEMY enemy = null;
		Light light = null;
		Play(content =>
		{
			light = BOOT.Node(content, "light", typeof(Light)).GetComponent<Light>();
			light.intensity = 2f;
			crystal = SmallCrystal(Zone(content), "crystal", 0f, light);
			crystal.AffectedMeshArray = new[] { EmissiveTile(content, "tile") };
			hidden = Word<INTERACTABLE_REPEATING_PATTERN>(content, "hidden", 3f, typeof(NavMeshObstacle), typeof(EFFECT_FOG), typeof(ParticleSystem));
			enemy = Word<COMBAT_ENEMY>(content, "enemy", -3f, typeof(SphereCollider));
		});
		Material tile = crystal.AffectedMeshArray[0].material;
		crystal.SendMessage("OnTriggerEnter", enemy.GetComponent<Collider>());
		Assert.False(hidden.ItIsRevealed || enemy.ItIsRevealed);
		Assert.Equal(0f, light.intensity);

		TypeWord(crystal);
		Assert.True(hidden.ItIsRevealed && enemy.ItIsRevealed);
		Assert.True(Saved("crystal"));
		Run(2f);
		Assert.Equal(2f, light.intensity);
		Assert.Equal(2f, tile.GetFloat("_Emissivemult"));

		Run(3f);
		Assert.False(hidden.ItIsRevealed || enemy.ItIsRevealed);
		Assert.Equal(0f, light.intensity);
		Assert.Equal(0f, tile.GetFloat("_Emissivemult"));
		Assert.NotEqual("", crystal.GetCurrentText());
		Assert.Empty(Engine.Exceptions);
	}

	// A part of the level named after its zone or stage: "<name> (n)".
	static GameObject Part(GameObject content, string path, int zone)
	{
		GameObject parent = path.Split('/').Aggregate(content, (node, name) => node.transform.Find(name) != null ? node.transform.Find(name).gameObject : BOOT.Node(node, name));
		return BOOT.Node(parent, parent.name.ToLower() + " (" + zone + ")");
	}

	[Fact]
	public void H3_BigCrystalWordLightsItsZoneRevealingItsWordsAndMakingItsSmallCrystalsPermanent()
	{
		INTERACTABLE_BIG_CRYSTAL big_crystal = null;
		INTERACTABLE_SMALL_CRYSTAL small_crystal = null;
		INTERACTABLE_REPEATING_PATTERN hidden = null;
		Material tile = null;
		Light light = null;
		Play(content =>
		{
			// The crystals' level: they alone reveal its start zone.
			Engine.LiveObjects().Last(node => node.name == "TileManager").GetComponent<TILE_ORGANIZER>().SkipStartReveal = true;
			GameObject zone = Part(content, "Items/Zone_Start", 1);
			big_crystal = Word<INTERACTABLE_BIG_CRYSTAL>(zone, "big_crystal", 0f);
			BOOT.Node(BOOT.Node(big_crystal.gameObject, "fx_Activate"), "fx_loop_once_activated");
			BOOT.Node(big_crystal.gameObject, "a_mine_crystal_big", typeof(MeshRenderer));
			big_crystal.LitZoneNumber = 1;
			big_crystal.LoopCurve = Curve(1f, 1f);
			small_crystal = SmallCrystal(zone, "small_crystal", -20f);
			hidden = Word<INTERACTABLE_REPEATING_PATTERN>(zone, "hidden", 3f, typeof(NavMeshObstacle), typeof(EFFECT_FOG), typeof(ParticleSystem));
			tile = EmissiveTile(Part(content, "Tiles", 1), "tile").sharedMaterial;
			light = BOOT.Node(Part(content, "Lighting", 1), "light", typeof(Light)).GetComponent<Light>();
			light.intensity = 2f;
		});
		tile = Find("CONTENT/Tiles/tiles (1)/tile").GetComponent<Renderer>().material;
		Assert.False(hidden.ItIsRevealed);
		Assert.True(small_crystal.ItIsRevealed);
		Assert.Equal(0.1f, tile.GetFloat("_Emissivemult"));
		Assert.Equal(0f, light.intensity);

		TypeWord(big_crystal);
		Assert.True(Saved("big_crystal"));
		Run(2.2f);

		Assert.True(hidden.ItIsRevealed);
		Assert.Equal(2f, tile.GetFloat("_Emissivemult"));
		Assert.Equal(2f, light.intensity);
		Assert.Equal("", big_crystal.GetCurrentText());
		Run(5f);
		Assert.True(small_crystal.PowerIsUp);
		Assert.Empty(Engine.Exceptions);
	}

	static INTERACTABLE_LIGHTNING_SWITCH Switch(GameObject parent, string name, float x, INTERACTABLE_LIGHTNING_SWITCH.SWITCH_TYPE type)
	{
		INTERACTABLE_LIGHTNING_SWITCH lightning_switch = Word<INTERACTABLE_LIGHTNING_SWITCH>(parent, name, x);
		BOOT.Node(lightning_switch.gameObject, "symbol1");
		BOOT.Node(lightning_switch.gameObject, "symbol2");
		lightning_switch.SwitchType = type;
		lightning_switch.TimeToReactivate = 2f;
		return lightning_switch;
	}

	static float SymbolUp(INTERACTABLE_LIGHTNING_SWITCH lightning_switch)
	{
		return Mathf.Round(lightning_switch.transform.GetChild(0).up.y);
	}

	[Fact]
	public void H4_LightningSwitchWordFlipsEverySwitchOfItsTypeSavedAndReturnsAfterItsTime()
	{
		INTERACTABLE_LIGHTNING_SWITCH[] switches = new INTERACTABLE_LIGHTNING_SWITCH[3];
		Play(content =>
		{
			switches[0] = Switch(Zone(content), "switch_a", -5f, INTERACTABLE_LIGHTNING_SWITCH.SWITCH_TYPE.Empty);
			switches[1] = Switch(Zone(content), "switch_b", 0f, INTERACTABLE_LIGHTNING_SWITCH.SWITCH_TYPE.Empty);
			switches[2] = Switch(Zone(content), "switch_c", 5f, INTERACTABLE_LIGHTNING_SWITCH.SWITCH_TYPE.Full);
		});

		TypeWord(switches[0]);
		Assert.Equal(new[] { -1f, -1f, 1f }, switches.Select(SymbolUp));
		Assert.True(Saved("switch_a"));
		Assert.Equal("", switches[0].GetCurrentText());

		Run(2f);
		TypeWord(switches[0]);
		Assert.Equal(new[] { 1f, 1f, 1f }, switches.Select(SymbolUp));
		Assert.False(Saved("switch_a"));
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void H5_TorchWordLightsItSpawnsItsObjectAndItGoesOutAfterItsDurationGivingItsWordBack()
	{
		INTERACTABLE_EXTINGUISHABLE_TORCH torch = null;
		Play(content =>
		{
			torch = Word<INTERACTABLE_EXTINGUISHABLE_TORCH>(Zone(content), "torch", 0f);
			BOOT.Node(torch.gameObject, "fire", typeof(ParticleSystem), typeof(Light));
			torch.ActivationDuration = 2f;
			torch.ObjectToSpawnFullName = "Prefabs/ghost";
			torch.ObjectToSpawnPositionOffset = Vector3.up;
		});
		Prefab("Prefabs/ghost");
		ParticleSystem fire = torch.GetComponentInChildren<ParticleSystem>();
		Light light = torch.GetComponentInChildren<Light>();

		TypeWord(torch);
		GameObject ghost = Find("ghost(Clone)");
		Assert.Equal(torch.transform.position + Vector3.up, ghost.transform.position);
		Assert.True(fire.isPlaying && light.enabled);
		Assert.Equal("", torch.GetCurrentText());

		Run(2f);
		Assert.False(fire.isPlaying || light.enabled);
		Assert.True(ghost == null);
		TypeWord(torch);
		Assert.True(fire.isPlaying);
		Assert.Empty(Engine.Exceptions);
	}

	// Twin doors sharing their parent with its animation and the obstacle between them.
	static INTERACTABLE_TWIN_DOOR[] TwinDoors(GameObject parent)
	{
		GameObject doors = BOOT.Node(parent, "doors", typeof(Animation));
		BOOT.Node(doors, "central_obstacle", typeof(NavMeshObstacle)).GetComponent<NavMeshObstacle>().carving = true;
		INTERACTABLE_TWIN_DOOR[] twins = { Word<INTERACTABLE_TWIN_DOOR>(doors, "door_left", -3f), Word<INTERACTABLE_TWIN_DOOR>(doors, "door_right", 3f) };
		twins[0].IsLeft = true;
		foreach (INTERACTABLE_TWIN_DOOR twin in twins)
		{
			twin.DictionaryCategory = "twin";
			twin.ActivationDuration = 2f;
		}
		return twins;
	}

	[Fact]
	public void H6_TwinDoorsTypedWithinTheirTimeOpenForGood()
	{
		INTERACTABLE_TWIN_DOOR[] doors = null;
		Play(content => doors = TwinDoors(Zone(content)));
		Assert.Equal(new[] { "sun", "moon" }, doors.Select(door => door.GetCurrentText()));

		TypeWord(doors[0]);
		Run(1f);
		TypeWord(doors[1]);

		Assert.False(Find("doors/central_obstacle").GetComponent<NavMeshObstacle>().carving);
		Assert.True(Saved("door_left") && Saved("door_right"));
		Run(2f);
		Assert.All(doors, door => Assert.Equal("", door.GetCurrentText()));
		Assert.Empty(Engine.Exceptions);
	}
}
