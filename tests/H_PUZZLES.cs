// Jobs H1-H15: the puzzles and interactables of the levels, typed, stepped on or unlocked.
using System;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>
/// Tests for the levels' puzzles and interactables. Each test builds its objects through Play,
/// whose callback fills the hub scene's CONTENT before the scene starts. It then drives them the
/// way a player would: typing the displayed word with TypeWord, stepping on tiles with Step, or
/// sending trigger messages by hand. It advances play with Run and checks animations, lights,
/// nav-mesh obstacles, the ids in the hub's save file (through Saved) and that Engine logged no
/// exception. Identifiers are the node names the helpers give, so a reload of Scene_Hub rebuilds
/// objects that match what was saved.
/// </summary>
public class H_PUZZLES : GAME_TEST
{
	// Boots into the hub holding what build adds to its CONTENT; the spell and the effects of finished words are registered.
	void Play(Action<GameObject> build)
	{
		// Boot hands over every scene that loads, but only Scene_Hub gets the test's objects. The
		// reload tests rely on build running again on each later LoadScene("Scene_Hub"): because
		// the callbacks assign captured locals, the test's variables then point at the rebuilt
		// objects.
		Boot((scene_name, content) =>
		{
			if (scene_name == "Scene_Hub")
			{
				build(content);
			}
		});
		// These resources are registered before LoadScene, so they can be found by path once the
		// hub runs and words are typed. The two spell prefabs also carry EFFECT_SPELL with
		// FixedTravelTime switched on.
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
		// The node takes the last path segment as its name. For example, "Prefabs/ghost" gives a
		// node named ghost, so Unity names its instance "ghost(Clone)", which is the name H5 looks
		// for.
		GameObject prefab = BOOT.Node(null, path.Split('/').Last(), components);
		Engine.RegisterResource(path, prefab);
		return prefab;
	}

	// A world word of that class in the FrustumCamera's view, at x along the line z = 30.
	static T Word<T>(GameObject parent, string name, float x, params Type[] components) where T : INTERACTABLE_WORLD_TEXT
	{
		// Each word sits at (x, 0, 30), so the spacing between words in a test is just the
		// difference of their x values. That spacing is what the sphere tests rely on.
		GameObject node = BOOT.Node(parent, name, components);
		node.transform.position = new Vector3(x, 0f, 30f);
		T word = node.AddComponent<T>();
		// The identifier is the node name, which is the string Saved and the tests pass when
		// checking the save file.
		word.UniqueIdentifier = name;
		word.DictionaryCategory = "easy";
		// Each word gets its own TextTemplate node, created at the root rather than under the
		// word.
		word.TextTemplate = BOOT.Node(null, "TextTemplate", typeof(TextMeshPro), typeof(MeshRenderer)).GetComponent<TextMeshPro>();
		return word;
	}

	static GameObject Zone(GameObject content)
	{
		// This uses the Zone_Start that the hub's CONTENT already holds. Transform.Find returns
		// null for a missing path, and reading .gameObject on that null would throw.
		return content.transform.Find("Items/Zone_Start").gameObject;
	}

	static bool Saved(string unique_identifier)
	{
		// Checking File.Exists first makes a test that has saved nothing yet read false instead of
		// loading a file that is not there.
		string file = Path.Combine(Application.persistentDataPath, "Scene_Hub_org.bin");
		// The "?tag=" part of the ES2 path selects the list stored under
		// ActivatedInteractableIdList. A solved object shows up here by its UniqueIdentifier.
		return File.Exists(file) && ES2.LoadList<string>("Scene_Hub_org.bin?tag=ActivatedInteractableIdList").Contains(unique_identifier);
	}

	// Types the object's current word in typing mode.
	static void TypeWord(INTERACTABLE_TEXT word)
	{
		// Space is pressed only when typing mode is off, so back-to-back TypeWord calls keep
		// typing within the same mode.
		if (!GAMEOBJECT_MANAGER.TypingManager.IsWriting())
		{
			Press(KeyCode.Space);
		}
		// The word is read at call time, so repeated calls follow objects whose word changes after
		// each hit, such as the chest's three words or the dynamo's sequence.
		Type(word.GetCurrentText());
		// The 0.3 s of play let the typed word's effects start before the caller asserts. Later
		// Run calls in the tests add to this time.
		Run(0.3f);
	}

