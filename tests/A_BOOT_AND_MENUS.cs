// Jobs A1-A9: boot, scene loading, the main menu, the pause menu, the splash screen and the ending.
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Drives the game through boot, scene changes, the main and pause menus, the splash fade and the
/// ending, asserting on scene names, pause and menu flags, save files and interface objects after
/// runs of simulated time. Each test boots a fresh game, optionally with a builder that Boot calls
/// with a scene's name and content root. BuildMenu is that builder for the menu tests: it fills the
/// main menu scene with typed entries wired to an INTERFACE_MAIN_MENU and keeps that component in
/// Menu. Typing an entry's word fires its button listener, so a test types and then runs time
/// before it asserts.
/// </summary>
public class A_BOOT_AND_MENUS : GAME_TEST
{
	/// <summary>
	/// Assigned by BuildMenu each time the main menu scene is built and reassigned on every
	/// rebuild, as in A4 where the menu loads twice. It stays null when Boot has no BuildMenu.
	/// </summary>
	INTERFACE_MAIN_MENU Menu;

	// The main menu scene: the menu canvas with its typed entries, beside its sub-panels.
	void BuildMenu(string scene_name, GameObject content)
	{
		// The builder is called for each scene the test loads, so any scene other than the main
		// menu returns before it gets menu objects.
		if (scene_name != "Scene_main_menu")
		{
			return;
		}
		GameObject canvases = BOOT.Node(content, "Menu");
		GameObject main = BOOT.Node(canvases, "MainMenuCanvas");
		// The three side panels carry INTERFACE_BASE, and A5 watches their activeSelf as the
		// options and arena entries are typed.
		foreach (string panel in new string[] { "OptionsCanvas", "ArenaCanvas", "StatsCanvas" })
		{
			BOOT.Node(canvases, panel, typeof(INTERFACE_BASE));
		}
		// The word typed is the lower-case text, while the object names New Game and Continue are
		// what A4 looks up with Menu.transform.Find("Continue").
		INTERFACE_TEXT new_game = BOOT.Word(main, "new game");
		new_game.name = "New Game";
		INTERFACE_TEXT resume = BOOT.Word(main, "continue");
		resume.name = "Continue";
		// The menu component must exist before the listeners below, since each AddListener takes
		// one of Menu's methods.
		Menu = main.AddComponent<INTERFACE_MAIN_MENU>();
		new_game.GetComponent<Button>().onClick.AddListener(Menu.OnNewGameButtonClicked);
		resume.GetComponent<Button>().onClick.AddListener(Menu.OnContinueButtonClicked);
		BOOT.Word(main, "options").GetComponent<Button>().onClick.AddListener(Menu.OnOptionsButtonClicked);
		BOOT.Word(main, "arena").GetComponent<Button>().onClick.AddListener(Menu.OnArenaGameButtonClicked);
		BOOT.Word(main, "quit").GetComponent<Button>().onClick.AddListener(Menu.OnQuitButtonClicked);
	}

