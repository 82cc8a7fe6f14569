// Jobs D1-D7: casting spells at finished words, their elemental effects, unlocking and selecting magics, spending skill
// points, the hero-level and skill tables, and the instinct trail.
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>
/// Tests spell casting, elemental effects, magic unlocking and selection, skill spending, the skill
/// and inspiration tables and the instinct trail, all by driving real input and frames. Play boots
/// the hub through a callback that first adds one standing enemy per x and then runs the optional
/// Fill hook. It then registers the spell, hit, wind-cone and trail prefabs as resources, and only
/// after that loads the scene. Health and Fill are read inside that callback, so a test sets them
/// before calling Play. Cast and RunUntil step frames until a spell appears and is gone, and
/// Killed, Stat and Achieved read the resulting counters.
/// </summary>
public class D_MAGIC : GAME_TEST
{
	/// <summary>
	/// Filled by the boot callback in the order of the xs passed to Play, so Enemies[i] is the
	/// enemy at xs[i].
	/// </summary>
	readonly List<COMBAT_NORMAL_ENEMY> Enemies = new List<COMBAT_NORMAL_ENEMY>();
	/// <summary>
	/// Read by Enemy for every enemy built. The default of 1 lets one hit kill, so tests that must
	/// watch an enemy survive a hit set it to 2 before Play.
	/// </summary>
	int Health = 1;
	/// <summary>
	/// Runs after the enemies are added, so a Fill body may use Enemies[0], as the magic-source
	/// test does. When it is null, nothing extra is built.
	/// </summary>
	Action<GameObject> Fill;

	static MAGIC_MANAGER Magic
	{
		get { return GAMEOBJECT_MANAGER.MagicManager; }
	}

	static SKILL_MANAGER Skills
	{
		get { return GAMEOBJECT_MANAGER.SkillManager; }
	}

	static Animator PlayerAnimator
	{
		get { return Player.GetComponentInChildren<Animator>(); }
	}

	// The hub with plain standing enemies in the FrustumCamera's view (one per x), each waiting for a spell at its words;
	// the spell prefabs and the effects a hit instantiates.
	void Play(params float[] xs)
	{
		// The callback acts only on Scene_Hub. Enemies are added before Fill runs so that Fill
		// already sees them.
		Boot((scene_name, content) =>
		{
			if (scene_name == "Scene_Hub")
			{
				Enemies.AddRange(xs.Select(x => Enemy(content, x)));
				if (Fill != null)
				{
					Fill(content);
				}
			}
		});
		// One prepare prefab per magic name, each with a child light. "none" is the one shown for
		// words that need no hit, and Spell recognises every clone by the fx_prepare_ prefix.
		foreach (string magic in new[] { "fire", "ice", "lightning", "neutral", "wind", "none" })
		{
			GameObject spell = BOOT.Node(null, "fx_prepare_" + magic, typeof(ParticleSystem), typeof(EFFECT_SPELL));
			BOOT.Node(spell, "light", typeof(Light));
			Engine.RegisterResource("Effects/fx_prepare_" + magic, spell);
		}
		foreach (string effect in new[] { "piou", "monsters_death" })
		{
			Engine.RegisterResource("Effects/" + effect, BOOT.Node(null, effect, typeof(ParticleSystem)));
		}
		// The repulsion trigger sits on the child "cone", not on the root. The wind test finds it
		// with FindObjectOfType.
		GameObject wind_cone = BOOT.Node(null, "fx_wind_cone");
		BOOT.Node(wind_cone, "cone", typeof(SphereCollider), typeof(EFFECT_WIND_REPULSION));
		Engine.RegisterResource("Effects/fx_wind_cone", wind_cone);
		Engine.RegisterResource("Prefabs/Text/WorldDirection", BOOT.Node(null, "WorldDirection", typeof(PLAYER_INSTINCT_TRAIL)));
		LoadScene("Scene_Hub");
	}

	COMBAT_NORMAL_ENEMY Enemy(GameObject content, float x)
	{
		// Enemies stand 8 units ahead on z. Pushes are measured against that start: beyond 8.5 for
		// knockback and beyond 10 for wind.
		GameObject node = BOOT.Node(content, "enemy_" + x, typeof(Animator), typeof(MeshRenderer), typeof(SphereCollider));
		node.transform.position = new Vector3(x, 0f, 8f);
		COMBAT_NORMAL_ENEMY enemy = node.AddComponent<COMBAT_NORMAL_ENEMY>();
		enemy.DictionaryCategory = "easy";
		enemy.MagicType = MAGIC_TYPE.None;
		// With this set, finishing the word launches a spell at the enemy. The telekinesis test
		// clears it to check words that need no hit.
		enemy.ItMustReceiveHit = true;
		enemy.HealthPoint = Health;
		// A speed of 0 keeps the enemy standing. The ice test raises it to 1 to see the freeze
		// stop and then release its movement.
		enemy.Speed = 0f;
		enemy.TextTemplate = BOOT.Node(null, "TextTemplate", typeof(TextMeshPro), typeof(MeshRenderer)).GetComponent<TextMeshPro>();
		// The strike child starts inactive, and the ice test reads its activeSelf to see that the
		// freeze effect played.
		enemy.IceEffect = BOOT.Node(node, "fx_ice");
		BOOT.Node(enemy.IceEffect, "fx_ice_strike", typeof(Animation)).SetActive(false);
		return enemy;
	}

