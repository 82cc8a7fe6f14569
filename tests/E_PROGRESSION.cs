// Jobs E1-E6: inspiration points and the HUD gauge, hero levels, adaptive difficulty, statistics with Steam, collectible
// fragments, completed dungeons and tutorial. Typed words go to a torch of the level; a won combat, an arena enemy's defeat
// and a death in combat are raised through the static events the combat classes raise (combats are out of these jobs).
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Each test boots the game with BuildLevel as the scene builder and loads a scene. It then drives
/// points, typing or combat events through the helpers below, and checks the managers, HUD objects,
/// ES2 save tags and Steam stats.
/// </summary>
public class E_PROGRESSION : GAME_TEST
{
	/// <summary>
	/// Number of words the torch asks for. BuildLevel reads it while scenes are built, so a test
	/// that needs more words sets it before calling Boot, as the mistype test does with 10.
	/// </summary>
	int TorchWords = 1;

	/// <summary>
	/// Read from GAMEOBJECT_MANAGER on each access rather than cached, so after a second Boot these
	/// getters return whatever manager is current at that moment.
	/// </summary>
	static SCORE_MANAGER Score
	{
		get { return GAMEOBJECT_MANAGER.ScoreManager; }
	}

	static DIFFICULTY_MANAGER Difficulty
	{
		get { return GAMEOBJECT_MANAGER.DifficultyManager; }
	}

	static STATISTICS_MANAGER Stats
	{
		get { return GAMEOBJECT_MANAGER.StatisticsManager; }
	}

	// A level: a torch lit by typing its words (40 points), the rewards of these jobs, and in the hub the fire cave's tile.
	void BuildLevel(string scene_name, GameObject content)
	{
		// The main menu gets no torch, rewards or tile; every other scene gets the same torch and
		// rewards.
		if (scene_name == "Scene_main_menu")
		{
			return;
		}
		GameObject torch = BOOT.Node(content, "Torch");
		torch.transform.position = new Vector3(0f, 0f, 8f);
		BOOT.Node(torch, "Fire", typeof(ParticleSystem), typeof(Light));
		INTERACTABLE_EXTINGUISHABLE_TORCH text = torch.AddComponent<INTERACTABLE_EXTINGUISHABLE_TORCH>();
		text.TextTemplate = BOOT.Node(torch, "Word", typeof(TextMeshPro), typeof(MeshRenderer)).GetComponent<TextMeshPro>();
		text.ObjectToSpawnFullName = "";
		text.DictionaryCategory = "easy";
		// One finished torch adds 40 points. In E1, 40 from the typed word plus the 30 from
		// GivePoints gives the asserted 70.
		text.PointsOnDeath = 40;
		text.WordCount = TorchWords;

		// One node holds one reward of each kind, which Reward<T> finds again under
		// CONTENT/Rewards. The achievement name set here is the one E4 expects in Steam and in the
		// saved set.
		BOOT.Node(content, "Rewards", typeof(REWARD_POINT), typeof(REWARD_DIFFICULTY), typeof(REWARD_ACHIEVEMENT_UNLOCKED), typeof(REWARD_COLLECTIBLE),
			typeof(REWARD_DUNGEON_COMPLETED), typeof(REWARD_TUTORIAL_COMPLETED)).GetComponent<REWARD_ACHIEVEMENT_UNLOCKED>().AchievementName = "first_light";
		// A second point reward, gated on the fire cave. E6 checks that it adds nothing before
		// that dungeon is completed and adds its 5 points after.
		GameObject gate = BOOT.Node(content, "Gate", typeof(REWARD_POINT));
		gate.GetComponent<REWARD_POINT>().RequiredDungeonCompletion = COMPLETABLE_DUNGEON.FireCave;
		gate.GetComponent<REWARD_POINT>().RewardAmount = 5;
		// Only the hub gets the fire cave's tile, whose icon sprite and interest E6 checks.
		if (scene_name == "Scene_Hub")
		{
			GameObject tile = BOOT.Node(content, "Tile_Fire", typeof(PLAYER_INTEREST));
			BOOT.Node(tile, "MapIcon_chapter", typeof(SpriteRenderer));
			tile.AddComponent<TILE_DUNGEON>().Dungeon = COMPLETABLE_DUNGEON.FireCave;
		}
	}

