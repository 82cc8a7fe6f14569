// Jobs F1-F7: the player profile, the managers' saves and their backups, the option canvases and the screenshot.
using System;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;
using Xunit;

/// <summary>
/// Each test boots with an optional builder for option canvases, changes settings through typed
/// words or direct calls, and reboots when needed. It then checks the managers, UI objects and the
/// saved profile.
/// </summary>
public class F_SAVE_AND_OPTIONS : GAME_TEST
{
	static PLAYER_PROFILE_MANAGER Profiles
	{
		get { return GAMEOBJECT_MANAGER.ProfileManager; }
	}

	/// <summary>
	/// Reads the first profile from profiles.bin, so assertions check what was written to disk
	/// rather than the in-memory profile.
	/// </summary>
	static PLAYER_PREFERENCE SavedProfile()
	{
		return ES2.LoadList<PLAYER_PREFERENCE>("profiles.bin?tag=PlayerProfileArray")[0];
	}

	// An option canvas of the main menu, built with its script and the children it looks up; typed words do its buttons.
	static T Canvas<T>(GameObject content, Action<GameObject, T> fill) where T : INTERFACE_BASE
	{
		// The node is named after the script type, and the script is added before fill runs, so
		// fill can bind button callbacks to it.
		GameObject canvas = BOOT.Node(content, typeof(T).Name);
		T script = canvas.AddComponent<T>();
		fill(canvas, script);
		return script;
	}

	static void Entry(GameObject parent, string name, string word, UnityAction action)
	{
		// BOOT.Word makes the word typeable, and its Button click runs the action, so Type(word)
		// presses that button.
		INTERFACE_TEXT entry = BOOT.Word(parent, word);
		entry.name = name;
		entry.GetComponent<Button>().onClick.AddListener(action);
	}

	static INTERFACE_OPTION_GAMEPLAY GameplayCanvas(GameObject content)
	{
		return Canvas<INTERFACE_OPTION_GAMEPLAY>(content, (canvas, script) =>
		{
			// Array order matters: language moves from english to french, and keyboard cycles from
			// qwerty to azerty and back, as the F5 tests check.
			script.LanguageArray = new string[] { "english", "french" };
			script.KeyboardArray = new string[] { "qwerty", "azerty" };
			Entry(canvas, "Language", "language", script.OnLanguageRightButtonPressed);
			GameObject keyboard = BOOT.Node(canvas, "Keyboard");
			BOOT.Text(BOOT.Node(keyboard, "title"), "Text", "");
			Entry(keyboard, "ButtonR", "keyboard", script.OnKeyboardRightButtonPressed);
			GameObject difficulty = BOOT.Node(canvas, "Difficulty");
			// The difficulty title is built as non-typeable text; the F5 tests read it as Hard or
			// Easy after the buttons are pressed.
			BOOT.Text(BOOT.Node(difficulty, "title"), "Text", "menu_game_difficulty_medium", typeof(INTERFACE_NON_TYPEABLE_TEXT));
			Entry(difficulty, "ButtonL", "easier", script.OnDifficultyLeftButtonPressed);
			Entry(difficulty, "ButtonR", "harder", script.OnDifficultyRightButtonPressed);
			GameObject adaptive = BOOT.Node(canvas, "AdaptiveDifficulty");
			Entry(adaptive, "on", "adaptive", script.OnAdaptiveOnButtonPressed);
			Entry(adaptive, "off", "fixed", script.OnAdaptiveOffButtonRightPressed);
			GameObject auto_leave = BOOT.Node(canvas, "AutoLeaveTypingMode");
			Entry(auto_leave, "on", "leave", script.OnAutoSwitchOnButtonPressed);
			Entry(auto_leave, "off", "stay", script.OnAutoSwitchOffButtonRightPressed);
		});
	}

	static INTERFACE_OPTION_SOUND SoundCanvas(GameObject content)
	{
		// The menu music emitter sits on the scene content, so the music slider's volume can be
		// read from its event.
		content.AddComponent<FMOD_StudioEventEmitter>().path = "event:/Music/Menu";
		return Canvas<INTERFACE_OPTION_SOUND>(content, (canvas, script) =>
		{
			foreach (string slider in new string[] { "SliderMusic", "SliderFX", "SliderVoice" })
			{
				BOOT.Node(canvas, slider, typeof(Slider));
			}
			GameObject blur = BOOT.Node(canvas, "EdgeBlur");
			Entry(blur, "on", "blur", script.OnBlurOnButtonPressed);
			Entry(blur, "off", "sharp", script.OnBlurOffButtonPressed);
		});
	}