	// A world word in the start zone (revealed with it) or straight under CONTENT (hidden).
	static INTERACTABLE_REPEATING_PATTERN Word(GameObject parent, string name, Vector3 position)
	{
		GameObject node = BOOT.Node(parent, name, typeof(NavMeshObstacle), typeof(ParticleSystem), typeof(EFFECT_FOG));
		node.transform.position = position;
		INTERACTABLE_REPEATING_PATTERN word = node.AddComponent<INTERACTABLE_REPEATING_PATTERN>();
		// D7 finds its interest again by this name ("near").
		word.UniqueIdentifier = name;
		word.DictionaryCategory = "easy";
		word.MagicType = MAGIC_TYPE.None;
		word.TextTemplate = BOOT.Node(null, "TextTemplate", typeof(TextMeshPro), typeof(MeshRenderer)).GetComponent<TextMeshPro>();
		return word;
	}

	static GameObject Zone(GameObject content)
	{
		// Transform.Find returns null when the path is absent, and reading gameObject from that
		// null throws a NullReferenceException.
		return content.transform.Find("Items/Zone_Start").gameObject;
	}

	static Transform Spell(GameObject parent)
	{
		// Only direct children are scanned. A null result is how the tests tell that no spell is
		// being prepared on the player or flying under CONTENT.
		return parent.transform.Cast<Transform>().FirstOrDefault(child => child.name.StartsWith("fx_prepare_"));
	}

	static void RunUntil(Func<bool> condition)
	{
		// The condition is checked before each frame and the loop stops after 600 frames either
		// way. It returns without failing at the cap, so callers assert afterwards.
		for (int frame = 0; frame < 600 && !condition(); frame++)
		{
			Engine.Frame(BOOT.FrameTime);
		}
	}

	// With that magic selected, types the enemy's word in typing mode and waits until the spell has hit it.
	static void Cast(COMBAT_NORMAL_ENEMY enemy, MAGIC_TYPE magic)
	{
		// Sets the selection directly instead of typing the magic's name.
		Magic.CurrentSelectedMagic = magic;
		// Space is pressed only when typing mode is off, so several Cast calls in one test leave
		// the mode as it is.
		if (!GAMEOBJECT_MANAGER.TypingManager.IsWriting())
		{
			Press(KeyCode.Space);
		}
		Type(enemy.GetCurrentText());
		// It first waits for the launched spell to appear under CONTENT, then for it to vanish on
		// the hit. Waiting only for null would return at once, because before launch there is none
		// there.
		RunUntil(() => Spell(Find("CONTENT")) != null);
		RunUntil(() => Spell(Find("CONTENT")) == null);
	}

	static int Stat(string name)
	{
		int value;
		// Reads a named counter. The D2 tests check burnt_words, enemies_zapped and
		// enemies_pushed.
		Steamworks.SteamUserStats.GetStat(name, out value);
		return value;
	}

	static bool Achieved(string name)
	{
		bool achieved;
		return Steamworks.SteamUserStats.GetAchievement(name, out achieved);
	}

	static int Killed
	{
		// The main measure of a landed hit when enemies start with one health point.
		get { return GAMEOBJECT_MANAGER.StatisticsManager.EnemyKilledCount; }
	}

	[Fact]
	public void D1_AFinishedWordCastsTheSpellThatFliesToItsEnemyAndHitsIt()
	{
		// The word is typed in two steps. The first letter starts the typing pose and puts the
		// prepare effect on the player, and the rest finishes the word.
		Play(0f);
		string word = Enemies[0].GetCurrentText();
		Press(KeyCode.Space);

		Type(word.Substring(0, 1));
		Assert.True(PlayerAnimator.GetBool("spell_is_typing"));
		// The neutral prefab is cloned because Neutral is the selection at boot, as D3 also
		// asserts.
		Assert.Equal("fx_prepare_neutral(Clone)", Spell(Player).name);

		Type(word.Substring(1));
		Assert.Equal(1, PlayerAnimator.GetInteger("cast_spell"));
		// The word is already cleared, yet nothing is killed yet; the kill waits for the flying
		// spell to arrive.
		Assert.Equal("", Enemies[0].GetCurrentText());
		Assert.Equal(0, Killed);
		Run(0.4f);
		Assert.Equal(0, PlayerAnimator.GetInteger("cast_spell"));
		Transform spell = Spell(Find("CONTENT"));
		// A z above 1 shows the spell has left the player and is heading for the enemy at z 8.
		Assert.True(spell.position.z > 1f);
		Run(3f);
		Assert.True(spell == null);
		Assert.Equal(1, Killed);
		Assert.Empty(Engine.Exceptions);
	}