	/// <summary>
	/// Returns the component on the shared Rewards node. Unity's GetComponent gives null for a kind
	/// that was not added, so only the six kinds added in BuildLevel can be used here.
	/// </summary>
	static T Reward<T>() where T : REWARD
	{
		return Find("CONTENT/Rewards").GetComponent<T>();
	}

	/// <summary>
	/// Sets the amount on the shared point reward, then activates it with false, the value the
	/// reload rows of the theories pass as true. Zero is still an activation, which E2 uses to let
	/// deferred level-ups fire one per call.
	/// </summary>
	static void GivePoints(int points)
	{
		Reward<REWARD_POINT>().RewardAmount = points;
		Reward<REWARD_POINT>().Activate(false);
	}

	static GameObject Hud(string path)
	{
		return Find("/main_parent/HUDManager/HudCanvas/" + path);
	}

	// The torch's tile has appeared; the player switches to writing (the prepared spell and word effects are blank prefabs).
	static INTERACTABLE_EXTINGUISHABLE_TORCH StartWriting()
	{
		// When writing starts, the spell-prepare and word effects are loaded by resource path, so
		// blank prefabs are registered under those paths first.
		Engine.RegisterResource("Effects/fx_prepare_none", BOOT.Node(null, "fx_prepare_none", typeof(ParticleSystem), typeof(EFFECT_SPELL)));
		foreach (string effect in new string[] { "piou", "piou2", "piou3", "piou4" })
		{
			Engine.RegisterResource("Effects/" + effect, BOOT.Node(null, effect, typeof(ParticleSystem)));
		}
		INTERACTABLE_EXTINGUISHABLE_TORCH torch = Find("CONTENT/Torch").GetComponent<INTERACTABLE_EXTINGUISHABLE_TORCH>();
		// Marking the torch revealed lets Space switch the player into writing on it.
		torch.ItIsRevealed = true;
		Press(KeyCode.Space);
		return torch;
	}