	/// <summary>
	/// Toggles the canvas, then waits half a second before the test types or reads values.
	/// </summary>
	static void Open(INTERFACE_BASE canvas)
	{
		canvas.Toggle();
		Run(0.5f);
	}

	[Theory]
	[InlineData(SystemLanguage.French, "french", "azerty")]
	[InlineData(SystemLanguage.Spanish, "spanish", "qwerty")]
	public void F1_ProfileIsCreatedFromTheSystemLanguageThenLoaded(SystemLanguage system_language, string language, string layout)
	{
		// The first boot creates the profile from the system language. The finally block restores
		// English so later boots start as before.
		Application.systemLanguage = system_language;
		try
		{
			Boot();
		}
		finally
		{
			Application.systemLanguage = SystemLanguage.English;
		}
		Assert.Equal(language, SavedProfile().Language);
		Assert.Equal(layout, SavedProfile().KeyboardLayout);
		// Both the easy and home_row categories load for the new profile's language and layout.
		Assert.True(DictionaryList.HasCategory("easy") && DictionaryList.HasCategory("home_row"));
		Profiles.SetTutorialIsComplete(true);

		// The second boot loads the saved profile instead of creating one, so the tutorial flag
		// survives.
		Boot();

		Assert.Equal(language, Profiles.GetCurrentProfile().Language);
		Assert.True(Profiles.GetTutorialIsComplete());
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void F1_AnEmptyProfileListIsRecoveredFromTheLastBackup()
	{
		Boot();
		Profiles.SetTutorialIsComplete(true);
		// With the tutorial complete, each scene load backs up the saves, so the level gained here
		// is in the backup made when the hub loads.
		LoadScene("Scene_Dungeon_Fire");
		Game.LevelHeroUp();
		LoadScene("Scene_Hub");
		// The profile list on disk is emptied; the next boot recovers level and tutorial flag from
		// the latest backup.
		ES2.Save(new System.Collections.Generic.List<PLAYER_PREFERENCE>(), "profiles.bin?tag=PlayerProfileArray");

		Boot();

		Assert.Equal(1, Game.GetHeroLevel());
		Assert.True(Profiles.GetTutorialIsComplete());
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void F2_EveryManagerGetsItsStateBackAfterARestart()
	{
		// Each scene gets a music emitter named after it, so the resumed scene's event carries the
		// restored intensity.
		Action<string, GameObject> level = (scene_name, content) => content.AddComponent<FMOD_StudioEventEmitter>().path = "event:/Music/" + scene_name;
		Boot(level);
		LoadScene("Scene_Hub");
		Game.LevelHeroUp();
		GAMEOBJECT_MANAGER.MagicManager.CurrentSelectedMagic = MAGIC_TYPE.Fire;
		GAMEOBJECT_MANAGER.SkillManager.LevelSkillUp(LEVELABLE_ATTRIBUTE.Velocity);
		GAMEOBJECT_MANAGER.TileManagerLayer.UnlockLayer(3);
		GAMEOBJECT_MANAGER.CurrentLevel.SetSoundParameterValue("intensity", 0.5f, false, true);
		Player.transform.position = new Vector3(4f, 0f, 7f);
		// Typing mode is locked before the restart; after it, Space must not start writing.
		GAMEOBJECT_MANAGER.TypingManager.LockTypingMode();

		Boot(level);
		Assert.Equal(1, Game.GetHeroLevel());
		Assert.Equal(MAGIC_TYPE.Fire, GAMEOBJECT_MANAGER.MagicManager.CurrentSelectedMagic);
		Assert.Equal(1, GAMEOBJECT_MANAGER.SkillManager.GetSkillLevel(LEVELABLE_ATTRIBUTE.Velocity));
		Assert.Equal(1, GAMEOBJECT_MANAGER.SkillManager.GetUnassignedSkillPointCount());
		// Resuming loads the last scene; 3.5 seconds lets it load before position and layers are
		// checked.
		Game.ResumeLastScene();
		Run(3.5f);

		Assert.Equal("Scene_Hub", Game.CurrentScene);
		Assert.Equal(new Vector3(4f, 0f, 7f), Player.transform.position);
		Assert.True(GAMEOBJECT_MANAGER.TileManagerLayer.LayerIsRevealed(3));
		Press(KeyCode.Space);
		Assert.False(GAMEOBJECT_MANAGER.TypingManager.IsWriting());
		FMOD.Studio.ParameterInstance intensity;
		// The last event created is the resumed hub's music, which must carry the saved intensity
		// of 0.5.
		FMOD_StudioSystem.instance.Events[FMOD_StudioSystem.instance.Events.Count - 1].getParameter("intensity", out intensity);
		Assert.Equal(0.5f, intensity.Value);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void F2_InCombatTheRespawnPointIsSavedInsteadOfThePosition()
	{
		Boot();
		LoadScene("Scene_Hub");
		Player.transform.position = new Vector3(4f, 0f, 7f);
		// In combat, Save stores NextSpawnPoint, so the player comes back at (1, 0, 2) rather than
		// (4, 0, 7).
		Game.NextSpawnPoint = new Vector3(1f, 0f, 2f);
		GAMEOBJECT_MANAGER.TypingManager.ToggleCombatMode(true);
		Game.Save();

		Boot();
		Game.ResumeLastScene();
		Run(3.5f);

		Assert.Equal(new Vector3(1f, 0f, 2f), Player.transform.position);
	}

	[Fact]
	public void F2_ALegacySkillSaveIsRebuiltFromTheHeroLevelAndTheLockedArray()
	{
		Boot();
		Game.LevelHeroUp();
		Game.LevelHeroUp();
		// Builds a legacy save: the skill file is replaced by only a locked array, with Fire
		// locked.
		File.Delete(Path.Combine(SaveFolder, "skill_manager.bin"));
		bool[] locked = new bool[12];
		locked[(int)LEVELABLE_ATTRIBUTE.Fire] = true;
		ES2.Save(locked, "skill_manager.bin?tag=SkillIsLockedArray");

		Boot();

		// Unassigned points are rebuilt from hero level two at two points per level, giving 4.
		Assert.Equal(4, GAMEOBJECT_MANAGER.SkillManager.GetUnassignedSkillPointCount());
		Assert.True(GAMEOBJECT_MANAGER.SkillManager.IsSkillLocked(LEVELABLE_ATTRIBUTE.Fire));
		Assert.False(GAMEOBJECT_MANAGER.SkillManager.IsSkillLocked(LEVELABLE_ATTRIBUTE.Ice));
		// The rebuilt skill save is written back with its version tag.
		Assert.Equal("0.4.0", ES2.Load<string>("skill_manager.bin?tag=version"));
	}

	[Fact]
	public void F3_ResetRemovesTheSavesAndEveryManagerStartsAfresh()
	{
		INTERFACE_OPTION_RESET reset = null;
		// The builder adds a reset canvas to each built scene, and reset keeps the last one built.
		Boot((scene_name, content) => reset = Canvas<INTERFACE_OPTION_RESET>(content, (canvas, script) =>
		{
			BOOT.Node(canvas, "FinishedText");
			Entry(canvas, "Reset", "reset", script.OnResetButtonPressed);
		}));
		Profiles.SetTutorialIsComplete(true);
		Game.LevelHeroUp();
		GAMEOBJECT_MANAGER.MagicManager.CurrentSelectedMagic = MAGIC_TYPE.Ice;
		Open(reset);
		GameObject finished = reset.transform.Find("FinishedText").gameObject;
		// The finished text stays hidden until the reset runs.
		Assert.False(finished.activeSelf);

		Type("reset");

		Assert.True(finished.activeSelf);
		Assert.False(File.Exists(Path.Combine(SaveFolder, "skill_manager.bin")));
		Assert.False(Profiles.GetTutorialIsComplete());
		Assert.Equal(0, Game.GetHeroLevel());
		Assert.Equal(0, ES2.Load<int>("game_controller.bin?tag=HeroLevel"));
		Assert.Equal(0, GAMEOBJECT_MANAGER.SkillManager.GetUnassignedSkillPointCount());
		Assert.Equal(MAGIC_TYPE.Neutral, GAMEOBJECT_MANAGER.MagicManager.CurrentSelectedMagic);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void F4_EachLoadAfterTheTutorialBacksUpTheSavesAndFiveAreKept()
	{
		Boot();
		LoadScene("Scene_Hub");
		Assert.Empty(Directory.GetDirectories(SaveFolder));
		Profiles.SetTutorialIsComplete(true);

		// After the tutorial, these seven loads make seven backup directories, each named with its
		// scene at the end.
		foreach (string scene_name in new string[] { "Scene_Dungeon_Desert", "Scene_Dungeon_Fire", "Scene_Dungeon_Forest", "Scene_Dungeon_Ice", "Scene_Dungeon_Water", "Scene_Dungeon_Wind", "Scene_Hub" })
		{
			LoadScene(scene_name);
		}
		Assert.Equal(7, Directory.GetDirectories(SaveFolder).Length);
		Assert.True(File.Exists(Path.Combine(Directory.GetDirectories(SaveFolder, "*Scene_Hub")[0], "game_controller.bin")));

		// The next boot prunes the backups: six remain, and the first by name ends with
		// Scene_Dungeon_Forest, so the desert and fire backups are gone.
		Boot();

		string[] kept = Directory.GetDirectories(SaveFolder);
		Array.Sort(kept);
		Assert.Equal(6, kept.Length);
		Assert.EndsWith("Scene_Dungeon_Forest", kept[0]);
	}

	[Fact]
	public void F5_GameplayOptionsChangeTheProfileAndReloadTheKeyboardData()
	{
		INTERFACE_OPTION_GAMEPLAY gameplay = null;
		Boot((scene_name, content) => gameplay = GameplayCanvas(content));
		Open(gameplay);
		TextMeshProUGUI keyboard_text = gameplay.transform.Find("Keyboard/title/Text").GetComponent<TextMeshProUGUI>();
		Assert.Equal("QWERTY", keyboard_text.text);

		// Each typed word presses one button: harder moves medium to Hard, keyboard picks azerty,
		// and language picks french.
		Type("harder");
		Type("keyboard");
		Type("language");
		Type("adaptive");
		Type("leave");

		Assert.Equal("Hard", gameplay.transform.Find("Difficulty/title/Text").GetComponent<TextMeshProUGUI>().text);
		Assert.Equal("AZERTY", keyboard_text.text);
		// The home_row category is reloaded for the new keyboard layout.
		Assert.Equal("qsdf", DictionaryList.GetRandomizedWord("home_row"));
		Assert.True(gameplay.transform.Find("AdaptiveDifficulty/off").gameObject.activeSelf);
		// The difficulty level follows the preset's value at once.
		Assert.Equal(GAMEOBJECT_MANAGER.DifficultyManager.HardDifficultyValue, GAMEOBJECT_MANAGER.DifficultyManager.CurrentDifficultyLevel);
		PLAYER_PREFERENCE saved = SavedProfile();
		Assert.Equal("french", saved.Language);
		Assert.Equal("azerty", saved.KeyboardLayout);
		Assert.Equal(DIFFICULTY_PRESET.Hard, saved.DifficultyPreset);
		Assert.False(saved.AdaptiveDifficultyEnabled);
		Assert.False(saved.ItSwitchesBackToMoveModeAutomatically);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void F6_SoundSlidersReachMusicEffectsAndVoiceAndEdgeBlurSwitchesTiltShift()
	{
		INTERFACE_OPTION_SOUND sound = null;
		Boot((scene_name, content) => sound = SoundCanvas(content));
		// The voice slider must reach a voice clip queued on the voice-over manager.
		AudioSource voice = BOOT.Node(Player, "Voice", typeof(AudioSource)).GetComponent<AudioSource>();
		voice.clip = new AudioClip();
		GAMEOBJECT_MANAGER.VoiceOverManager.EnqueueVoiceOver(voice, 0f, Guid.NewGuid());
		Run(0.1f);
		Open(sound);
		Assert.Equal(1f, sound.transform.Find("SliderMusic").GetComponent<Slider>().value);

		// The sliders' value-changed events, as dragging them calls
		sound.OnMusicSliderChanged(0.3f);
		sound.OnAudioEffectSliderChanged(0.2f);
		sound.OnVoiceSliderChanged(0.4f);
		Type("blur");
		// Selecting a magic produces the last one-shot, whose volume is checked below.
		GAMEOBJECT_MANAGER.MagicManager.CurrentSelectedMagic = MAGIC_TYPE.Fire;

		Assert.Equal(0.3f, FMOD_StudioSystem.instance.Events.FindLast(music => music.Path == "event:/Music/Menu").Volume);
		Assert.Equal(0.2f, FMOD_StudioSystem.instance.OneShots[FMOD_StudioSystem.instance.OneShots.Count - 1].volume);
		Assert.Equal(0.4f, voice.volume);
		Assert.False(GAMEOBJECT_MANAGER.MainCamera.GetComponent<TiltShift>().enabled);
		Assert.True(sound.transform.Find("EdgeBlur/off").gameObject.activeSelf);
		PLAYER_PREFERENCE saved = SavedProfile();
		Assert.Equal(0.3f, saved.MusicVolume);
		Assert.Equal(0.2f, saved.EffectVolume);
		Assert.Equal(0.4f, saved.VoiceVolume);
		Assert.False(saved.EdgeBlurEnabled);
	}

	[Fact]
	public void F5_DifficultyStopsAtItsEndsAndTheKeyboardListWrapsAround()
	{
		INTERFACE_OPTION_GAMEPLAY gameplay = null;
		Boot((scene_name, content) => gameplay = GameplayCanvas(content));
		Open(gameplay);

		// Two easier presses from medium stop at Easy, and two keyboard presses wrap from qwerty
		// to azerty and back.
		Type("easier");
		Type("easier");
		Type("keyboard");
		Type("keyboard");

		Assert.Equal("Easy", gameplay.transform.Find("Difficulty/title/Text").GetComponent<TextMeshProUGUI>().text);
		Assert.Equal(DIFFICULTY_PRESET.Easy, SavedProfile().DifficultyPreset);
		Assert.Equal("QWERTY", gameplay.transform.Find("Keyboard/title/Text").GetComponent<TextMeshProUGUI>().text);
		Assert.Equal("qwerty", SavedProfile().KeyboardLayout);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void F6_SavedSoundOptionsAreAppliedAndShownAfterARestart()
	{
		INTERFACE_OPTION_SOUND sound = null;
		Boot((scene_name, content) => sound = SoundCanvas(content));
		Open(sound);
		sound.OnMusicSliderChanged(0.3f);
		Type("blur");

		// After rebuilding and booting again, the slider and the music event show the saved music
		// volume, and tilt-shift stays off.
		Boot((scene_name, content) => sound = SoundCanvas(content));
		Open(sound);

		Assert.False(GAMEOBJECT_MANAGER.MainCamera.GetComponent<TiltShift>().enabled);
		Assert.Equal(0.3f, FMOD_StudioSystem.instance.Events.FindLast(music => music.Path == "event:/Music/Menu").Volume);
		Assert.Equal(0.3f, sound.transform.Find("SliderMusic").GetComponent<Slider>().value);
		Assert.True(sound.transform.Find("EdgeBlur/off").gameObject.activeSelf);
		Assert.False(sound.transform.Find("EdgeBlur/on").gameObject.activeSelf);
	}

	[Fact]
	public void F7_PrintKeyWritesAScreenshot()
	{
		Boot();
		string directory = Environment.CurrentDirectory;
		// Moving the working directory into the save folder puts the Screenshots folder there; the
		// finally block restores it.
		Environment.CurrentDirectory = SaveFolder;
		try
		{
			Press(KeyCode.Print);
			// Right Control is held for the second Print, and only one of the two presses leaves a
			// file.
			Engine.Press(KeyCode.RightControl);
			Press(KeyCode.Print);
		}
		finally
		{
			Environment.CurrentDirectory = directory;
		}

		Assert.Single(Directory.GetFiles(Path.Combine(SaveFolder, "Screenshots"), "screenshot_*_*.png"));
	}
}