	[Theory]
	[InlineData(MAGIC_TYPE.Neutral, "spell_is_typing", "cast_spell")]
	[InlineData(MAGIC_TYPE.Wind, "lightning_spell_is_typing", "cast_lightning_spell")]
	public void D1_SpellsQueueAndLaunchOneByOneWithTheAnimationOfTheMagicAndTheComboLight(MAGIC_TYPE magic, string typing_parameter, string cast_parameter)
	{
		// Enemies stand at -6 and 6. The Wind case expects the lightning animation parameters, as
		// its inline data states.
		Play(-6f, 6f);
		string first = Enemies[0].GetCurrentText();
		string second = Enemies[1].GetCurrentText();
		Magic.CurrentSelectedMagic = magic;
		Press(KeyCode.Space);
		Type(first.Substring(0, 1));
		Assert.True(PlayerAnimator.GetBool(typing_parameter));

		// Finishing the first word and starting the second in one string queues a spell while the
		// next word is in progress. The last light under the player is then the combo light at
		// 0.5.
		Type(first.Substring(1) + second.Substring(0, 1));
		Assert.Equal(0.5f, Player.GetComponentsInChildren<Light>().Last().intensity);
		Type(second.Substring(1));
		// The cast parameter follows the queue: 2 after both words, 1 once the first spell leaves
		// after 0.3 s, and 0 after both have flown.
		Assert.Equal(2, PlayerAnimator.GetInteger(cast_parameter));
		Run(0.3f);
		Assert.Equal(1, PlayerAnimator.GetInteger(cast_parameter));
		Run(4f);
		Assert.Equal(0, PlayerAnimator.GetInteger(cast_parameter));
		Assert.Equal(2, Killed);
	}

	[Theory]
	[InlineData("cancelled")]
	[InlineData("enemy gone")]
	[InlineData("player died")]
	public void D1_APreparedOrQueuedSpellIsDropped(string reason)
	{
		Play(0f);
		string word = Enemies[0].GetCurrentText();
		Press(KeyCode.Space);
		// "cancelled" types only two letters and backspaces. The other cases finish the word and
		// then destroy the enemy or kill the player before 0.4 s pass.
		Type(reason == "cancelled" ? word.Substring(0, 2) : word);
		if (reason == "cancelled")
		{
			Press(KeyCode.Backspace);
		}
		if (reason == "enemy gone")
		{
			UnityEngine.Object.Destroy(Enemies[0].gameObject);
		}
		if (reason == "player died")
		{
			Player.GetComponent<PLAYER_MOVEMENT>().Kill(Vector3.zero);
		}

		Run(0.4f);

		Assert.Null(Spell(Player));
		Assert.Null(Spell(Find("CONTENT")));
		Assert.Equal(0, Killed);
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void D1_WordsThatNeedNoHitAndInterfaceWordsLaunchNoSpell(bool it_is_an_interface_word)
	{
		Play(0f);
		// Clearing ItMustReceiveHit turns the enemy's word into a telekinesis word that still
		// kills without a spell.
		Enemies[0].ItMustReceiveHit = false;
		List<string> clicks = new List<string>();
		BOOT.Word(Find("CONTENT"), "xyz").GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() => clicks.Add("xyz"));
		string word = it_is_an_interface_word ? "xyz" : Enemies[0].GetCurrentText();
		Press(KeyCode.Space);

		Type(word.Substring(0, 1));
		Assert.True(PlayerAnimator.GetBool("telekinesis_is_typing"));
		// Both words use the telekinesis pose, but the "none" prepare effect appears only for the
		// enemy's word, not for the interface word.
		Assert.Equal(!it_is_an_interface_word, Spell(Player) != null && Spell(Player).name == "fx_prepare_none(Clone)");

		Type(word.Substring(1));
		Run(1.1f);
		Assert.Null(Spell(Player));
		Assert.Null(Spell(Find("CONTENT")));
		Assert.Equal(0, PlayerAnimator.GetInteger("cast_spell"));
		// The enemy word kills directly; the interface word kills nothing.
		Assert.Equal(it_is_an_interface_word ? 0 : 1, Killed);
	}