	// What a won combat, an arena enemy's defeat or a death in combat raises.
	static void Raise(Type combat_class, string event_name)
	{
		((Delegate)combat_class.GetField(event_name, BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).DynamicInvoke();
	}

	[Fact]
	public void E1_TypedWordAndPointRewardFillTheGaugeAndPointsText()
	{
		Boot(BuildLevel);
		LoadScene("Scene_Hub");
		INTERACTABLE_EXTINGUISHABLE_TORCH torch = StartWriting();

		// Typing the whole word finishes the torch and adds its 40 points before the reward adds
		// 30.
		Type(torch.GetCurrentText());
		GivePoints(30);

		Assert.Equal(70f, Score.InspirationPointGlobal);
		Assert.Equal("70", Hud("PointsInfoDisplay/Text").GetComponent<TextMeshProUGUI>().text);
		Assert.Equal("100", Hud("PointsRequiredInfoDisplay/Text").GetComponent<TextMeshProUGUI>().text);
		// One second in, the experience bar is still about zero; the bar moves toward the new
		// value over time rather than jumping to it.
		Run(1f);
		Assert.InRange(Hud("InfoDisplay/points_gauge/experience_points").GetComponent<Image>().fillAmount, -0.01f, 0.01f);
		Run(6f);
		// After seven seconds in all, both bars and the talk effect's bar show 70 / 100 = 0.7, and
		// the score is already in the save file.
		Assert.Equal(0.7f, Hud("InfoDisplay/points_gauge/gained_points").GetComponent<Image>().fillAmount, 3);
		Assert.Equal(0.7f, Hud("InfoDisplay/points_gauge/experience_points").GetComponent<Image>().fillAmount, 3);
		Assert.Equal(0.7f, TalkFXHelper.XpBarFillAmount, 3);
		Assert.Equal(70f, ES2.Load<float>("score_manager.bin?tag=InspirationPointGlobal"));
		// 70 is below the 100 needed for level one, so no level is gained.
		Assert.Equal(0, Game.GetHeroLevel());
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void E1_InTheArenaPointsGoToTheArenaScoreUntilRespawnAndGiveNoLevel()
	{
		Boot(BuildLevel);
		LoadScene("Scene_Hub");
		// In arena mode the points go to a separate arena score, and a won combat does not turn it
		// into levels.
		Game.GameIsInArenaMode = true;

		GivePoints(150);
		Raise(typeof(COMBAT_TRIGGER), "OnCombatWon");

		Assert.Equal(150f, Score.InspirationPointArena);
		Assert.Equal(0f, Score.InspirationPointGlobal);
		Assert.Equal(0, Game.GetHeroLevel());
		// Respawning clears the arena score and leaves 150 as the saved arena high score.
		Player.GetComponent<PLAYER_MOVEMENT>().Respawn();
		Assert.Equal(0f, Score.InspirationPointArena);
		Assert.Equal(150f, ES2.Load<float>("score_manager.bin?tag=InspirationPointArenaHighScore"));
	}

	[Fact]
	public void E2_EnoughPointsRaiseTheHeroLevelWithSkillPointsPopUpAndUnlocks()
	{
		Boot(BuildLevel);
		LoadScene("Scene_Hub");
		SKILL_MANAGER skills = GAMEOBJECT_MANAGER.SkillManager;
		Assert.True(skills.IsSkillLocked(LEVELABLE_ATTRIBUTE.Agility));

		// 150 passes the threshold of 100: the hero reaches level one with two skill points, and
		// the next threshold shown is 300.
		GivePoints(150);

		Assert.Equal(1, Game.GetHeroLevel());
		Assert.True(Hud("LevelUp_InfoPopUp_parent/LevelUp_InfoPopUp").GetComponent<Animation>().IsPlaying("level_up"));
		Assert.Equal(2, skills.GetUnassignedSkillPointCount());
		Assert.Equal("300", Hud("PointsRequiredInfoDisplay/Text").GetComponent<TextMeshProUGUI>().text);
		Assert.Equal(1, ES2.Load<int>("game_controller.bin?tag=HeroLevel"));
		Assert.Equal(2, ES2.Load<int>("skill_manager.bin?tag=UnassignedSkillPointCount"));
		// Escape opens the skill canvas, which shows Agility but not Instinct after the first
		// level.
		Press(KeyCode.Escape);
		Run(0.5f);
		Assert.NotNull(Find("/main_parent/HUDManager/SkillCanvas/Agility"));
		Assert.Null(Find("/main_parent/HUDManager/SkillCanvas/Instinct"));
		Press(KeyCode.Escape);
		Run(6f);
		// The gauge counts from the previous threshold: (150 - 100) / (300 - 100) = 0.25.
		Assert.Equal(0.25f, Hud("InfoDisplay/points_gauge/gained_points").GetComponent<Image>().fillAmount, 3);
		Assert.Equal(0.25f, Hud("InfoDisplay/points_gauge/experience_points").GetComponent<Image>().fillAmount, 3);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void E2_SkillValuesLoadUnderACommaDecimalLocale()
	{
		// Boot runs under a culture whose decimal separator is a comma; the agility value must
		// still load as 1.25 with no exception.
		UnderCommaDecimalCulture(() => Boot());
		Assert.Equal(1.25f, GAMEOBJECT_MANAGER.SkillManager.GetAgility());
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void E2_InCombatPointsWaitForTheWonCombatAndEachEventGivesOneLevel()
	{
		Boot(BuildLevel);
		LoadScene("Scene_Hub");
		// Starting combat holds back level-ups: the points are counted, but the level stays 0
		// until a won combat.
		Player.GetComponent<PLAYER_MOVEMENT>().StartCombat(Vector3.zero);

		GivePoints(350);
		Assert.Equal(0, Game.GetHeroLevel());
		GAMEOBJECT_MANAGER.TypingManager.ToggleCombatMode(false);
		// Although 350 passes both 100 and 300, each event grants at most one level, and the won
		// combat gives only level one.
		Raise(typeof(COMBAT_TRIGGER), "OnCombatWon");
		Assert.Equal(1, Game.GetHeroLevel());

		// A zero-point activation lets the second deferred level fire. A further one gives
		// nothing, leaving 4 skill points for two levels.
		GivePoints(0);
		Assert.Equal(2, Game.GetHeroLevel());
		GivePoints(0);
		Assert.Equal(2, Game.GetHeroLevel());
		Assert.Equal(4, GAMEOBJECT_MANAGER.SkillManager.GetUnassignedSkillPointCount());
	}

	[Fact]
	public void E3_WonCombatsDefeatedEnemiesAndDeathsMoveTheSavedDifficulty()
	{
		Boot(BuildLevel);
		LoadScene("Scene_Hub");

		// Together these two events raise the level to 6. The death below takes it to 1, and both
		// the live value and the float save tag follow.
		Raise(typeof(COMBAT_TRIGGER), "OnCombatWon");
		Raise(typeof(COMBAT_ARENA), "OnEnemyDefeated");
		Assert.Equal(6f, Difficulty.CurrentDifficultyLevel);
		Player.GetComponent<PLAYER_MOVEMENT>().Kill(Vector3.zero);

		Assert.Equal(1f, Difficulty.CurrentDifficultyLevel);
		Assert.Equal(1f, ES2.Load<float>("difficulty_manager.bin?tag=CurrentDifficultyLevel_float"));
		// At level 1 the combat event time scaling is still exactly 1.
		Assert.Equal(1f, Difficulty.GetCombatEventTimeScaling());
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void E3_TenMistypesLowerAndTwentyFiveCorrectLettersRaiseTheDifficulty()
	{
		// More words let the loop below keep typing whole words until it reaches 25 letters.
		TorchWords = 10;
		Boot(BuildLevel);
		LoadScene("Scene_Hub");
		INTERACTABLE_EXTINGUISHABLE_TORCH torch = StartWriting();

		// Each pass types the correct first letter, then a wrong z, and erases it; ten such misses
		// lower the level from 0 to -1.
		for (int i = 0; i < 10; i++)
		{
			Type(torch.GetCurrentText().Substring(0, 1) + "z");
			Press(KeyCode.Backspace);
		}
		Assert.Equal(-1f, Difficulty.CurrentDifficultyLevel);
		int letters = 0;
		// Whole words are typed until at least 25 correct letters are counted. For example,
		// 6-letter words need five passes (6, 12, 18, 24, 30), which brings the level back to 0.
		while (letters < 25)
		{
			letters += torch.GetCurrentText().Length;
			Type(torch.GetCurrentText());
		}

		Assert.Equal(0f, Difficulty.CurrentDifficultyLevel);
		Assert.Equal(10, Stats.TotalMissedKey);
	}

	/// <summary>
	/// Rows: +500 is clamped to 100 and -500 to -80. A change made in the arena, or through a
	/// reload activation, leaves the level at 0.
	/// </summary>
	[Theory]
	[InlineData(500f, false, false, 100f)]
	[InlineData(-500f, false, false, -80f)]
	[InlineData(5f, true, false, 0f)]
	[InlineData(5f, false, true, 0f)]
	public void E3_RewardDifficultyIsClampedAndIgnoredInArenaOrAfterReload(float change, bool arena, bool after_reload, float expected)
	{
		Boot(BuildLevel);
		LoadScene("Scene_Hub");
		Game.GameIsInArenaMode = arena;

		Reward<REWARD_DIFFICULTY>().DifficultyChange = change;
		Reward<REWARD_DIFFICULTY>().Activate(after_reload);

		Assert.Equal(expected, Difficulty.CurrentDifficultyLevel);
	}

	/// <summary>
	/// Rows: a saved float level of 20 at 5 characters per second; the same level with a typing
	/// speed of 0, where all three scalings stay at 1; and a legacy int save of -80 at 5 characters
	/// per second.
	/// </summary>
	[Theory]
	[InlineData(20f, false, 5, 10f, 13f, 1.4f)]
	[InlineData(20f, false, 0, 1f, 1f, 1f)]
	[InlineData(-80f, true, 5, 0.94f, 0.92f, 0.97f)]
	public void E3_ScalingsFollowTheSavedOrLegacyLevelAndTypingSpeed(float level, bool legacy, int characters_per_second, float event_scaling, float sequence_scaling, float speed_scaling)
	{
		Boot();
		// Deleting the difficulty file first means only the tag written next exists, so the legacy
		// row loads with just the int tag.
		File.Delete(Path.Combine(SaveFolder, "difficulty_manager.bin"));
		if (legacy)
		{
			ES2.Save((int)level, "difficulty_manager.bin?tag=CurrentDifficultyLevel");
		}
		else
		{
			ES2.Save(level, "difficulty_manager.bin?tag=CurrentDifficultyLevel_float");
		}
		// Sixty one-second samples at the same speed give the typing speed that the scalings read;
		// the second Boot loads these files.
		ES2.Save(Enumerable.Repeat(characters_per_second, 60).ToArray(), "stat_manager.bin?tag=CharacterPerSecondArray");
		Boot();

		Assert.Equal(event_scaling, Difficulty.GetCombatEventTimeScaling(), 4);
		Assert.Equal(sequence_scaling, Difficulty.GetCombatSequenceTimeScaling(), 4);
		Assert.Equal(speed_scaling, Difficulty.GetEnemySpeedScaling(), 4);
	}

	/// <summary>
	/// Rows: the Easy, Medium and Hard presets give levels -10, 0 and 20.
	/// </summary>
	[Theory]
	[InlineData(DIFFICULTY_PRESET.Easy, -10f)]
	[InlineData(DIFFICULTY_PRESET.Medium, 0f)]
	[InlineData(DIFFICULTY_PRESET.Hard, 20f)]
	public void E3_WithoutAdaptiveDifficultyThePresetGivesTheLevel(DIFFICULTY_PRESET preset, float expected)
	{
		Boot();
		// A level of -40 is saved and loaded. Turning adaptive difficulty off then makes the
		// preset's level replace it and sets enemy speed scaling back to 1.
		ES2.Save(-40f, "difficulty_manager.bin?tag=CurrentDifficultyLevel_float");
		Boot();
		GAMEOBJECT_MANAGER.ProfileManager.GetCurrentProfile().AdaptiveDifficultyEnabled = false;
		GAMEOBJECT_MANAGER.ProfileManager.GetCurrentProfile().DifficultyPreset = preset;

		Assert.Equal(expected, Difficulty.CurrentDifficultyLevel);
		Assert.Equal(1f, Difficulty.GetEnemySpeedScaling());
	}

	[Fact]
	public void E4_StatisticsCountTypingCombatsDeathsAndSendSteamStatsAndAchievementsOnce()
	{
		Boot(BuildLevel);
		LoadScene("Scene_Hub");
		Assert.True(Game.StatsReceived);
		INTERACTABLE_EXTINGUISHABLE_TORCH torch = StartWriting();
		string word = torch.GetCurrentText();

		// The leading z counts as one miss. The word after it is typed without error, so the
		// no-miss streak equals its length.
		Type("z" + word);
		Raise(typeof(COMBAT_TRIGGER), "OnCombatWon");
		// These two calls together leave one combat death and one overall death in the counts
		// asserted below.
		Raise(typeof(COMBAT_TRIGGER), "OnPlayerDeath");
		Player.GetComponent<PLAYER_MOVEMENT>().Kill(Vector3.zero);
		Reward<REWARD_ACHIEVEMENT_UNLOCKED>().Activate(false);

		// Order of the values: typed words, misses, characters typed, longest no-miss streak,
		// combats won, combat deaths, overall deaths.
		Assert.Equal(new int[] { 1, 1, word.Length, word.Length, 1, 1, 1 }, new int[] { Stats.TypedWordCount, Stats.TotalMissedKey,
			Stats.TotalTypedCharacterCount, Stats.HighestNoMissStreak, Stats.CombatWon, Stats.CombatPlayerDeathCount, Stats.OverallPlayerDeathCount });
		int typed_words, no_miss;
		bool achieved;
		Assert.True(SteamUserStats.GetStat("typed_words", out typed_words) && typed_words == 1);
		Assert.True(SteamUserStats.GetStat("highest_no_miss", out no_miss) && no_miss == word.Length);
		Assert.True(SteamUserStats.GetAchievement("first_light", out achieved));
		Assert.Equal(1, ES2.Load<int>("stat_manager.bin?tag=TypedWordCount"));
		Assert.Contains("first_light", ES2.LoadHashSet<string>("stat_manager.bin?tag=UnlockedAchievementArray"));

		// With Steam's local achievement list cleared, a second activation must not send the
		// achievement again, because the saved unlocked set already holds first_light.
		SteamStore.Achievements.Clear();
		Reward<REWARD_ACHIEVEMENT_UNLOCKED>().Activate(false);
		Assert.False(SteamUserStats.GetAchievement("first_light", out achieved));
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void E4_AResetStartsTheStatisticsAfresh()
	{
		Boot();
		Raise(typeof(COMBAT_TRIGGER), "OnCombatWon");
		Raise(typeof(COMBAT_TRIGGER), "OnPlayerDeath");

		GAMEOBJECT_MANAGER.ProfileManager.RemoveSave();

		Assert.Equal(new int[] { 0, 0 }, new int[] { Stats.CombatWon, Stats.CombatPlayerDeathCount });
		Assert.Empty(Engine.Exceptions);
	}

	/// <summary>
	/// Rows: 29 samples give 0. Thirty samples at 5 characters per second give 5 × 60 / 5 = 60
	/// words per minute. 300 fives followed by 100 twenties still give 60, so the twenties at the
	/// end of the array are not counted.
	/// </summary>
	[Theory]
	[InlineData(29, 0, 0f)]
	[InlineData(30, 0, 60f)]
	[InlineData(300, 100, 60f)]
	public void E4_WordsPerMinuteComeFromTheLatestSavedSecondsAndSetTheHighestWpm(int seconds, int older_seconds, float expected)
	{
		Boot();
		int[] samples = Enumerable.Repeat(5, seconds).Concat(Enumerable.Repeat(20, older_seconds)).ToArray();
		ES2.Save(samples, "stat_manager.bin?tag=CharacterPerSecondArray");
		Boot(BuildLevel);
		LoadScene("Scene_Hub");
		Assert.Equal(expected, Stats.GetWordsPerMinute(), 3);

		// Typing a word makes the statistics send highest_wpm, which carries the same value.
		Type(StartWriting().GetCurrentText());

		float highest_wpm;
		SteamUserStats.GetStat("highest_wpm", out highest_wpm);
		Assert.Equal(expected, highest_wpm, 3);
	}

	[Fact]
	public void E5_FragmentIsCountedShownAndSaved()
	{
		Boot(BuildLevel);
		COLLECTIBLE_MANAGER collectibles = GAMEOBJECT_MANAGER.CollectibleManager;
		LoadScene("Scene_Hub");

		Reward<REWARD_COLLECTIBLE>().Activate(false);
		// A short run lets the collectible pop-up's animation start.
		Run(0.1f);

		Assert.True(Hud("fire_tuto_image").activeSelf);
		Assert.Equal(1, collectibles.GetUnlockedCollectibleCount());
		Assert.True(Hud("Collectible_InfoPopUp_parent/Collectible_InfoPopUp").GetComponent<Animation>().IsPlaying("level_up"));
		// The pop-up reads found over the scene's image count, here 1 / 1.
		Assert.Equal("1 / 1", Hud("Collectible_InfoPopUp_parent/Collectible_InfoPopUp/Text_collectible_nbr").GetComponent<TextMeshProUGUI>().text);
		// The per-scene count is saved under the scene name in lowercase.
		Assert.Equal(1, ES2.LoadDictionary<string, int>("collectible_manager.bin?tag=CollectibleUnlockedPerSceneArray")["scene_hub"]);
		int found;
		Assert.True(SteamUserStats.GetStat("fragment_found", out found) && found == 1);
		// Escape opens the collectibles canvas, and a second Escape closes it.
		Press(KeyCode.Escape);
		Run(0.5f);
		Assert.NotNull(Find("/main_parent/HUDManager/CollectiblesCanvas"));
		Press(KeyCode.Escape);

		// Ten seconds later the pop-up is playing its hide animation and the new-unlock flag is
		// cleared.
		Run(10f);
		Assert.True(Hud("Collectible_InfoPopUp_parent/Collectible_InfoPopUp").GetComponent<Animation>().IsPlaying("hide_notif"));
		Assert.False(collectibles.ItHasNewUnlock);
		Assert.Empty(Engine.Exceptions);
	}

	/// <summary>
	/// Rows: a second activation stops at the scene's single image, and a reload activation counts
	/// nothing. Steam's fragment_found matches the count in both rows.
	/// </summary>
	[Theory]
	[InlineData(2, false, 1)]
	[InlineData(1, true, 0)]
	public void E5_FragmentsStopAtTheSceneImageCountAndNotAfterReload(int activations, bool after_reload, int expected)
	{
		Boot(BuildLevel);
		COLLECTIBLE_MANAGER collectibles = GAMEOBJECT_MANAGER.CollectibleManager;
		LoadScene("Scene_Hub");

		for (int i = 0; i < activations; i++)
		{
			Reward<REWARD_COLLECTIBLE>().Activate(after_reload);
		}

		Assert.Equal(expected, collectibles.GetUnlockedCollectibleCount("Scene_Hub"));
		int found;
		SteamUserStats.GetStat("fragment_found", out found);
		Assert.Equal(expected, found);
	}

	[Fact]
	public void E6_CompletedDungeonIsSavedAndItsTileIconInterestAndGatesFollow()
	{
		Boot(BuildLevel);
		LoadScene("Scene_Hub");
		// Before the fire cave is completed, the gated reward adds nothing and the tile shows no
		// icon sprite.
		Find("CONTENT/Gate").GetComponent<REWARD_POINT>().Activate(false);
		Assert.Null(Find("CONTENT/Tile_Fire").transform.Find("MapIcon_chapter").GetComponent<SpriteRenderer>().sprite);
		LoadScene("Scene_Dungeon_Fire");

		// The dungeon's own reward marks its completion, stored in the profile's
		// DungeonCompletionArray at the enum's index.
		Reward<REWARD_DUNGEON_COMPLETED>().CompletedDungeon = COMPLETABLE_DUNGEON.FireCave;
		Reward<REWARD_DUNGEON_COMPLETED>().Activate(false);
		LoadScene("Scene_Hub");

		Assert.True(ES2.LoadList<PLAYER_PREFERENCE>("profiles.bin?tag=PlayerProfileArray")[0].DungeonCompletionArray[(int)COMPLETABLE_DUNGEON.FireCave]);
		Assert.Equal("ICN_map_fire_big_done", Find("CONTENT/Tile_Fire").transform.Find("MapIcon_chapter").GetComponent<SpriteRenderer>().sprite.name);
		// A completed dungeon's tile no longer draws the player's interest.
		Assert.False(Find("CONTENT/Tile_Fire").GetComponent<PLAYER_INTEREST>().ItIsActive);
		Assert.Equal(0f, Score.InspirationPointGlobal);
		// The same gate, activated again after completion, now pays its 5 points.
		Find("CONTENT/Gate").GetComponent<REWARD_POINT>().Activate(false);
		Assert.Equal(5f, Score.InspirationPointGlobal);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void E6_CompletedTutorialIsSavedAndLoadsBackUpTheSaves()
	{
		Boot(BuildLevel);
		LoadScene("Scene_Museum_2");

		// Completing the tutorial saves the flag but makes no backup yet; the next scene load
		// makes the first backup directory.
		Reward<REWARD_TUTORIAL_COMPLETED>().Activate(false);
		Assert.Empty(Directory.GetDirectories(SaveFolder));
		LoadScene("Scene_Hub");

		Assert.True(ES2.LoadList<PLAYER_PREFERENCE>("profiles.bin?tag=PlayerProfileArray")[0].TutorialIsComplete);
		Assert.Single(Directory.GetDirectories(SaveFolder));
	}
}