	[Fact]
	public void A1_BootLoadsTheDefaultSceneWithTheProfileAndManagers()
	{
		Boot();

		Assert.Equal("Scene_main_menu", Game.CurrentScene);
		Assert.True(Game.GameIsInMenuMode);
		Assert.False(Game.GameIsPaused);
		Assert.NotNull(Find("CONTENT"));
		// Boot alone must already leave a profile file in the save folder and both dictionary
		// categories loaded, with no exception logged.
		Assert.True(File.Exists(Path.Combine(SaveFolder, "profiles.bin")));
		Assert.Equal("english", GAMEOBJECT_MANAGER.ProfileManager.GetCurrentProfile().Language);
		Assert.True(DictionaryList.HasCategory("easy") && DictionaryList.HasCategory("home_row"));
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void A2_LoadingScreenReplacesTheLevelAndBacksUpTheSaves()
	{
		Boot();
		GAMEOBJECT_MANAGER.ProfileManager.GetCurrentProfile().TutorialIsComplete = true;
		GameObject old_content = Find("CONTENT");

		// Timing trace: at 0.5 s the game is paused but the old CONTENT still exists; by 1.2 s it
		// is destroyed, the hub is current and the loading screen names it, still paused; by 3.4 s
		// the pause is lifted.
		Game.LoadScene("Scene_Hub");
		Run(0.5f);
		Assert.True(Game.GameIsPaused);
		Assert.NotNull(old_content);

		Run(0.7f);
		Assert.True(old_content == null);
		Assert.Equal("Scene_Hub", Game.CurrentScene);
		Assert.Equal("The Hub", Find("/main_parent/HUDManager/LoadingScreen/MainLoadingScreen/DungeonName").GetComponent<TextMeshProUGUI>().text);
		Assert.True(Game.GameIsPaused);

		Run(2.2f);
		Assert.False(Game.GameIsPaused);
		Assert.NotNull(Find("CONTENT"));
		// Exactly one directory, the save backup, must sit under the save folder after the change.
		Assert.Single(Directory.GetDirectories(SaveFolder));
	}

	[Fact]
	public void A3_TypingNewGameWipesTheSavesAndStartsTheTutorial()
	{
		Boot(BuildMenu);
		// An empty stray file that typing new game must delete along with the rest of the saves.
		File.WriteAllText(Path.Combine(SaveFolder, "old.bin"), "");

		Type("new game");
		Run(3.5f);

		Assert.False(File.Exists(Path.Combine(SaveFolder, "old.bin")));
		Assert.Equal("Scene_Museum_2", Game.CurrentScene);
		Assert.False(Game.GameIsInMenuMode);
	}

	[Fact]
	public void A4_ContinueResumesTheLatestSceneAtTheSavedPosition()
	{
		Boot(BuildMenu);
		GAMEOBJECT_MANAGER.ProfileManager.GetCurrentProfile().TutorialIsComplete = true;
		// The dungeon visit and the move to (4, 0, 7) come before the return to the menu, so
		// Continue has a scene and a position to resume.
		LoadScene("Scene_Dungeon_Fire");
		Player.transform.position = new Vector3(4f, 0f, 7f);
		LoadScene("Scene_main_menu");
		Assert.True(Menu.transform.Find("Continue").gameObject.activeSelf);

		Type("continue");
		Run(3.5f);

		Assert.Equal("Scene_Dungeon_Fire", Game.CurrentScene);
		Assert.Equal(new Vector3(4f, 0f, 7f), Player.transform.position);
	}

	[Theory]
	[InlineData("Scene_Ending", false, "Scene_Dungeon_Desert", "SpawnPoint_BeforeEnd")]
	[InlineData("Scene_Ending", true, "Scene_Hub", "SpawnPoint_Desert")]
	[InlineData("default", false, "Scene_Hub", "SpawnPoint_HubSafePoint")]
	public void A4_ResumeLastSceneBranches(string latest_scene, bool game_is_completed, string expected_scene, string spawn_point)
	{
		// Every scene gets a node named after the expected spawn point at (9, 0, 9), so the
		// player's position proves which point ResumeLastScene chose: an unfinished ending goes to
		// the desert dungeon, a finished one to the hub's desert point, the default scene to the
		// hub safe point.
		Boot((scene_name, content) => BOOT.Node(content, spawn_point).transform.position = new Vector3(9f, 0f, 9f));
		GAMEOBJECT_MANAGER.ProfileManager.GetCurrentProfile().TutorialIsComplete = true;
		// The InlineData value default stands for Game.DefaultScene.
		Game.LatestSceneLoaded = latest_scene == "default" ? Game.DefaultScene : latest_scene;
		Game.GameIsCompleted = game_is_completed;

		Game.ResumeLastScene();
		Run(3.5f);

		Assert.Equal(expected_scene, Game.CurrentScene);
		Assert.Equal(new Vector3(9f, 0f, 9f), Player.transform.position);
	}

	[Fact]
	public void A5_MenuEntriesOpenOnePanelAtATimeAndQuitEndsTheGame()
	{
		Boot(BuildMenu);
		GameObject options = Find("CONTENT/Menu/OptionsCanvas");
		GameObject arena = Find("CONTENT/Menu/ArenaCanvas");

		Type("options");
		// Each panel gets 0.5 s to open; opening arena must close options.
		Run(0.5f);
		Assert.True(options.activeSelf);

		Type("arena");
		Run(0.5f);
		Assert.False(options.activeSelf);
		Assert.True(arena.activeSelf);

		Type("quit");
		// Quit is checked with no Run, so it must request the quit within the typed keystroke.
		Assert.True(Engine.QuitRequested);
	}

	[Fact]
	public void A6_PauseKeyOpensThePauseMenuOnItsPanelAndClosesIt()
	{
		Boot();
		LoadScene("Scene_Hub");
		// The inactive PauseCanvas is reached through transform.Find, while the MapCanvas and
		// SkillCanvas checks use Find and expect null once the pause menu closes.
		GameObject pause = Find("/main_parent/HUDManager").transform.Find("PauseCanvas").gameObject;
		Assert.False(pause.activeSelf);

		Press(KeyCode.Escape);
		Assert.True(pause.activeSelf);
		Assert.True(Game.GameIsPaused);
		Run(0.5f);
		Assert.NotNull(Find("/main_parent/HUDManager/MapCanvas"));

		Press(KeyCode.Escape);
		Run(0.5f);
		Assert.False(pause.activeSelf);
		Assert.False(Game.GameIsPaused);
		Assert.Null(Find("/main_parent/HUDManager/MapCanvas"));

		// After a hero level-up the pause menu opens on the skill panel instead of the map.
		Game.LevelHeroUp();
		Press(KeyCode.Escape);
		Run(0.5f);
		Assert.NotNull(Find("/main_parent/HUDManager/SkillCanvas"));
	}

	[Fact]
	public void A6_PauseIsNotOpenedWhileItIsNotAllowed()
	{
		Boot();
		LoadScene("Scene_Hub");
		GAMEOBJECT_MANAGER.HudManager.PauseIsAllowed = false;

		Press(KeyCode.Escape);

		Assert.False(Game.GameIsPaused);
	}

	[Fact]
	public void A6_PauseIsNotOpenedOverTheMainMenu()
	{
		Boot();

		Press(KeyCode.Escape);

		Assert.False(Game.GameIsPaused);
	}

	[Fact]
	public void A7_QuitToTheMainMenuSavesTheLevelAndLocksTyping()
	{
		Boot(BuildMenu);
		LoadScene("Scene_Dungeon_Forest");
		Press(KeyCode.Escape);

		// The quit handler is called directly; the latest scene is then read back through ES2
		// under its tag in game_controller.bin.
		Find("/main_parent/HUDManager/PauseCanvas").GetComponent<INTERFACE_PAUSE>().OnQuitButtonClicked();
		Run(3.5f);

		Assert.Equal("Scene_main_menu", Game.CurrentScene);
		Assert.Equal("Scene_Dungeon_Forest", ES2.Load<string>("game_controller.bin?tag=LatestSceneLoaded"));
		// On the menu Space must no longer turn on typing mode.
		Press(KeyCode.Space);
		Assert.False(GAMEOBJECT_MANAGER.TypingManager.IsWriting());
	}

	[Fact]
	public void A8_SplashScreenFadesInHoldsFadesOutThenHides()
	{
		Boot();
		// A bare Image with EFFECT_SPLASH_SCREEN; the red channel tracks the fade: near half at 1
		// s, above 0.95 at 3.5 s, and the object hidden by 5.5 s.
		GameObject splash = BOOT.Node(null, "Splash", typeof(Image));
		EFFECT_SPLASH_SCREEN effect = splash.AddComponent<EFFECT_SPLASH_SCREEN>();
		effect.splashScreenImage = splash.GetComponent<Image>();
		splash.SetActive(true);

		Run(1f);
		Assert.InRange(effect.splashScreenImage.color.r, 0.4f, 0.6f);
		Run(2.5f);
		Assert.True(effect.splashScreenImage.color.r > 0.95f);
		Run(2f);
		Assert.False(splash.activeSelf);
	}

	[Fact]
	public void A8_FaderTurnedBackMidFadeEndsItsFade()
	{
		Boot();
		INTERFACE_FADER fader = GAMEOBJECT_MANAGER.InterfaceFader;
		int finished = 0;
		fader.OnTransitionFinished += () => finished++;

		// Turning the fade back after 0.5 s and running 1.1 s must end at zero alpha with
		// OnTransitionFinished fired once, not once per started fade.
		fader.StartFadeIn(1f);
		Run(0.5f);
		fader.StartFadeOut(1f);
		Run(1.1f);
		Assert.Equal(0f, fader.GetComponent<Image>().color.a);
		Assert.Equal(1, finished);
	}

	[Fact]
	public void A9_EndingMovieThenCreditsCompleteTheGameAndReturnToTheMenu()
	{
		Boot((scene_name, content) =>
		{
			if (scene_name == "Scene_Ending")
			{
				// The ending scene: a movie whose screen has a MovieTexture, a hidden background,
				// and hidden credits with ScrollingSpeed 10.
				BOOT.Node(BOOT.Node(content, "Movie", typeof(EFFECT_ENDING_MOVIE)), "Screen", typeof(RawImage)).GetComponent<RawImage>().texture = new MovieTexture();
				BOOT.Node(content, "Background").SetActive(false);
				GameObject credits = BOOT.Node(content, "Credits", typeof(EFFECT_CREDITS_ROLL));
				credits.GetComponent<EFFECT_CREDITS_ROLL>().ScrollingSpeed = 10f;
				credits.SetActive(false);
			}
		});
		LoadScene("Scene_Ending");
		Assert.True(Game.GameIsInEndingMode);
		// The credits replace the movie within 1 s; completion comes only after they scroll out,
		// false at 81 s and true by 86 s, saved under GameIsCompleted, with the main menu 3.5 s
		// later.
		Run(1f);
		GameObject credits = Find("CONTENT/Credits");
		Assert.True(credits.activeSelf);

		Run(80f);
		Assert.True(credits.transform.position.y > 700f);
		Assert.False(Game.GameIsCompleted);
		Run(5f);

		Assert.True(Game.GameIsCompleted);
		Assert.True(ES2.Load<bool>("game_controller.bin?tag=GameIsCompleted"));
		Run(3.5f);
		Assert.Equal("Scene_main_menu", Game.CurrentScene);
	}
}