	[Fact]
	public void D2_FireBurnsTheNextWordOutOverTheBurnTime()
	{
		// With two health points the fire hit leaves a new word, and the burn then removes that
		// word.
		Health = 2;
		Play(0f);
		COMBAT_NORMAL_ENEMY enemy = Enemies[0];

		Cast(enemy, MAGIC_TYPE.Fire);
		Assert.NotEqual("", enemy.GetCurrentText());
		Run(1.5f);
		Assert.Equal(0, Killed);
		// At 1.5 s into the 2 s base burn time that D6 asserts, 1.5 / 2 = 0.75 falls inside the
		// 0.7 to 0.8 range checked for _Burning.
		Assert.InRange(enemy.GetComponentInChildren<TextMeshPro>().fontMaterial.GetFloat("_Burning"), 0.7f, 0.8f);

		// By 2.1 s the burn has ended, killing the enemy and raising burnt_words to 1.
		Run(0.6f);
		Assert.Equal(1, Killed);
		Assert.Equal(1, Stat("burnt_words"));
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void D2_IceFreezesTheEnemyForTheFreezeTime()
	{
		Health = 2;
		Play(0f);
		COMBAT_NORMAL_ENEMY enemy = Enemies[0];
		// The enemy now walks from z 8 toward z 1, so a smaller z after the freeze shows it moved
		// again.
		enemy.Speed = 1f;
		enemy.SetTargetType(TARGET_TYPE.FixedTarget);
		enemy.SetTarget(new Vector3(0f, 0f, 1f));

		Cast(enemy, MAGIC_TYPE.Ice);
		Vector3 frozen = enemy.transform.position;
		Assert.True(enemy.IceEffect.transform.Find("fx_ice_strike").gameObject.activeSelf);
		// It stays exactly in place for 1.9 s and has moved by 2.4 s, so the freeze ends between
		// the two.
		Run(1.9f);
		Assert.Equal(frozen, enemy.transform.position);
		Run(0.5f);
		Assert.True(enemy.transform.position.z < frozen.z);
	}

	// Enemies of no magic at x = 4, 8 and 14 beside the hit one at 0, and a fire enemy nearer at 2.
	[Theory]
	[InlineData(50f, 1, 3, 2)]
	[InlineData(3f, 1, 1, 1)]
	public void D2_LightningJumpsToTheNearestEnemiesOfNoMagicInRangeOncePerStrike(float range, int lightning_level, int killed, int zapped)
	{
		// With range 3, the nearest no-magic enemy at x 4 is 4 away, so only the hit enemy dies.
		// With range 50, two more die, while the fire enemy at 2 keeps its word although it is
		// nearest.
		Play(0f, 2f, 4f, 8f, 14f);
		Enemies[1].MagicType = MAGIC_TYPE.Fire;
		Skills.LightningRange = range;
		Skills.SetSkillLevel(LEVELABLE_ATTRIBUTE.Lightning, lightning_level, true);

		Cast(Enemies[0], MAGIC_TYPE.Lightning);
		Run(1f);

		Assert.Equal(killed, Killed);
		Assert.Equal(zapped, Stat("enemies_zapped"));
		Assert.NotEqual("", Enemies[1].GetCurrentText());
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void D2_WindBlowsAConeThatPushesTheEnemiesItTouches()
	{
		Health = 2;
		Play(0f);
		COMBAT_NORMAL_ENEMY enemy = Enemies[0];
		Cast(enemy, MAGIC_TYPE.Wind);
		EFFECT_WIND_REPULSION cone = UnityEngine.Object.FindObjectOfType<EFFECT_WIND_REPULSION>();
		Assert.NotNull(cone);

		// The trigger call is sent by hand with the enemy's collider, so the push does not wait on
		// a physics overlap.
		cone.SendMessage("OnTriggerEnter", enemy.GetComponent<Collider>());
		Run(2.5f);

		Assert.True(enemy.transform.position.z > 10f);
		Assert.Equal(1, Stat("enemies_pushed"));
		Run(1f);
		// The cone removes itself about a second after the push has been measured.
		Assert.True(cone == null);
	}

	[Theory]
	[InlineData(0)]
	[InlineData(1)]
	public void D2_KnockbackPushesTheHitEnemyBackWhenTheSkillIsOn(int knockback_level)
	{
		Health = 2;
		Play(0f);
		Skills.SetSkillLevel(LEVELABLE_ATTRIBUTE.Knockback, knockback_level, true);

		Cast(Enemies[0], MAGIC_TYPE.Neutral);
		Run(0.5f);

		// Half a second after the hit, only knockback level 1 has carried the enemy past z 8.5.
		// Two health points keep it alive to be measured.
		Assert.Equal(knockback_level == 1, Enemies[0].transform.position.z > 8.5f);
	}

	// A magic source: its ground model holds the source model, its effects and the word whose reward gives the magic.
	static void MagicSource(GameObject content, MAGIC_TYPE magic)
	{
		// The ground sits inside the start zone. D3 reaches it as the parent of the word that
		// carries REWARD_MAGIC.
		GameObject ground = BOOT.Node(Zone(content), "magic_source", typeof(MeshRenderer));
		ground.transform.position = new Vector3(-6f, 0f, 8f);
		foreach (string part in new[] { "a_magic_source", "fx_GetMagicSource", "fx_corruption_death" })
		{
			BOOT.Node(ground, part);
		}
		Word(ground, "source_word", ground.transform.position).gameObject.AddComponent<REWARD_MAGIC>().MagicType = magic;
	}

	[Fact]
	public void D3_TheMagicSourceUnlocksFireSelectsItAndTurnsTheFireSymbolsIntoWords()
	{
		Fill = content =>
		{
			MagicSource(content, MAGIC_TYPE.Fire);
			Enemies[0].MagicType = MAGIC_TYPE.Fire;
		};
		Play(6f);
		Transform source = Find("CONTENT").GetComponentInChildren<REWARD_MAGIC>().transform.parent;
		TextMeshPro fire_word = Enemies[0].GetComponentInChildren<TextMeshPro>();
		// While Fire is locked, the fire enemy's label does not show its upper-cased word.
		// Unlocking Fire makes the two match.
		Assert.NotEqual(Enemies[0].GetCurrentText().ToUpper(), fire_word.text);
		Press(KeyCode.Space);

		Type(source.GetComponentInChildren<INTERACTABLE_REPEATING_PATTERN>().GetCurrentText());

		Assert.False(Skills.IsSkillLocked(LEVELABLE_ATTRIBUTE.Fire));
		Assert.Equal(MAGIC_TYPE.Fire, Magic.CurrentSelectedMagic);
		Assert.Equal(Enemies[0].GetCurrentText().ToUpper(), fire_word.text);
		// The saved lock array holds 0 for Fire once it is unlocked, and the selection is saved
		// alongside it.
		Assert.Equal(0, ES2.LoadArray<int>("skill_manager.bin?tag=SkillLockLevelArray")[(int)LEVELABLE_ATTRIBUTE.Fire]);
		Assert.Equal(MAGIC_TYPE.Fire, ES2.Load<MAGIC_TYPE>("magic_manager.bin?tag=CurrentSelectedMagic"));
		Assert.True(PlayerAnimator.GetBool("trigger_power_gain"));
		Assert.True(source.Find("fx_GetMagicSource").gameObject.activeSelf);
		// By 2.5 s the corruption effect shows and the source model is hidden. By 3.7 s the model
		// is destroyed and the ground renderer is off.
		Run(2.5f);
		Assert.True(source.Find("fx_corruption_death").gameObject.activeSelf);
		Assert.False(source.Find("a_magic_source").gameObject.activeSelf);
		Run(1.2f);
		Assert.Null(source.Find("a_magic_source"));
		Assert.False(source.GetComponent<Renderer>().enabled);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void D3_OnlyANewlyUnlockedFireBecomesTheSelectedMagic()
	{
		Boot();
		// Unlocking Ice changes no selection. Unlocking Fire selects it only the first time, so a
		// second unlock keeps Ice selected.
		Magic.UnlockMagic(MAGIC_TYPE.Ice);
		Assert.False(Skills.IsSkillLocked(LEVELABLE_ATTRIBUTE.Ice));
		Assert.Equal(MAGIC_TYPE.Neutral, Magic.CurrentSelectedMagic);

		Magic.UnlockMagic(MAGIC_TYPE.Fire);
		Assert.Equal(MAGIC_TYPE.Fire, Magic.CurrentSelectedMagic);
		Magic.CurrentSelectedMagic = MAGIC_TYPE.Ice;
		Magic.UnlockMagic(MAGIC_TYPE.Fire);
		Assert.Equal(MAGIC_TYPE.Ice, Magic.CurrentSelectedMagic);
	}

	[Fact]
	public void D4_TheSelectedMagicColoursAndBouncesTheMagicCirclePlaysItsSoundAndIsSaved()
	{
		Fill = content =>
		{
			// The circle starts at orthographicSize 2. The bounce is measured against that size.
			Projector projector = BOOT.Node(content, "MagicCircle", typeof(Projector)).GetComponent<Projector>();
			projector.material = new Material(Shader.Find("Projector"));
			projector.orthographicSize = 2f;
			projector.gameObject.AddComponent<PLAYER_PROJECTOR>();
		};
		Play();
		Projector circle = Find("CONTENT/MagicCircle").GetComponent<Projector>();
		Press(KeyCode.Space);
		Assert.True(circle.enabled);
		// At boot the selection is Neutral, which the circle shows in black.
		Assert.Equal(Color.black, circle.material.color);

		Magic.UnlockMagic(MAGIC_TYPE.Ice);
		Type("ice");

		Assert.Equal(Color.blue, circle.material.color);
		Assert.Contains(FMOD_StudioSystem.instance.OneShots, shot => shot.path == "event:/Sfx/Typing/SwitchtoIce");
		Assert.Equal(MAGIC_TYPE.Ice, ES2.Load<MAGIC_TYPE>("magic_manager.bin?tag=CurrentSelectedMagic"));
		Run(0.5f);
		// Half a second after the switch the circle is near 3, compared to one decimal place. By
		// 1.6 s it is back to exactly 2.
		Assert.Equal(3f, circle.orthographicSize, 1);
		Run(1.1f);
		Assert.Equal(2f, circle.orthographicSize);
	}

	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void D4_TenMagicSwitchesInCombatUnlockTheirAchievement(bool in_combat)
	{
		Play();
		// Fire is unlocked last, so it is selected, and the first "ice" already counts as a
		// switch. The ten names alternate, making ten switches.
		Magic.UnlockMagic(MAGIC_TYPE.Fire);
		Magic.UnlockMagic(MAGIC_TYPE.Ice);
		if (in_combat)
		{
			GAMEOBJECT_MANAGER.TypingManager.ToggleCombatMode(true);
		}

		for (int i = 0; i < 10; i++)
		{
			Type(i % 2 == 0 ? "ice" : "fire");
		}

		Assert.Equal(in_combat, Achieved("switch_magic_combat_10"));
	}

	[Fact]
	public void D4_ALockedMagicsNameSelectsNothingAndAMagicsWordIsTypedOnceItIsSelected()
	{
		Play(0f);
		Enemies[0].MagicType = MAGIC_TYPE.Ice;
		Magic.UnlockMagic(MAGIC_TYPE.Ice);
		Press(KeyCode.Space);
		// Wind is still locked, so its name selects nothing and Neutral stays.
		Type("wind");
		Assert.Equal(MAGIC_TYPE.Neutral, Magic.CurrentSelectedMagic);

		// One string selects Ice and then types the ice enemy's word, which kills it once the
		// spell lands.
		Type("ice" + Enemies[0].GetCurrentText());
		Run(3f);

		Assert.Equal(MAGIC_TYPE.Ice, Magic.CurrentSelectedMagic);
		Assert.Equal(1, Killed);
	}

	[Fact]
	public void D4_AMagicsNameTypedOnTheSkillCanvasLevelsItUpWithoutSelectingIt()
	{
		Play();
		Magic.UnlockMagic(MAGIC_TYPE.Ice);
		// Leveling the hero grants points, and Escape opens the skill canvas, which is given 0.5 s
		// to appear.
		Game.LevelHeroUp();
		Press(KeyCode.Escape);
		Run(0.5f);

		Type("ice");

		// On the skill canvas the name spends a point on Ice instead of selecting it.
		Assert.Equal(1, Skills.GetSkillLevel(LEVELABLE_ATTRIBUTE.Ice));
		Assert.Equal(MAGIC_TYPE.Neutral, Magic.CurrentSelectedMagic);
	}

	static Transform SkillCanvas
	{
		get { return Find("/main_parent/HUDManager/SkillCanvas").transform; }
	}

	[Fact]
	public void D5_TypingASkillEntrySpendsAPointOnItsSkill()
	{
		Play();
		Game.LevelHeroUp();
		Press(KeyCode.Escape);
		Run(0.5f);
		Transform velocity = SkillCanvas.Find("Velocity");
		TextMeshProUGUI points = SkillCanvas.Find("AttributePointsBkg/AttributePointsValue").GetComponent<TextMeshProUGUI>();
		// One level-up shows two points. Agility's entry is shown, while Fire's stays hidden until
		// Fire is unlocked.
		Assert.Equal("2", points.text);
		Assert.True(SkillCanvas.Find("Agility").gameObject.activeSelf);
		Assert.False(SkillCanvas.Find("Fire").gameObject.activeSelf);

		Type("velocity");

		Assert.Equal(1, Skills.GetSkillLevel(LEVELABLE_ATTRIBUTE.Velocity));
		Assert.Equal("1", points.text);
		// After one point the first container is filled, the second is empty and the third is
		// hidden.
		Assert.True(velocity.Find("Velocity_Container0/filled").gameObject.activeSelf);
		Assert.False(velocity.Find("Velocity_Container1/filled").gameObject.activeSelf);
		Assert.False(velocity.Find("Velocity_Container2").gameObject.activeSelf);
		Assert.Equal("You walk faster.", velocity.Find("DescriptionTemplate").GetComponent<TextMeshProUGUI>().text);
		// The level array and the remaining point count are both saved.
		Assert.Equal(1, ES2.LoadArray<int>("skill_manager.bin?tag=SkillLevelArray")[(int)LEVELABLE_ATTRIBUTE.Velocity]);
		Assert.Equal(1, ES2.Load<int>("skill_manager.bin?tag=UnassignedSkillPointCount"));
		GAMEOBJECT_MANAGER.MagicManager.UnlockMagic(MAGIC_TYPE.Fire);
		Assert.True(SkillCanvas.Find("Fire").gameObject.activeSelf);
		Assert.Empty(Engine.Exceptions);
	}

	// Agility stops at its maximum (1) with a point left; knowledge at 2 when the points run out.
	[Theory]
	[InlineData("agility", 1, 1)]
	[InlineData("knowledge", 2, 0)]
	public void D5_AnEntryIsNeitherTypedNorClickedAtTheMaximumOrWithoutPoints(string entry, int level, int points_left)
	{
		Play();
		Game.LevelHeroUp();
		Press(KeyCode.Escape);
		Run(0.5f);

		Type(entry);
		Type(entry);
		Type(entry);
		// The canvas child name is the entry with its first letter capitalised. The click is the
		// last attempt after three typed ones.
		SkillCanvas.Find(char.ToUpper(entry[0]) + entry.Substring(1)).GetComponent<UnityEngine.UI.Button>().onClick.Invoke();

		// The parse ignores case, so the lower-case entry matches its attribute.
		LEVELABLE_ATTRIBUTE attribute = (LEVELABLE_ATTRIBUTE)Enum.Parse(typeof(LEVELABLE_ATTRIBUTE), entry, true);
		Assert.Equal(level, Skills.GetSkillLevel(attribute));
		Assert.Equal(points_left, Skills.GetUnassignedSkillPointCount());
	}

	[Theory]
	[InlineData("Velocity Agility", "all_speed_upgrades")]
	[InlineData("Fire Ice Lightning Wind Knockback", "all_fight_upgrades")]
	[InlineData("Velocity Agility Intensity Precision Fire Ice Lightning Wind Knowledge Instinct Knockback Teleport", "all_upgrades")]
	public void D5_MaxingTheSpeedTheFightOrAllSkillsUnlocksItsAchievement(string skills, string achievement)
	{
		Boot();
		foreach (string skill in skills.Split(' '))
		{
			LEVELABLE_ATTRIBUTE attribute = (LEVELABLE_ATTRIBUTE)Enum.Parse(typeof(LEVELABLE_ATTRIBUTE), skill);
			// Before every level step the achievement must still be missing, so it can only unlock
			// with the last level. all_upgrades leaves all three achievements set, while each
			// other case sets only its own.
			while (Skills.GetSkillLevel(attribute) < Skills.GetMaximumLevel(attribute))
			{
				Assert.False(Achieved(achievement));
				Skills.LevelSkillUp(attribute, true);
			}
		}

		Assert.True(Achieved(achievement));
		Assert.Equal(achievement == "all_upgrades" ? 3 : 1, new[] { "all_speed_upgrades", "all_fight_upgrades", "all_upgrades" }.Count(Achieved));
	}

	[Fact]
	public void D6_TheHeroFileGivesTheSkillTablesTheirLocksAndTheInspirationSteps()
	{
		Boot();

		// Maximum levels for all twelve attributes by index. At boot only index 0 is unlocked.
		Assert.Equal(new[] { 2, 1, 1, 1, 2, 2, 1, 1, 3, 1, 1, 1 }, Enumerable.Range(0, 12).Select(i => Skills.GetMaximumLevel((LEVELABLE_ATTRIBUTE)i)));
		Assert.Equal(new[] { false, true, true, true, true, true, true, true, true, true, true, true }, Enumerable.Range(0, 12).Select(i => Skills.IsSkillLocked(i)));
		Assert.Equal(1.25f, Skills.GetAgility());
		Assert.Equal(2f, Skills.GetFireBurnTime());
		Assert.Equal(1, Skills.GetLightningJumpCount());
		Assert.Equal(0, Skills.GetKnowledgeLevel());
		Assert.False(Skills.HasInstinct() || Skills.HasKnockback() || Skills.HasTeleport());
		Assert.Equal(6f, Skills.GetMaximumSpeed(false));
		Assert.Equal("skill_velocity_0", Skills.GetSkillDescriptionLocalization(LEVELABLE_ATTRIBUTE.Velocity));
		Assert.Null(Skills.GetSkillDescriptionLocalization(LEVELABLE_ATTRIBUTE.Fire));
		Assert.Equal(100, Game.GetInspirationRequiredForLevelUp());

		Game.LevelHeroUp();
		// One level-up unlocks Agility but not Instinct.
		Assert.False(Skills.IsSkillLocked(LEVELABLE_ATTRIBUTE.Agility));
		Assert.True(Skills.IsSkillLocked(LEVELABLE_ATTRIBUTE.Instinct));
		// Inspiration requirements are checked at boot, after one level-up and after six.
		Assert.Equal(100, Game.GetInspirationRequiredForCurrentLevel());
		Assert.Equal(300, Game.GetInspirationRequiredForLevelUp());
		for (int i = 0; i < 5; i++)
		{
			Game.LevelHeroUp();
		}
		Assert.Equal(600, Game.GetInspirationRequiredForCurrentLevel());
		Assert.Equal(1000, Game.GetInspirationRequiredForLevelUp());
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void D6_TheSkillValuesStopAtTheLastEntryWhichArenaModeGives(bool arena)
	{
		Boot();
		Game.GameIsInArenaMode = arena;
		// The non-arena case sets every level one past its maximum, and the arena case sets none.
		// Both must read the last table entries.
		for (int i = 0; !arena && i < 12; i++)
		{
			Skills.SetSkillLevel((LEVELABLE_ATTRIBUTE)i, Skills.GetMaximumLevel((LEVELABLE_ATTRIBUTE)i) + 1, true);
		}

		Assert.Equal(1.5f, Skills.GetAgility());
		Assert.Equal(1.5f, Skills.GetIntensity());
		Assert.Equal(1.5f, Skills.GetPrecision());
		Assert.Equal(4f, Skills.GetFireBurnTime());
		Assert.Equal(4f, Skills.GetIceFreezingTime());
		Assert.Equal(2f, Skills.GetWindScale());
		Assert.Equal(2, Skills.GetLightningJumpCount());
		Assert.Equal(3, Skills.GetKnowledgeLevel());
		Assert.True(Skills.HasKnockback());
		// Only arena mode makes Wind available; raising levels alone does not.
		Assert.Equal(arena, Magic.IsMagicAvailable(MAGIC_TYPE.Wind));
	}

	// Interests ahead on the left (near) and on the right (far), the near one as the case says; the trail flies a short way.
	[Theory]
	[InlineData("", "near")]
	[InlineData("no instinct", "none")]
	[InlineData("hidden", "far")]
	[InlineData("inactive", "far")]
	[InlineData("dungeon", "far")]
	[InlineData("dungeon completed", "near")]
	public void D7_TypingModeSendsTheInstinctTrailToTheNearestRevealedActiveAllowedInterest(string near_case, string expected)
	{
		Fill = content =>
		{
			// The near word sits at x -8 and the far one at x 25. "hidden" puts the near word
			// outside the start zone, and the dungeon cases make it require the fire cave to be
			// completed.
			INTERACTABLE_REPEATING_PATTERN near = Word(near_case == "hidden" ? content : Zone(content), "near", new Vector3(-8f, 0f, 8f));
			near.gameObject.AddComponent<PLAYER_INTEREST>().RequiredDungeonCompletion = near_case.StartsWith("dungeon") ? COMPLETABLE_DUNGEON.FireCave : COMPLETABLE_DUNGEON.None;
			Word(Zone(content), "far", new Vector3(25f, 0f, 25f)).gameObject.AddComponent<PLAYER_INTEREST>();
		};
		Play();
		if (near_case != "no instinct")
		{
			// Instinct level 1 is what lets a trail spawn at all. "no instinct" skips it and
			// expects no trail.
			Skills.SetSkillLevel(LEVELABLE_ATTRIBUTE.Instinct, 1, true);
		}
		if (near_case == "inactive")
		{
			Find("CONTENT").GetComponentsInChildren<PLAYER_INTEREST>().First(interest => interest.name == "near").ItIsActive = false;
		}
		if (near_case == "dungeon completed")
		{
			GAMEOBJECT_MANAGER.ProfileManager.CompleteDungeon(COMPLETABLE_DUNGEON.FireCave);
		}

		Press(KeyCode.Space);
		Run(3f);

		PLAYER_INSTINCT_TRAIL trail = Find("CONTENT").GetComponentInChildren<PLAYER_INSTINCT_TRAIL>();
		Assert.Equal(expected == "none", trail == null);
		if (trail != null)
		{
			// An x below -3 means the trail headed for the near word, and above 3 for the far one.
			Assert.True(expected == "near" ? trail.transform.position.x < -3f : trail.transform.position.x > 3f);
		}
	}

	[Fact]
	public void D7_TheInstinctTrailFliesThroughEachCornerOfALongPath()
	{
		Boot();
		PLAYER_INSTINCT_TRAIL trail = new GameObject("WorldDirection").AddComponent<PLAYER_INSTINCT_TRAIL>();
		// Zero distortion and a speed of 40 keep the flight straight between corners within the
		// 120 recorded frames.
		trail.SplineDistortion = 0f;
		trail.Speed = 40f;
		// The zig-zag corners run from (0,0,0) through (5,0,5) and (10,0,0) up to (25,0,5). The
		// trail starts one unit above corner 1.
		List<Vector3> corners = Enumerable.Range(0, 6).Select(i => new Vector3(i * 5f, 0f, i % 2 * 5f)).ToList();
		trail.transform.position = corners[1] + Vector3.up;
		trail.Activate(corners);
		List<Vector3> flight = new List<Vector3>();
		for (int frame = 0; frame < 120; frame++)
		{
			Engine.Frame(BOOT.FrameTime);
			flight.Add(trail.transform.position);
		}

		// Corners 2, 3 and 4, raised by one unit, must each come within 0.5 of some recorded
		// position.
		Assert.All(corners.GetRange(2, 3), corner => Assert.InRange(flight.Min(position => Vector3.Distance(position, corner + Vector3.up)), 0f, 0.5f));
	}
}