	[Fact]
	public void H1_ChestWordsHitItTheLastOpensItAndItStaysOpenAfterAReload()
	{
		INTERACTABLE_REPEATING_PATTERN chest = null;
		Play(content =>
		{
			// The chest takes three words: after the first, a loop clip plays; after the third, it
			// opens, stops carving, pays its 10 points and is saved.
			chest = Word<INTERACTABLE_REPEATING_PATTERN>(Zone(content), "chest", 0f, typeof(NavMeshObstacle), typeof(Animation), typeof(MeshRenderer), typeof(EFFECT_METAL_CHEST));
			chest.DictionaryCategory = "obstacle";
			chest.PointsOnDeath = 10;
		});
		Animation animation = chest.GetComponent<Animation>();

		TypeWord(chest);
		// Single fails unless exactly one animation state is playing, so this also proves that no
		// other clip runs alongside the loop.
		Assert.StartsWith("metal_chest_loop", animation.Cast<AnimationState>().Single(state => animation.IsPlaying(state.name)).name);
		TypeWord(chest);
		TypeWord(chest);
		Assert.True(animation.IsPlaying("metal_chest_opening"));
		Assert.False(chest.GetComponent<NavMeshObstacle>().carving);
		Assert.Equal(10f, GAMEOBJECT_MANAGER.ScoreManager.InspirationPointGlobal);
		Assert.True(Saved("chest"));
		Run(2f);
		// Unity's overloaded == reports a destroyed object as null, even though the C# reference
		// is still set.
		Assert.True(chest == null);

		LoadScene("Scene_Hub");
		// The reload rebuilt CONTENT, so the chest is fetched anew. An empty current text on it
		// means the save restored it as already solved.
		chest = Find("CONTENT").GetComponentInChildren<INTERACTABLE_REPEATING_PATTERN>();
		Assert.Equal("", chest.GetCurrentText());
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void H1_TheChestMapIconShowsOnRevealedChestsFromKnowledgeLevelThree()
	{
		// Both icons are children of fog words: the first word sits in the start zone, the second
		// directly under CONTENT at x = 3. Only the first icon is expected to show once Knowledge
		// reaches level 3.
		GameObject[] icons = new GameObject[2];
		Play(content =>
		{
			icons[0] = BOOT.Node(Fog(Zone(content), "chest", 0f).gameObject, "MapIcon_chest");
			icons[1] = BOOT.Node(Fog(content, "hidden_chest", 3f).gameObject, "MapIcon_chest");
		});
		Assert.False(icons[0].activeSelf || icons[1].activeSelf);

		GAMEOBJECT_MANAGER.SkillManager.SetSkillLevel(LEVELABLE_ATTRIBUTE.Knowledge, 3, true);

		Assert.True(icons[0].activeSelf);
		Assert.False(icons[1].activeSelf);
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
		// hit_clip is checked after the first word and die_clip after the third; null skips either
		// check. gone is null for no check, "" for the obstacle itself, or a child path. children
		// lists comma-separated paths created under the obstacle before its effect component.
		INTERACTABLE_REPEATING_PATTERN obstacle = null;
		Play(content =>
		{
			obstacle = Word<INTERACTABLE_REPEATING_PATTERN>(Zone(content), "obstacle", 0f, typeof(NavMeshObstacle), typeof(Animation), typeof(MeshRenderer), typeof(ParticleSystem));
			obstacle.DictionaryCategory = "obstacle";
			// RemoveEmptyEntries turns "" into no children. A path such as
			// "a_crevice_bridge_00/a_crevice_bridge_ghost" is built segment by segment, each new
			// node nested in the previous one; "fx_waiting,fx_active" makes two sibling nodes.
			foreach (string path in children.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
			{
				path.Split('/').Aggregate(obstacle.gameObject, (parent, name) => BOOT.Node(parent, name));
			}
			// The effect is added last, so the child nodes above already exist when the component
			// is created.
			obstacle.gameObject.AddComponent(effect);
		});
		// The spider nest's web fades with this material.
		Engine.RegisterResource("spiderweb_2sidedpaper", new Material(Shader.Find("Custom/2sidedpaper")));
		Animation animation = obstacle.GetComponent<Animation>();
		// gone is resolved to a transform before any word is typed, while the obstacle and its
		// children are all still in place.
		Transform gone_object = gone == null ? null : gone == "" ? obstacle.transform : obstacle.transform.Find(gone);

		TypeWord(obstacle);
		Assert.True(hit_clip == null || animation.IsPlaying(hit_clip));
		TypeWord(obstacle);
		TypeWord(obstacle);
		Assert.True(die_clip == null || animation.IsPlaying(die_clip));
		Assert.True(Saved("obstacle"));
		// With the 0.9 s from three TypeWord calls, the effect has about 3.9 s to finish before
		// the end state is checked.
		Run(3f);

		// The check passes if nothing was named, if the named object was destroyed, or if it was
		// deactivated.
		Assert.True(gone == null || gone_object == null || !gone_object.gameObject.activeSelf);
		// The obstacle itself may already be destroyed. If it still exists, its nav-mesh carving
		// must be off.
		Assert.False(obstacle != null && obstacle.GetComponent<NavMeshObstacle>().carving);
		Assert.Empty(Engine.Exceptions);
	}

	// A one-second curve.
	static AnimationCurve Curve(float from, float to)
	{
		// Both keyframes use the two-argument Keyframe constructor, so their tangents are zero.
		return new AnimationCurve(new Keyframe(0f, from), new Keyframe(1f, to));
	}

	// A mine tile whose emissive material glows at 2.
	static MeshRenderer EmissiveTile(GameObject parent, string name)
	{
		MeshRenderer tile = BOOT.Node(parent, name, typeof(MeshRenderer)).GetComponent<MeshRenderer>();
		// H3 reads this value as 0.1 before its big crystal is typed and as 2 afterwards, while H2
		// sees it at 2 once lit and at 0 once the light is out.
		tile.sharedMaterial = new Material(Shader.Find("Standard")) { name = "mine_ground_emissive" };
		tile.sharedMaterial.SetFloat("_Emissivemult", 2f);
		return tile;
	}

	// A small crystal lighting a sphere of radius 5 for 3 seconds, once its spell has hit it.
	static INTERACTABLE_SMALL_CRYSTAL SmallCrystal(GameObject parent, string name, float x, params Light[] lights)
	{
		// The sphere collider's radius of 5 sets how far the light reaches. Words placed 3 units
		// away in the tests fall inside it.
		INTERACTABLE_SMALL_CRYSTAL crystal = Word<INTERACTABLE_SMALL_CRYSTAL>(parent, name, x, typeof(SphereCollider));
		BOOT.Node(crystal.gameObject, "o_small_light_crystal", typeof(MeshRenderer));
		crystal.GetComponent<SphereCollider>().radius = 5f;
		// The curves give one second of light-up, a 3 s hold and one second of fade, so a full
		// cycle takes about 5 s.
		crystal.ItMustReceiveHit = true;
		crystal.FullLightTime = 3f;
		crystal.LightUpCurve = Curve(0f, 1f);
		crystal.LoopCurve = Curve(1f, 1f);
		crystal.LightDownCurve = Curve(1f, 0f);
		// Lights passed here are the ones the crystal drives. In H2 a light set to intensity 2 is
		// read as 0 after Play and back at 2 once the crystal is lit.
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
			// The tile's glow is driven together with the light: 2 once lit and 0 after the cycle.
			crystal.AffectedMeshArray = new[] { EmissiveTile(content, "tile") };
			GameObject bridge = BOOT.Node(content, "bridge");
			bridge.SetActive(false);
			crystal.gameObject.AddComponent<REWARD_ACTIVATE_GAMEOBJECT>().ActivatedGameObject = bridge;
			hidden = Fog(content, "hidden", 3f);
			// The enemy is at x = -3 and the fog at x = 3, both 3 units from the crystal at x = 0,
			// inside the radius of 5. Only the enemy is announced with an explicit OnTriggerEnter.
			enemy = Word<COMBAT_ENEMY>(content, "enemy", -3f, typeof(SphereCollider));
		});
		Material tile = crystal.AffectedMeshArray[0].material;
		crystal.SendMessage("OnTriggerEnter", enemy.GetComponent<Collider>());
		// Being inside the sphere is not enough: nothing is revealed and the light is off before
		// the word is typed.
		Assert.False(hidden.ItIsRevealed || enemy.ItIsRevealed);
		Assert.Equal(0f, light.intensity);

		TypeWord(crystal);
		Assert.True(hidden.ItIsRevealed && enemy.ItIsRevealed);
		// The bridge starts inactive, so finding it is read as REWARD_ACTIVATE_GAMEOBJECT having
		// switched it on.
		Assert.True(Saved("crystal") && Find("bridge") != null);
		// 0.3 s from TypeWord plus 2 s gives 2.3 s, past the one-second light-up, so the light and
		// the tile are at full value.
		Run(2f);
		Assert.Equal(2f, light.intensity);
		Assert.Equal(2f, tile.GetFloat("_Emissivemult"));

		// Elapsed time is now 5.3 s, which is beyond the 1 + 3 + 1 = 5 s cycle. Reveals end, both
		// values reach 0, and the word comes back.
		Run(3f);
		Assert.False(hidden.ItIsRevealed || enemy.ItIsRevealed);
		Assert.Equal(0f, light.intensity);
		Assert.Equal(0f, tile.GetFloat("_Emissivemult"));
		Assert.NotEqual("", crystal.GetCurrentText());
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void H2_AnEnemyEnteringTheSphereWhileTheLightFadesStaysHidden()
	{
		INTERACTABLE_SMALL_CRYSTAL crystal = null;
		COMBAT_ENEMY enemy = null;
		Play(content =>
		{
			crystal = SmallCrystal(Zone(content), "crystal", 0f);
			enemy = Word<COMBAT_ENEMY>(content, "enemy", -3f, typeof(SphereCollider));
		});
		// The handler fires when the crystal enters the Changing mode while its power is up; this
		// test's name calls that phase the fading light. It simulates the enemy entering the
		// sphere at that moment.
		crystal.OnCurrentModeChanged += (new_mode, previous_mode) =>
		{
			if (crystal.PowerIsUp && new_mode == INTERACTABLE_OBJECT.INTERACTION_MODE.Changing)
			{
				crystal.SendMessage("OnTriggerEnter", enemy.GetComponent<Collider>());
			}
		};

		TypeWord(crystal);
		// 5.3 s in total covers the whole cycle, so the enemy would have been revealed if an entry
		// during the fade still counted.
		Run(5f);

		Assert.False(enemy.ItIsRevealed);
	}

	[Fact]
	public void H2_AWordGoneFromTheSphereHearsNoMoreOfTheCrystalsLight()
	{
		INTERACTABLE_SMALL_CRYSTAL crystal = null;
		INTERACTABLE_REPEATING_PATTERN hidden = null;
		Play(content =>
		{
			crystal = SmallCrystal(Zone(content), "crystal", 0f);
			hidden = Fog(content, "hidden", 3f);
		});
		// Unity destroys objects at the end of the frame, so the fog is gone once TypeWord has run
		// play. Its fields can still be read through the managed reference.
		UnityEngine.Object.Destroy(hidden.gameObject);

		TypeWord(crystal);
		Run(1f);

		Assert.False(hidden.ItIsRevealed);
	}

	// Once gone, a word object hears no more magic unlocks or dictionary loads.
	[Theory]
	[InlineData("leader")]
	[InlineData("crystal")]
	public void H9_AGoneWordKeepsItsLetters(string kind)
	{
		INTERACTABLE_WORLD_TEXT word = null;
		Play(content =>
		{
			// A crystal or a group leader is built depending on kind. Both get Fire as their
			// magic, so unlocking Fire and loading a dictionary later are events they would
			// otherwise react to.
			word = kind == "crystal" ? SmallCrystal(Zone(content), kind, 0f) : Group(Zone(content), MAGIC_TYPE.Fire);
			word.MagicType = MAGIC_TYPE.Fire;
			if (kind == "leader")
			{
				((INTERACTABLE_GROUP_LEADER)word).WordCount = 2;
			}
		});
		// The letters and their texts are captured before destruction, so the comparison below
		// reads the same TextMeshPro objects before and after.
		TextMeshPro[] letters = word.GetComponentsInChildren<TextMeshPro>();
		string[] texts = letters.Select(text => text.text).ToArray();
		UnityEngine.Object.Destroy(word.gameObject);
		// 0.1 s of play lets the deferred Destroy take effect before the two events are raised.
		Run(0.1f);

		GAMEOBJECT_MANAGER.MagicManager.UnlockMagic(MAGIC_TYPE.Fire);
		GAMEOBJECT_MANAGER.ProfileManager.ChangeLanguage("german");

		Assert.Equal(texts, letters.Select(text => text.text));
		Assert.Empty(Engine.Exceptions);
	}

	// A part of the level named after its zone or stage: "<name> (n)".
	static GameObject Part(GameObject content, string path, int zone)
	{
		// Each path segment reuses an existing child or creates one, then a child named after the
		// lowercased last segment is added. For example, Part(content, "Tiles", 1) yields
		// CONTENT/Tiles/"tiles (1)", and Part(content, "Items/Zone_Start", 0) adds "zone_start
		// (0)" under the hub's existing Zone_Start.
		GameObject parent = path.Split('/').Aggregate(content, (node, name) => node.transform.Find(name) != null ? node.transform.Find(name).gameObject : BOOT.Node(node, name));
		return BOOT.Node(parent, parent.name.ToLower() + " (" + zone + ")");
	}

	[Fact]
	public void H3_BigCrystalWordLightsItsZoneRevealingItsWordsAndMakingItsSmallCrystalsPermanent()
	{
		INTERACTABLE_BIG_CRYSTAL big_crystal = null;
		INTERACTABLE_SMALL_CRYSTAL small_crystal = null;
		INTERACTABLE_REPEATING_PATTERN hidden = null;
		Light light = null;
		Play(content =>
		{
			// The crystals' level: they alone reveal its start zone.
			Engine.LiveObjects().Last(node => node.name == "TileManager").GetComponent<TILE_ORGANIZER>().SkipStartReveal = true;
			// The crystals and the fog go under "zone_start (1)", the zone that LitZoneNumber = 1
			// names.
			GameObject zone = Part(content, "Items/Zone_Start", 1);
			big_crystal = Word<INTERACTABLE_BIG_CRYSTAL>(zone, "big_crystal", 0f);
			BOOT.Node(BOOT.Node(big_crystal.gameObject, "fx_Activate"), "fx_loop_once_activated");
			BOOT.Node(big_crystal.gameObject, "a_mine_crystal_big", typeof(MeshRenderer));
			big_crystal.LitZoneNumber = 1;
			big_crystal.LoopCurve = Curve(1f, 1f);
			// The small crystal is 20 units from the big one, far outside the big crystal's own
			// transform, yet it is expected to be revealed from the start.
			small_crystal = SmallCrystal(zone, "small_crystal", -20f);
			hidden = Fog(zone, "hidden", 3f);
			EmissiveTile(Part(content, "Tiles", 1), "tile");
			light = BOOT.Node(Part(content, "Lighting", 1), "light", typeof(Light)).GetComponent<Light>();
			light.intensity = 2f;
		});
		// The tile built at 338 sits at this path, CONTENT/Tiles/"tiles (1)"/tile, because Part
		// named its parent that way.
		Material tile = Find("CONTENT/Tiles/tiles (1)/tile").GetComponent<Renderer>().material;
		Assert.False(hidden.ItIsRevealed);
		Assert.True(small_crystal.ItIsRevealed);
		Assert.Equal(0.1f, tile.GetFloat("_Emissivemult"));
		Assert.Equal(0f, light.intensity);

		TypeWord(big_crystal);
		Assert.True(Saved("big_crystal"));
		// 0.3 s from TypeWord plus 2.2 s gives 2.5 s before the zone is checked for full light.
		Run(2.2f);

		Assert.True(hidden.ItIsRevealed);
		Assert.Equal(2f, tile.GetFloat("_Emissivemult"));
		Assert.Equal(2f, light.intensity);
		Assert.Equal("", big_crystal.GetCurrentText());
		Run(5f);
		// About 7.5 s after the word, well past a small crystal's 5 s cycle, its power is still
		// up.
		Assert.True(small_crystal.PowerIsUp);
		Assert.Empty(Engine.Exceptions);
	}

	// A lightning switch with both symbols: it keeps the one of its type.
	static INTERACTABLE_LIGHTNING_SWITCH Switch(GameObject parent, string name, float x, INTERACTABLE_LIGHTNING_SWITCH.SWITCH_TYPE type)
	{
		// Each switch starts with both symbol children. SymbolUp reads child 0, the symbol the
		// switch keeps for its type.
		INTERACTABLE_LIGHTNING_SWITCH lightning_switch = Word<INTERACTABLE_LIGHTNING_SWITCH>(parent, name, x);
		BOOT.Node(lightning_switch.gameObject, "symbol1");
		BOOT.Node(lightning_switch.gameObject, "symbol2");
		lightning_switch.SwitchType = type;
		lightning_switch.TimeToReactivate = 2f;
		return lightning_switch;
	}

	// 1 while the switch's symbol is up, -1 once flipped.
	static float SymbolUp(INTERACTABLE_LIGHTNING_SWITCH lightning_switch)
	{
		// Rounding the y of the child's up vector gives 1 when it is upright and -1 when it has
		// been turned upside down.
		return Mathf.Round(lightning_switch.transform.GetChild(0).up.y);
	}

	[Fact]
	public void H4_LightningSwitchWordFlipsEverySwitchOfItsTypeSavedAndReturnsAfterItsTime()
	{
		INTERACTABLE_LIGHTNING_SWITCH[] switches = new INTERACTABLE_LIGHTNING_SWITCH[3];
		Play(content =>
		{
			// Two switches are Empty and one is Full. Typing the first switch's word is expected
			// to flip both Empty switches and leave the Full one upright.
			switches[0] = Switch(Zone(content), "switch_a", -5f, INTERACTABLE_LIGHTNING_SWITCH.SWITCH_TYPE.Empty);
			switches[1] = Switch(Zone(content), "switch_b", 0f, INTERACTABLE_LIGHTNING_SWITCH.SWITCH_TYPE.Empty);
			switches[2] = Switch(Zone(content), "switch_c", 5f, INTERACTABLE_LIGHTNING_SWITCH.SWITCH_TYPE.Full);
		});

		TypeWord(switches[0]);
		Assert.Equal(new[] { -1f, -1f, 1f }, switches.Select(SymbolUp));
		Assert.True(Saved("switch_a"));
		Assert.Equal("", switches[0].GetCurrentText());

		// 2 s matches TimeToReactivate. Typing the word again then turns every switch back upright
		// and removes switch_a from the save.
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
			// The spawn is looked up by this path. The prefab is registered only after Play, which
			// is early enough because nothing is spawned until the word is typed.
			torch.ObjectToSpawnFullName = "Prefabs/ghost";
			torch.ObjectToSpawnPositionOffset = Vector3.up;
		});
		Prefab("Prefabs/ghost");
		ParticleSystem fire = torch.GetComponentInChildren<ParticleSystem>();
		Light light = torch.GetComponentInChildren<Light>();

		TypeWord(torch);
		GameObject ghost = Find("ghost(Clone)");
		// The spawned ghost lands at the torch position plus ObjectToSpawnPositionOffset.
		Assert.Equal(torch.transform.position + Vector3.up, ghost.transform.position);
		Assert.True(fire.isPlaying && light.enabled);
		Assert.Equal("", torch.GetCurrentText());

		// After the 2 s ActivationDuration, the fire and light go out, the ghost is destroyed and
		// the word returns, so typing it again relights the torch.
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
		// Both doors are children of one "doors" node, which holds the Animation both doors play
		// and the obstacle between them.
		GameObject doors = BOOT.Node(parent, "doors", typeof(Animation));
		BOOT.Node(doors, "central_obstacle", typeof(NavMeshObstacle)).GetComponent<NavMeshObstacle>().carving = true;
		// The left door is at x = -3 and the right at x = 3. The "twin" category is expected to
		// give them the words "sun" and "moon".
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

		// The second door is typed about 1.3 s after the first, inside the 2 s ActivationDuration,
		// so the pair opens for good.
		TypeWord(doors[0]);
		Run(1f);
		TypeWord(doors[1]);

		Assert.False(Find("doors/central_obstacle").GetComponent<NavMeshObstacle>().carving);
		Assert.True(Saved("door_left") && Saved("door_right"));
		Run(2f);
		Assert.All(doors, door => Assert.Equal("", door.GetCurrentText()));
		Assert.Empty(Engine.Exceptions);
	}

	// A dynamo in its machine, gaining two charge points a word and losing half a point a second.
	static INTERACTABLE_DYNAMO Dynamo(GameObject parent, int charge_required)
	{
		// The dynamo is a child of a "machine" node whose material gets its _IsActive value
		// checked at the end. An empty "spin" clip is added so its speed can be read as the charge
		// changes.
		INTERACTABLE_DYNAMO dynamo = Word<INTERACTABLE_DYNAMO>(BOOT.Node(parent, "machine", typeof(MeshRenderer)), "dynamo", 0f, typeof(Animation), typeof(ParticleSystem));
		dynamo.GetComponent<Animation>().AddClip(new AnimationClip(), "spin");
		dynamo.ChargeRequired = charge_required;
		dynamo.ChargeGainedPerWord = 2;
		dynamo.ChargeDecayPerSecond = 0.5f;
		return dynamo;
	}

	[Fact]
	public void H7_DynamoChargedByWordsDecaysAndFinishesAtFullCharge()
	{
		INTERACTABLE_DYNAMO dynamo = null;
		Play(content => dynamo = Dynamo(Zone(content), 5));
		AnimationState spin = dynamo.GetComponent<Animation>()["spin"];
		// Two words give 4 of the 5 charge points, for a spin speed between 2 and 3. After 8 s of
		// decay at 0.5 per second, the speed drops near 0.
		TypeWord(dynamo);
		TypeWord(dynamo);
		Assert.InRange(spin.speed, 2f, 3f);
		Run(8f);
		Assert.InRange(spin.speed, 0.05f, 0.5f);

		// After decay, one word gives only about 2 points, so a word is still shown. The next two
		// bring the charge past 5, which finishes the dynamo.
		TypeWord(dynamo);
		Assert.NotEqual("", dynamo.GetCurrentText());
		TypeWord(dynamo);
		TypeWord(dynamo);

		Assert.Equal("", dynamo.GetCurrentText());
		Assert.True(dynamo.GetComponent<ParticleSystem>().isPlaying);
		Assert.Equal(0f, Find("machine").GetComponent<Renderer>().material.GetFloat("_IsActive"));
		Assert.True(Saved("dynamo"));
		Assert.Empty(Engine.Exceptions);
	}

	// Windmills side by side, the first showing the word that sends the gust.
	static INTERACTABLE_WINDMILL[] Windmills(GameObject parent)
	{
		GameObject mills = BOOT.Node(parent, "mills");
		// The mills stand at x = -5, 0 and 5, from i * 5 - 5. Each has a box collider that the
		// gust is told about.
		INTERACTABLE_WINDMILL[] windmills = Enumerable.Range(0, 3).Select(i => Word<INTERACTABLE_WINDMILL>(mills, "mill_" + i, i * 5f - 5f, typeof(BoxCollider))).ToArray();
		foreach (INTERACTABLE_WINDMILL windmill in windmills)
		{
			// The loop clip uses WrapMode.Loop, so once started it keeps playing and can still be
			// checked later.
			BOOT.Node(windmill.gameObject, "a_wind_mill", typeof(Animation)).GetComponent<Animation>().AddClip(new AnimationClip { wrapMode = WrapMode.Loop }, "a_wind_mill_loop");
			windmill.TimeToStop = 2f;
		}
		windmills[0].ItShouldDisplayWord = true;
		return windmills;
	}

	static void Blow(EFFECT_WIND_BLOWING gust, INTERACTABLE_WINDMILL windmill)
	{
		// Sends the gust a trigger entry from the mill's collider, standing in for the gust
		// physically reaching the mill.
		gust.SendMessage("OnTriggerEnter", windmill.GetComponent<Collider>());
	}

	static bool Turning(INTERACTABLE_WINDMILL windmill, string clip)
	{
		return windmill.transform.Find("a_wind_mill").GetComponent<Animation>().IsPlaying(clip);
	}

	[Fact]
	public void H8_OneGustReachingEveryWindmillInTimeSetsThemAllTurning()
	{
		INTERACTABLE_WINDMILL[] windmills = null;
		Play(content => windmills = Windmills(Zone(content)));
		// The gust prefab is registered by the path the first mill's word spawns. FindObjectOfType
		// then returns that spawned gust.
		Prefab("Effects/fx_puzzle_wind_blow", typeof(SphereCollider), typeof(EFFECT_WIND_BLOWING));

		TypeWord(windmills[0]);
		EFFECT_WIND_BLOWING gust = UnityEngine.Object.FindObjectOfType<EFFECT_WIND_BLOWING>();
		Blow(gust, windmills[0]);
		Blow(gust, windmills[1]);
		Assert.True(Turning(windmills[1], "a_wind_mill_activated"));
		// The third mill is reached about 1.3 s after the first, inside TimeToStop of 2 s, so all
		// three keep turning and are saved.
		Run(1f);
		Blow(gust, windmills[2]);

		Assert.All(windmills, windmill => Assert.True(Turning(windmill, "a_wind_mill_loop") && Saved(windmill.name)));
		Assert.Equal("", windmills[0].GetCurrentText());
		Assert.Empty(Engine.Exceptions);
	}

	// A group leader and its two followers blocking the way; the ice effect it spawns.
	static INTERACTABLE_GROUP_LEADER Group(GameObject parent, MAGIC_TYPE magic)
	{
		INTERACTABLE_GROUP_LEADER leader = Word<INTERACTABLE_GROUP_LEADER>(parent, "leader", 0f);
		leader.MagicType = magic;
		leader.TimeToChange = 1f;
		// Two followers, follower_0 and follower_1, are created beside the leader. Each gets an
		// INTERACTABLE_GROUP_FOLLOWER component and starts with carving on, so they block the
		// path.
		leader.InteractableGroupArray = Enumerable.Range(0, 2).Select(i => BOOT.Node(parent, "follower_" + i, typeof(MeshRenderer), typeof(NavMeshObstacle), typeof(Animation))).Select(node => node.AddComponent<INTERACTABLE_GROUP_FOLLOWER>()).ToArray();
		Array.ForEach(leader.InteractableGroupArray, follower => follower.GetComponent<NavMeshObstacle>().carving = true);
		// The freezing prefab's particles last 1 s. The freezing_mat_end material is registered by
		// name so H9 can see it swapped in at the end.
		ParticleSystem freezing = Prefab("f_ice_freezing", typeof(MeshRenderer), typeof(ParticleSystem)).GetComponent<ParticleSystem>();
		freezing.duration = freezing.startLifetime = 1f;
		Engine.RegisterResource("freezing_mat_end", new Material(Shader.Find("Standard")) { name = "freezing_mat_end" });
		return leader;
	}

	[Theory]
	[InlineData(MAGIC_TYPE.Ice, "_freezing")]
	[InlineData(MAGIC_TYPE.Fire, "_burning")]
	public void H9_GroupLeaderWordFreezesOrBurnsItsFollowersAway(MAGIC_TYPE magic, string shader_value)
	{
		INTERACTABLE_GROUP_LEADER leader = null;
		Play(content => leader = Group(Zone(content), magic));
		INTERACTABLE_GROUP_FOLLOWER[] followers = leader.InteractableGroupArray;
		// The follower materials are captured before typing, so the Fire case can read _burning
		// from the material it changes.
		Material[] materials = followers.Select(follower => follower.GetComponent<Renderer>().material).ToArray();
		// The selected magic is set before the word is typed; the leader's MagicType is also set
		// to the same value.
		GAMEOBJECT_MANAGER.MagicManager.CurrentSelectedMagic = magic;

		TypeWord(leader);
		Assert.True(Saved("leader"));
		// 1.8 s after the word, more than the 1 s TimeToChange, the followers have stopped
		// carving.
		Run(1.5f);
		Assert.All(followers, follower => Assert.False(follower.GetComponent<NavMeshObstacle>().carving));
		GameObject ice = Find("f_ice_freezing(Clone)");
		// For Ice, the shader value is read on the spawned ice effect's material; for Fire, on the
		// first follower's material. The Fire case never dereferences ice.
		Assert.True((magic == MAGIC_TYPE.Ice ? ice.GetComponent<Renderer>().material : materials[0]).GetFloat(shader_value) > 0f);
		Run(1f);

		Assert.All(followers, follower => Assert.True(follower == null));
		// The check short-circuits for Fire, where no ice effect is looked at.
		Assert.True(magic != MAGIC_TYPE.Ice || ice.GetComponent<Renderer>().sharedMaterial.name == "freezing_mat_end");
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void H9_TheFollowersSolidityChangesOverTheChangeTime()
	{
		INTERACTABLE_GROUP_LEADER leader = null;
		Play(content => leader = Group(Zone(content), MAGIC_TYPE.Ice));
		leader.TimeToChange = 4f;
		leader.TargetSolidity = 1f;
		Material material = leader.InteractableGroupArray[0].GetComponent<Renderer>().material;
		GAMEOBJECT_MANAGER.MagicManager.CurrentSelectedMagic = MAGIC_TYPE.Ice;

		TypeWord(leader);
		Run(1f);

		// 1.3 s into a 4 s change toward solidity 1, the value lies between 0.1 and 0.4. A linear
		// change would give about 0.33.
		Assert.InRange(material.GetFloat("_Solidity"), 0.1f, 0.4f);
	}

	[Theory]
	[InlineData(16, EXQUISITE_CORPSE_WORD_SIZE.Short, "the ((old|shy) )?(fox|owl) (slowly|boldly) (eats|sees) the ((red|big) )?(hat|cup) and")]
	[InlineData(24, EXQUISITE_CORPSE_WORD_SIZE.Long, "the ((ancient|gentle) )?(dragon|lizard) (slowly|boldly) (devours|admires) the ((golden|broken) )?(lantern|compass) and "
		+ "the ((ancient|gentle) )?(dragon|lizard) (slowly|boldly) (devours|admires) the ((golden|broken) )?(lantern|compass) and")]
	public void H10_ExquisiteCorpseSentenceDropsAPiecePerWordAndGoesWhenAllIsTyped(int word_count, EXQUISITE_CORPSE_WORD_SIZE word_length, string pattern)
	{
		INTERACTABLE_EXQUISITE_CORPSE corpse = null;
		Play(content =>
		{
			corpse = Word<INTERACTABLE_EXQUISITE_CORPSE>(Zone(content), "corpse", 0f);
			corpse.WordCount = word_count;
			corpse.WordLength = word_length;
			// Eight pieces are given a 60 s "exquisite_fall" clip, so any piece that has started
			// falling is still playing when counted.
			GameObject pieces = BOOT.Node(corpse.gameObject, "intermediate_parent");
			for (int i = 0; i < 8; i++)
			{
				BOOT.Node(pieces, "piece_" + i, typeof(Animation)).GetComponent<Animation>().AddClip(new AnimationClip { length = 60f }, "exquisite_fall");
			}
		});
		Animation[] pieces = corpse.GetComponentsInChildren<Animation>();
		Assert.All(pieces, piece => Assert.True(piece.IsPlaying("exquisite_idle")));
		string sentence = "";

		// The loop ends when the corpse is destroyed. The bound of 20 stops it if the corpse never
		// goes.
		for (int i = 1; corpse != null && i < 20; i++)
		{
			// The word is read before TypeWord, since typing replaces it. The leading spaces are
			// removed by Trim before matching.
			sentence += " " + corpse.GetCurrentText();
			TypeWord(corpse);
			// After the i-th word, min(i, 8) pieces are falling. For example, after word 3 three
			// pieces fall, and from word 8 on all eight fall.
			Assert.True(corpse == null || Math.Min(i, 8) == pieces.Count(piece => piece.IsPlaying("exquisite_fall")));
		}

		Assert.Matches("^" + pattern + "$", sentence.Trim());
		Assert.True(Saved("corpse"));
		Assert.Empty(Engine.Exceptions);
	}

	// Tiles side by side under one parent, named after it; each has its paper material second.
	static T[] Tiles<T>(GameObject parent, string name, int count) where T : INTERACTABLE_OBJECT
	{
		GameObject tiles = BOOT.Node(parent, name);
		return Enumerable.Range(0, count).Select(i =>
		{
			GameObject tile = BOOT.Node(tiles, name + "_" + i, typeof(MeshRenderer), typeof(BoxCollider));
			// The second of the two materials is the paper one that Paper reads.
			tile.GetComponent<Renderer>().sharedMaterials = new[] { new Material(Shader.Find("Standard")), new Material(Shader.Find("Standard")) };
			T script = tile.AddComponent<T>();
			// The identifier is the tile's name, such as "piano_0" or "ghost_2", which is what
			// Saved looks for.
			script.UniqueIdentifier = tile.name;
			return script;
		}).ToArray();
	}

	// Three piano tiles and the reset tile.
	static PIANO_TILES[] Piano(GameObject parent)
	{
		PIANO_TILES[] tiles = Tiles<PIANO_TILES>(parent, "piano", 4);
		// The fourth tile, piano_3, is the reset tile.
		tiles[3].ItIsResetTile = true;
		Array.ForEach(tiles, tile => tile.ActiveColor = Color.red);
		return tiles;
	}

	// A path of three ghost tiles, each lit for two seconds.
	static TILE_GHOST[] GhostPath(GameObject parent)
	{
		TILE_GHOST[] tiles = Tiles<TILE_GHOST>(parent, "ghost", 3);
		for (int i = 0; i < 3; i++)
		{
			BOOT.Node(tiles[i].gameObject, "ghost_tile", typeof(Animation));
			BOOT.Node(tiles[i].gameObject, "ghost_pilars");
			BOOT.Node(tiles[i].gameObject, "active_particle", typeof(ParticleSystem));
			tiles[i].TimeToActivate = 2f;
			// Tiles are chained 0 to 1 to 2, and the last has no next element.
			tiles[i].SequenceNextElement = i < 2 ? tiles[i + 1] : null;
		}
		tiles[0].ItIsFirst = true;
		return tiles;
	}

	static void Step(Component tile, string message = "OnTriggerEnter")
	{
		// Sends the tile the player's collider as a trigger message. Ghost tiles are stepped on
		// with OnTriggerStay instead.
		tile.SendMessage(message, Player.GetComponent<Collider>());
	}

	static Color Paper(Component tile)
	{
		// Reads the paper material's _Diffusecolor. An inactive tile reads as new Color(), which
		// is all zeros.
		return tile.GetComponent<Renderer>().materials[1].GetColor("_Diffusecolor");
	}

	[Fact]
	public void H11_PianoTilesToggledByStepsResetAndAllActiveFinishSaved()
	{
		PIANO_TILES[] tiles = null;
		Play(content => tiles = Piano(Zone(content)));
		Step(tiles[0]);
		Step(tiles[1]);
		Run(1f);
		// Stepping on tile 1 a second time toggles it off again, while tile 0 stays red.
		Step(tiles[1]);
		Run(1f);
		Assert.Equal(new[] { Color.red, new Color() }, tiles.Take(2).Select(Paper));

		// Stepping on the reset tile clears the lit tiles, so tile 0 goes back to no colour.
		Step(tiles[3]);
		Run(1f);
		Assert.Equal(new Color(), Paper(tiles[0]));
		Array.ForEach(tiles.Take(3).ToArray(), tile => Step(tile));
		Run(1f);

		// All four tiles, the reset tile included, are saved once the first three are active
		// together.
		Assert.All(tiles, tile => Assert.True(Saved(tile.name)));
		Assert.Equal(tiles[0].FinishedColor, Paper(tiles[0]));
		Assert.Empty(Engine.Exceptions);
	}

	static bool Pillar(TILE_GHOST tile)
	{
		return tile.transform.Find("ghost_pilars").gameObject.activeSelf;
	}

	[Fact]
	public void H12_GhostTilePathFollowedInTimeFinishesSavedAndATimeoutStartsItAgain()
	{
		TILE_GHOST[] tiles = null;
		Play(content => tiles = GhostPath(Zone(content)));
		Assert.Equal(new[] { true, false, false }, tiles.Select(Pillar));
		// Stepping on tile 1 first is ignored. Stepping on tile 0 then moves the pillar to tile 1.
		Step(tiles[1], "OnTriggerStay");
		Step(tiles[0], "OnTriggerStay");
		Assert.Equal(new[] { false, true, false }, tiles.Select(Pillar));
		// 2.1 s is past the 2 s TimeToActivate, so the timeout puts the pillar back on the first
		// tile.
		Run(2.1f);
		Assert.Equal(new[] { true, false, false }, tiles.Select(Pillar));

		Array.ForEach(tiles, tile => Step(tile, "OnTriggerStay"));

		Assert.Equal(new[] { false, false, false }, tiles.Select(Pillar));
		Assert.True(Saved("ghost_2"));
		// After the path is finished, the timeout no longer brings the first pillar back.
		Run(2.1f);
		Assert.False(Pillar(tiles[0]));
		Assert.Empty(Engine.Exceptions);
	}

	// A one-word obstacle: a fog that the word clears.
	static INTERACTABLE_REPEATING_PATTERN Fog(GameObject parent, string name, float x)
	{
		return Word<INTERACTABLE_REPEATING_PATTERN>(parent, name, x, typeof(NavMeshObstacle), typeof(ParticleSystem), typeof(EFFECT_FOG));
	}

	// A locked object: its REWARD_LOCK beside it.
	static T Lock<T>(GameObject node, int lock_identifier) where T : INTERACTABLE_OBJECT
	{
		// The REWARD_LOCK is added before the locked component, so it is already on the node when
		// that component is created.
		node.AddComponent<REWARD_LOCK>().LockIdentifier = lock_identifier;
		T locked = node.AddComponent<T>();
		locked.UniqueIdentifier = node.name;
		return locked;
	}

	// A door and a teleporter under the lock of that identifier; the teleporter's exit is at (20, 0, 20).
	static void Locks(GameObject parent, int lock_identifier)
	{
		GameObject door = BOOT.Node(parent, "door", typeof(NavMeshObstacle));
		BOOT.Node(door, "a_door", typeof(Animation));
		Lock<TILE_DOOR>(door, lock_identifier);
		GameObject teleporter = BOOT.Node(parent, "teleporter");
		GameObject tile = BOOT.Node(teleporter, "a_teleporter_tile");
		BOOT.Node(tile, "a_light_pilars");
		BOOT.Node(tile, "bottom_light", typeof(Light));
		foreach (string particles in new string[] { "fx_paperbands_loop", "Enter_activated", "Enter_activated2" })
		{
			BOOT.Node(teleporter, particles, typeof(ParticleSystem));
		}
		TELEPORTER locked_teleporter = Lock<TELEPORTER>(teleporter, lock_identifier);
		// The exit is a sibling of the teleporter under the same parent.
		locked_teleporter.TeleporterExit = BOOT.Node(parent, "exit");
		locked_teleporter.TeleporterExit.transform.position = new Vector3(20f, 0f, 20f);
	}

	// Where the player ends after stepping on the teleporter.
	static Vector3 TeleportedTo()
	{
		// Uses Find("teleporter"), so only one teleporter may be built per test.
		Step(Find("teleporter").transform);
		Run(1f);
		return Player.transform.position;
	}

	[Fact]
	public void H13_KeyRewardOpensTheDoorsAndTeleportersOfItsLock()
	{
		INTERACTABLE_REPEATING_PATTERN chest = null;
		Play(content =>
		{
			// The key's LockIdentifier of 7 matches the lock the door and teleporter get from
			// Locks(content, 7).
			chest = Fog(Zone(content), "chest", 0f);
			chest.gameObject.AddComponent<REWARD_KEY>().LockIdentifier = 7;
			Locks(content, 7);
		});
		Animation door = Find("a_door").GetComponent<Animation>();
		Assert.True(Find("door").GetComponent<NavMeshObstacle>().enabled);
		// Before the key, stepping on the teleporter does not take the player to the exit.
		Assert.NotEqual(new Vector3(20f, 0f, 20f), TeleportedTo());

		TypeWord(chest);

		Assert.False(Find("door").GetComponent<NavMeshObstacle>().enabled);
		// Speed 1 means the opening clip runs forward; H13's closing case expects -1.
		Assert.True(door.IsPlaying("a_door_open") && door["a_door_open"].speed == 1f);
		Assert.True(Saved("door"));
		Assert.True(Find("a_light_pilars").activeSelf);
		Assert.Equal(new Vector3(20f, 0f, 20f), TeleportedTo());
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void H14_LightSwitchWordLightsItsLampRevealingTheWordsAndEnemiesInItsRadius()
	{
		INTERACTABLE_REPEATING_PATTERN hidden = null;
		COMBAT_ENEMY enemy = null;
		REWARD_LIGHT lamp = null;
		Play(content =>
		{
			// The lamp is at (10, 0, 30) with radius 5. The fog at x = 12 and the enemy at x = 8
			// are each 2 units from it, inside the radius.
			lamp = BOOT.Node(content, "lamp", typeof(Light), typeof(SphereCollider)).AddComponent<REWARD_LIGHT>();
			lamp.transform.position = new Vector3(10f, 0f, 30f);
			lamp.GetComponent<SphereCollider>().radius = 5f;
			lamp.GetComponent<Light>().intensity = 3f;
			Fog(Zone(content), "switch", 0f).gameObject.AddComponent<REWARD_LIGHT_SWITCH>().LightSwitchedArray = new[] { lamp };
			hidden = Fog(content, "hidden", 12f);
			enemy = Word<COMBAT_ENEMY>(content, "enemy", 8f, typeof(SphereCollider));
		});
		lamp.SendMessage("OnTriggerEnter", enemy.GetComponent<Collider>());
		// The lamp's intensity of 3 reads as 0 until the switch word is typed, and the revealed
		// fog then comes back at 3.
		Assert.Equal(0f, lamp.GetComponent<Light>().intensity);
		Assert.False(hidden.ItIsRevealed);

		TypeWord(Find("switch").GetComponent<INTERACTABLE_TEXT>());

		Assert.Equal(3f, lamp.GetComponent<Light>().intensity);
		Assert.True(hidden.ItIsRevealed);
		// The enemy, announced by trigger at 811, counts one light once the lamp is on.
		Assert.Equal(1, enemy.LightCount);
		TypeWord(hidden);
		Assert.Equal("", hidden.GetCurrentText());
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void H15_LightCityZoneRewardActivatesTheStagesReachedAndTheEffectsOfItsOwn()
	{
		GameObject[] stages = new GameObject[7], effects = new GameObject[7];
		Light[] lights = new Light[7];
		INTERACTABLE_REPEATING_PATTERN word = null;
		Play(content =>
		{
			// The rewarding word lies in "zone_start (0)". Its REWARD_LIGHT_CITY_ZONE targets zone
			// 2.
			word = Fog(Part(content, "Items/Zone_Start", 0), "word", 0f);
			word.gameObject.AddComponent<REWARD_LIGHT_CITY_ZONE>().ZoneNumber = 2;
			foreach (string parent in new string[] { "ManualElements/Decors", "ManualElements/Buildings", "Tiles" })
			{
				Part(content, parent, 0);
			}
			// Seven stages each get a building part, an effects part and a lighting part whose
			// light starts with hard shadows.
			for (int stage = 0; stage < 7; stage++)
			{
				stages[stage] = Part(content, "ManualElements/Buildings", stage);
				effects[stage] = Part(content, "ManualElements/Effects", stage);
				lights[stage] = BOOT.Node(Part(content, "Lighting", stage), "light", typeof(Light)).GetComponent<Light>();
				lights[stage].shadows = LightShadows.Hard;
			}
		});

		TypeWord(word);

		// With ZoneNumber 2, the building stages 0 to 2 are active and 3 to 6 are not. Only stage
		// 2's effects are on, and lights 0 and 1 lose their shadows while light 2 keeps them.
		Assert.Equal(new[] { true, true, true, false, false, false, false }, stages.Select(stage => stage.activeSelf));
		Assert.Equal(new[] { false, false, true, false, false, false, false }, effects.Select(effect => effect.activeSelf));
		Assert.Equal(new[] { LightShadows.None, LightShadows.None, LightShadows.Hard }, lights.Take(3).Select(light => light.shadows));
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void H_SolvedPuzzlesAreRestoredFromTheSaveAfterAReload()
	{
		INTERACTABLE_REPEATING_PATTERN chest = null, gone = null;
		INTERACTABLE_LIGHTNING_SWITCH[] switches = null;
		INTERACTABLE_TWIN_DOOR[] doors = null;
		INTERACTABLE_WINDMILL[] windmills = null;
		PIANO_TILES[] piano = null;
		TILE_GHOST[] ghosts = null;
		INTERACTABLE_GROUP_LEADER leader = null;
		Play(content =>
		{
			GameObject zone = Zone(content);
			// Every kind of puzzle is built in one zone and solved, so that one reload can check
			// each restore.
			chest = Fog(zone, "chest", 0f);
			chest.gameObject.AddComponent<REWARD_KEY>().LockIdentifier = 7;
			Locks(content, 7);
			gone = Fog(zone, "gone", 2f);
			// Unlike the other fogs, this one is expected to be gone after the reload.
			gone.StaysAfterDestruction = false;
			gone.DictionaryCategory = "medium";
			switches = new[] { Switch(zone, "switch_a", -4f, 0), Switch(zone, "switch_b", 4f, 0) };
			doors = TwinDoors(zone);
			windmills = Windmills(zone);
			windmills[0].DictionaryCategory = "medium";
			piano = Piano(zone);
			ghosts = GhostPath(zone);
			leader = Group(zone, MAGIC_TYPE.Ice);
		});
		// Here the gust prefab is registered without a SphereCollider, since Blow sends the
		// trigger messages by hand.
		Prefab("Effects/fx_puzzle_wind_blow", typeof(EFFECT_WIND_BLOWING));
		// The words are typed in this order: chest, gone, switch_a, both twin doors, then the
		// first windmill, which spawns the gust blown at 885.
		Array.ForEach(new INTERACTABLE_TEXT[] { chest, gone, switches[0], doors[0], doors[1], windmills[0] }, TypeWord);
		Array.ForEach(windmills, windmill => Blow(UnityEngine.Object.FindObjectOfType<EFFECT_WIND_BLOWING>(), windmill));
		Array.ForEach(piano.Take(3).ToArray(), tile => Step(tile));
		Array.ForEach(ghosts, tile => Step(tile, "OnTriggerStay"));
		GAMEOBJECT_MANAGER.MagicManager.CurrentSelectedMagic = MAGIC_TYPE.Ice;
		TypeWord(leader);
		// 3 s lets the leader's change and the timed puzzles settle before the scene is reloaded.
		Run(3f);

		// The reload runs build again, and its callback reassigns chest, switches and the others,
		// so the asserts below read the rebuilt objects restored from the save.
		LoadScene("Scene_Hub");

		Assert.Equal("", chest.GetCurrentText());
		Assert.True(gone == null);
		Assert.False(Find("door").GetComponent<NavMeshObstacle>().enabled);
		Assert.True(Find("a_light_pilars").activeSelf);
		Assert.Equal(new[] { -1f, -1f }, switches.Select(SymbolUp));
		Assert.All(doors, door => Assert.Equal("", door.GetCurrentText()));
		Assert.False(Find("doors/central_obstacle").GetComponent<NavMeshObstacle>().carving);
		Assert.All(windmills, windmill => Assert.True(Turning(windmill, "a_wind_mill_loop")));
		Assert.All(piano.Take(3), tile => Assert.Equal(tile.FinishedColor, Paper(tile)));
		Assert.DoesNotContain(true, ghosts.Select(Pillar));
		Run(2f);
		// The followers are checked only after 2 s, giving the restored leader time to remove
		// them.
		Assert.All(leader.InteractableGroupArray, follower => Assert.True(follower == null));
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void H7_DynamoWordsStartAgainAfterTheFifteenthWhileTheChargeIsShort()
	{
		INTERACTABLE_DYNAMO dynamo = null;
		// A ChargeRequired of 100 cannot be reached, since 15 words at 2 points each give at most
		// 30.
		Play(content => dynamo = Dynamo(Zone(content), 100));
		string first_word = dynamo.GetCurrentText();

		for (int i = 0; i < 15; i++)
		{
			TypeWord(dynamo);
		}

		// After the fifteenth word, the first word is shown again. A sixteenth word still does not
		// save the dynamo.
		Assert.Equal(first_word, dynamo.GetCurrentText());
		TypeWord(dynamo);
		Assert.False(Saved("dynamo"));
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void H6_ATwinDoorTypedAloneClosesAfterItsTimeAndItsWordReturns()
	{
		INTERACTABLE_TWIN_DOOR[] doors = null;
		Play(content => doors = TwinDoors(Zone(content)));
		Animation animation = Find("doors").GetComponent<Animation>();

		TypeWord(doors[0]);
		// With the left door typed alone, its opening clip plays. After the 2 s
		// ActivationDuration, "anim_left_R" plays and "sun" is shown again.
		Assert.True(animation.IsPlaying("anim_left"));
		Run(2f);
		Assert.True(animation.IsPlaying("anim_left_R"));
		Assert.Equal("sun", doors[0].GetCurrentText());
		// The right door, typed alone, also closes after its time. The central obstacle keeps
		// carving and neither door is saved.
		TypeWord(doors[1]);
		Run(2f);

		Assert.True(animation.IsPlaying("anim_right_R"));
		Assert.True(Find("doors/central_obstacle").GetComponent<NavMeshObstacle>().carving);
		Assert.False(Saved("door_left") || Saved("door_right"));
		Assert.Empty(Engine.Exceptions);
	}

	[Theory]
	[InlineData(true, 2.5f)]
	[InlineData(false, 0f)]
	public void H8_WindmillsReachedTooLateOrByAnotherGustStopAgain(bool it_is_the_same_gust, float delay)
	{
		INTERACTABLE_WINDMILL[] windmills = null;
		Play(content => windmills = Windmills(Zone(content)));
		GameObject prefab = Prefab("Effects/fx_puzzle_wind_blow", typeof(EFFECT_WIND_BLOWING));
		TypeWord(windmills[0]);
		EFFECT_WIND_BLOWING gust = UnityEngine.Object.FindObjectOfType<EFFECT_WIND_BLOWING>();
		Blow(gust, windmills[0]);
		Blow(gust, windmills[1]);
		Run(delay);

		// In the true case, the same gust reaches the third mill about 2.8 s after the word, past
		// TimeToStop of 2 s. In the false case, a newly instantiated gust reaches it at once.
		Blow(it_is_the_same_gust ? gust : ((GameObject)UnityEngine.Object.Instantiate(prefab)).GetComponent<EFFECT_WIND_BLOWING>(), windmills[2]);
		// 2.1 s more lets the turning mills stop, and the first mill's word returns.
		Run(2.1f);

		Assert.DoesNotContain(windmills, windmill => Saved(windmill.name));
		Assert.NotEqual("", windmills[0].GetCurrentText());
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void H13_AClosingKeyLocksItsOpenDoorAgain()
	{
		INTERACTABLE_REPEATING_PATTERN chest = null;
		Play(content =>
		{
			chest = Fog(Zone(content), "chest", 0f);
			// This key closes instead of opening. Locks(content, 0) gives the door and teleporter
			// lock identifier 0, and the key's own LockIdentifier is not set here.
			chest.gameObject.AddComponent<REWARD_KEY>().ItIsUsedToOpen = false;
			Locks(content, 0);
			// With LockOnStart off, the door starts open and is already saved before the key is
			// used.
			content.transform.Find("door").GetComponent<REWARD_LOCK>().LockOnStart = false;
		});
		Animation door = Find("a_door").GetComponent<Animation>();
		Assert.True(Saved("door"));

		TypeWord(chest);

		Assert.True(Find("door").GetComponent<NavMeshObstacle>().enabled);
		// Speed -1 plays the opening clip backwards as the door closes again, its obstacle comes
		// back, and its id leaves the save.
		Assert.True(door.IsPlaying("a_door_open") && door["a_door_open"].speed == -1f);
		Assert.False(Saved("door"));
		Assert.Empty(Engine.Exceptions);
	}
}
