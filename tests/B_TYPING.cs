// Jobs B1-B6: typing mode, matching typed letters to the world and interface words, laying out the world words,
// the dictionaries and the localised texts.
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Checks typing: how keys become letters matched against the world words in the hub and the typed
/// interface entries, how a match colours letters, clears objects or presses buttons, and how
/// dictionaries and localised texts are loaded. Play boots with a builder that, for the hub only,
/// adds the HUD word and one repeating pattern per requested category, collecting them in Words,
/// then registers the spell effects and loads the hub. The static helpers read the typing manager,
/// the text objects under a pattern's word_parent, whether a pattern's fog still emits, and hold
/// keys across simulated time. Tests tap keys, type strings and run time before each assertion.
/// </summary>
public class B_TYPING : GAME_TEST
{
	/// <summary>
	/// Filled by Play's builder in category order; Words[i] sits at x = 6i - 12, so the first three
	/// are at -12, -6 and 0.
	/// </summary>
	readonly List<INTERACTABLE_REPEATING_PATTERN> Words = new List<INTERACTABLE_REPEATING_PATTERN>();
	/// <summary>
	/// The HUD's Text showing the letters typed so far; set only when the hub is built.
	/// </summary>
	Text HudWord;

	static TYPING_MANAGER Typing
	{
		get { return GAMEOBJECT_MANAGER.TypingManager; }
	}

	// The hub with the HUD's typed word and a world word of each category, side by side in the FrustumCamera's view.
	void Play(params string[] categories)
	{
		Boot((scene_name, content) =>
		{
			if (scene_name != "Scene_Hub")
			{
				return;
			}
			HudWord = BOOT.Node(content, "HUDWord", typeof(Text), typeof(HUDWord)).GetComponent<Text>();
			foreach (string category in categories)
			{
				// Words.Count is read before Add, so each new pattern lands 6 to the right of the
				// one before.
				Words.Add(WorldWord(content, category, Words.Count * 6f - 12f));
			}
		});
		// Registered after Boot and before the hub loads; finishing a word spawns these effects by
		// resource path, and B4 counts the piou clones under the pattern.
		Engine.RegisterResource("Effects/fx_prepare_none", BOOT.Node(null, "fx_prepare_none", typeof(ParticleSystem), typeof(EFFECT_SPELL)));
		foreach (string effect in new string[] { "piou", "piou2", "piou3", "piou4" })
		{
			Engine.RegisterResource("Effects/" + effect, BOOT.Node(null, effect, typeof(ParticleSystem)));
		}
		LoadScene("Scene_Hub");
	}

	// A repeating pattern in the level's start zone: its words hide a fog that clears when they are typed.
	internal static INTERACTABLE_REPEATING_PATTERN WorldWord(GameObject content, string category, float x)
	{
		// The node goes under Items/Zone_Start of the content root, so that path must exist in the
		// built content; its ParticleSystem emission is what Cleared reads.
		GameObject node = BOOT.Node(content.transform.Find("Items/Zone_Start").gameObject, "pattern_" + x, typeof(NavMeshObstacle), typeof(ParticleSystem), typeof(EFFECT_FOG));
		node.transform.position = new Vector3(x, 0f, 8f);
		INTERACTABLE_REPEATING_PATTERN word = node.AddComponent<INTERACTABLE_REPEATING_PATTERN>();
		// The node name carries x, so patterns at different x get different identifiers.
		word.UniqueIdentifier = node.name;
		word.DictionaryCategory = category;
		word.PointsOnDeath = 10;
		// Each pattern gets its own free-standing TextMeshPro template.
		word.TextTemplate = BOOT.Node(null, "TextTemplate", typeof(TextMeshPro), typeof(MeshRenderer)).GetComponent<TextMeshPro>();
		return word;
	}

	// The text object showing the word of that index.
	static TextMeshPro Letters(INTERACTABLE_WORLD_TEXT word, int index = 0)
	{
		// Children of word_parent in order: index 0 is the word to type now and later indexes the
		// words after it, as B4 checks by position and font size.
		return word.transform.Find("word_parent").GetChild(index).GetComponent<TextMeshPro>();
	}

	static bool Cleared(INTERACTABLE_REPEATING_PATTERN word)
	{
		return !word.GetComponent<ParticleSystem>().enableEmission;
	}

	// An interface word added to the level, counting its button's clicks.
	static INTERFACE_TEXT Entry(string word, List<string> clicks)
	{
		// Added under CONTENT; the listener records the word, so clicks lists each press of the
		// entry's button in order.
		INTERFACE_TEXT entry = BOOT.Word(Find("CONTENT"), word);
		entry.GetComponent<Button>().onClick.AddListener(() => clicks.Add(word));
		return entry;
	}

	static void Hold(KeyCode key, float seconds)
	{
		// The key stays down for the whole Run, so movement keys act over the given seconds
		// instead of one frame.
		Engine.Press(key);
		Run(seconds);
		Engine.Release(key);
	}

	[Fact]
	public void B1_SpaceTogglesTypingModeShowingTheWordsAndHoldingThePlayer()
	{
		Play("easy");
		Renderer letters = Letters(Words[0]).GetComponent<Renderer>();
		Animator animator = Player.GetComponentInChildren<Animator>();
		Vector3 start = Player.transform.position;
		Assert.False(letters.enabled);

		// The first Space enters typing mode: the word's renderer shows, the animator's
		// is_in_combat turns on, and holding W no longer moves the player.
		Press(KeyCode.Space);
		Assert.True(Typing.IsWriting());
		Assert.True(letters.enabled);
		Assert.True(animator.GetBool("is_in_combat"));
		Hold(KeyCode.W, 0.5f);
		Assert.Equal(start, Player.transform.position);

		Press(KeyCode.Space);
		Assert.False(Typing.IsWriting());
		Assert.False(letters.enabled);
		Assert.False(animator.GetBool("is_in_combat"));
		Hold(KeyCode.W, 0.5f);
		Assert.NotEqual(start, Player.transform.position);
		Assert.Empty(Engine.Exceptions);
	}

	[Theory]
	[InlineData("locked")]
	[InlineData("paused")]
	[InlineData("combat")]
	public void B1_SpaceDoesNotToggleTypingModeWhileLockedPausedOrInCombat(string state)
	{
		Play();
		if (state == "locked")
		{
			Typing.LockTypingMode();
		}
		if (state == "paused")
		{
			Press(KeyCode.Escape);
		}
		if (state == "combat")
		{
			Typing.ToggleCombatMode(true);
		}
		// The state before Space is the expected one, whatever pause or combat already made of it.
		bool it_was_writing = Typing.IsWriting();

		Press(KeyCode.Space);

		Assert.Equal(it_was_writing, Typing.IsWriting());
	}

	[Fact]
	public void B1_SpaceBeforeASpaceOfTheWordIsTypedInsteadOfTogglingTheMode()
	{
		Play();
		List<string> clicks = new List<string>();
		Entry("ink well", clicks);

		// After ink the next letter of ink well is a space, so Space is typed into the word rather
		// than switching modes; well then completes it and presses the button once.
		Type("ink");
		Press(KeyCode.Space);
		Assert.Equal("ink ", Typing.CurrentTyping);
		Assert.False(Typing.IsWriting());

		Type("well");
		Assert.Equal(new[] { "ink well" }, clicks);
	}

	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void B1_TypingModeEndsWithTheLastWordWhenTheProfileAsksForIt(bool it_switches_back)
	{
		Play("easy", "medium");
		// Both words get typed; the first leaves typing mode on, and the last ends it only when
		// the profile setting is on.
		GAMEOBJECT_MANAGER.ProfileManager.GetCurrentProfile().ItSwitchesBackToMoveModeAutomatically = it_switches_back;
		Press(KeyCode.Space);

		Type(Words[0].GetCurrentText());
		Assert.True(Typing.IsWriting());

		Type(Words[1].GetCurrentText());
		Assert.Equal(!it_switches_back, Typing.IsWriting());
	}

	[Fact]
	public void B2_TypedLettersColourTheWordShowOnTheHudAndFinishIt()
	{
		Play("easy");
		string word = Words[0].GetCurrentText();
		// The player backs off with S and settles for 1 s, so that the turn toward the word can be
		// measured after the first letters.
		Hold(KeyCode.S, 0.3f);
		Run(1f);
		Press(KeyCode.Space);

		Type(word.Substring(0, 2));
		Assert.Equal(word.Substring(0, 2), HudWord.text);
		Run(1f);
		Assert.True(Vector3.Angle(Player.transform.forward, Words[0].transform.position - Player.transform.position) < 1f);
		// Each glyph has four vertices, so index 4 is the second letter, typed and drawn with
		// alpha 230, and index 8, the untyped third, keeps 255.
		Color32[] colours = Letters(Words[0]).mesh.colors32;
		Assert.Equal(new Color32(0, 0, 0, 230), colours[4]);
		Assert.Equal(new Color32(0, 0, 0, 255), colours[8]);

		// The rest typed in upper case still matches; finishing clears the fog, adds the pattern's
		// 10 PointsOnDeath and empties the HUD word.
		Type(word.Substring(2).ToUpper());
		Assert.True(Cleared(Words[0]));
		Assert.Equal(10f, GAMEOBJECT_MANAGER.ScoreManager.InspirationPointGlobal);
		Assert.Equal("", HudWord.text);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void B2_FirstLetterOfAnotherWordMarksItAndItsSecondLetterSwitchesToIt()
	{
		Play("easy");
		List<string> clicks = new List<string>();
		Entry("xyz", clicks);
		string word = Words[0].GetCurrentText();
		Press(KeyCode.Space);

		// xy targets the entry xyz; the world word's first letter does not continue it, so it only
		// marks that word grey (127) while CurrentTyping stays xy. The word's second letter onward
		// switches to it with no miss, and xyz is never pressed.
		Type("xy" + word[0]);
		Assert.Equal("xy", Typing.CurrentTyping);
		Assert.Equal(new Color32(127, 127, 127, 255), Letters(Words[0]).mesh.colors32[0]);

		Type(word.Substring(1));
		Assert.True(Cleared(Words[0]));
		Assert.Empty(clicks);
		Assert.Equal(0, GAMEOBJECT_MANAGER.StatisticsManager.TotalMissedKey);
	}

	[Fact]
	public void B2_UnmatchedLettersAreDroppedWithOneMisTypeAStreakAndBackspaceCancelsTheWord()
	{
		Play("easy");
		string word = Words[0].GetCurrentText();
		Press(KeyCode.Space);

		// After a correct first letter, both stray q count as one miss; after the next correct
		// letter a single q counts again, so misses are counted per streak of wrong keys.
		Type(word[0] + "qq");
		Assert.Equal(word.Substring(0, 1), Typing.CurrentTyping);
		Assert.Equal(1, GAMEOBJECT_MANAGER.StatisticsManager.TotalMissedKey);
		Type(word[1] + "q");
		Assert.Equal(2, GAMEOBJECT_MANAGER.StatisticsManager.TotalMissedKey);

		// Backspace drops all typed letters and gives the word's first vertex back its full alpha.
		Press(KeyCode.Backspace);
		Assert.Equal("", Typing.CurrentTyping);
		Assert.Equal(255, Letters(Words[0]).mesh.colors32[0].a);
	}

	[Fact]
	public void B2_OnlyWordsOfTheSelectedMagicOrOfNoneAreTyped()
	{
		Play("easy");
		List<string> clicks = new List<string>();
		// With no magic selected the fire entry is not pressed; once fire is selected the easy
		// pattern no longer clears and the fire entry is pressed.
		Entry("flame", clicks).MagicType = MAGIC_TYPE.Fire;
		Type("flame");
		Assert.Empty(clicks);

		GAMEOBJECT_MANAGER.MagicManager.CurrentSelectedMagic = MAGIC_TYPE.Fire;
		Press(KeyCode.Space);
		Type(Words[0].GetCurrentText());
		Assert.False(Cleared(Words[0]));
		Type("flame");
		Assert.Equal(new[] { "flame" }, clicks);
	}

	[Fact]
	public void B3_TypingAnInterfaceWordPressesItsButton()
	{
		Play();
		GameObject pause = Find("/main_parent/HUDManager").transform.Find("PauseCanvas").gameObject;
		// A resume entry on the pause canvas, wired to its resume handler; typing it while paused
		// unpauses and hides the canvas within 0.5 s.
		BOOT.Word(pause, "resume").GetComponent<Button>().onClick.AddListener(pause.GetComponent<INTERFACE_PAUSE>().OnResumeButtonClicked);
		Press(KeyCode.Escape);
		Assert.True(Game.GameIsPaused);

		Type("resume");
		Run(0.5f);

		Assert.False(Game.GameIsPaused);
		Assert.False(pause.activeSelf);
	}

	[Fact]
	public void B3_LockedTypingModeStillTypesShownWordsNotHiddenOrUntypeableOnes()
	{
		Play();
		Typing.LockTypingMode();
		List<string> clicks = new List<string>();
		INTERFACE_TEXT entry = Entry("open", clicks);
		// While the entry is inactive its word is ignored; once active, op colours vertex 4, the
		// second glyph, with TypedColor and en presses it. After SetTypeable(false) the word no
		// longer presses and is drawn in GreyColor.
		entry.gameObject.SetActive(false);
		Type("open");
		Assert.Empty(clicks);

		entry.gameObject.SetActive(true);
		Type("op");
		Assert.Equal(entry.TypedColor, ((TextMeshProUGUI)entry.TextTemplate).mesh.colors32[4]);
		Type("en");
		Assert.Single(clicks);

		entry.SetTypeable(false);
		Type("open");
		Assert.Single(clicks);
		Assert.Equal(entry.GreyColor, ((TextMeshProUGUI)entry.TextTemplate).mesh.colors32[0]);
	}

	[Fact]
	public void B3_TypingATeleporterWordTakesThePlayerToItsDungeonAndClosesThePause()
	{
		Play();
		BOOT.Node(Find("CONTENT"), "SpawnPoint_FireCave").transform.position = new Vector3(5f, 0f, 8f);
		TextMeshProUGUI text = BOOT.Text(Find("/main_parent/HUDManager").transform.Find("MapCanvas").gameObject, "fire", "fire");
		// The teleporter text stays inactive until its template, magic and dungeon are set.
		text.gameObject.SetActive(false);
		INTERFACE_TEXT_TELEPORTER teleporter = text.gameObject.AddComponent<INTERFACE_TEXT_TELEPORTER>();
		teleporter.TextTemplate = text;
		teleporter.MagicType = MAGIC_TYPE.None;
		teleporter.RequiredDungeon = COMPLETABLE_DUNGEON.FireCave;
		text.gameObject.SetActive(true);
		Press(KeyCode.Escape);
		Run(0.5f);

		// Typing fire on the open map moves the player to SpawnPoint_FireCave at (5, 0, 8) and
		// closes the pause.
		Type("fire");

		Assert.Equal(new Vector3(5f, 0f, 8f), Player.transform.position);
		Assert.False(Game.GameIsPaused);
	}

	[Fact]
	public void B4_WorldWordsAreLaidOutAboveTheirObjectAndShownInViewInTypingMode()
	{
		Play("obstacle", "easy");
		INTERACTABLE_REPEATING_PATTERN pattern = Words[0];
		string[] sequence = Enumerable.Range(0, 3).Select(i => Letters(pattern, i).text.ToLower()).ToArray();
		// An obstacle shows three words, one of two known triples in order; the first sits 2 above
		// the object at size 36 and the others higher and smaller (18, then 12).
		Assert.Contains(string.Join("||", sequence), new[] { "crack||split||break", "rock||stone||pebble" });
		Assert.Equal(pattern.transform.position + Vector3.up * 2f, Letters(pattern).transform.position);
		Assert.True(Letters(pattern, 1).transform.position.y > Letters(pattern).transform.position.y);
		Assert.Equal(new[] { 36f, 18f, 12f }, Enumerable.Range(0, 3).Select(i => Letters(pattern, i).fontSize));

		Press(KeyCode.Space);
		Assert.All(Enumerable.Range(0, 3), i => Assert.True(Letters(pattern, i).GetComponent<Renderer>().enabled));
		Assert.True(Letters(Words[1]).GetComponent<Renderer>().enabled);
		// Moved to (100, 0, 30), out of the FrustumCamera's view, so within 0.1 s its renderer
		// turns off.
		Words[1].transform.position = new Vector3(100f, 0f, 30f);
		Run(0.1f);
		Assert.False(Letters(Words[1]).GetComponent<Renderer>().enabled);

		// Typing the first word leaves the pattern standing; that text hides and the second takes
		// the first one's place, 2 above the object, and size 36.
		Type(sequence[0]);
		Run(0.5f);
		Assert.False(Cleared(pattern));
		Assert.False(Letters(pattern).gameObject.activeSelf);
		Assert.Equal(pattern.transform.position + Vector3.up * 2f, Letters(pattern, 1).transform.position);
		Assert.Equal(36f, Letters(pattern, 1).fontSize);
	}

	[Fact]
	public void B4_ALastWordTypedWhileTheWordsStillMoveFinishesTheObject()
	{
		Play("twin");
		Press(KeyCode.Space);

		// Both twin words are typed at once, the second while the words are still moving after the
		// first; the object must still clear with no exception.
		Type("sunmoon");
		Run(0.5f);

		Assert.True(Cleared(Words[0]));
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void B4_AWordBesideThePlayerIsTypedFarFromTheLevelsOrigin()
	{
		Play("easy");
		Engine.Press(KeyCode.D);
		// D is held frame by frame until the player passes x = 30 or 1200 frames go by; the word
		// is then placed 8 ahead of the player, far from the level's origin.
		for (int frame = 0; frame < 1200 && Player.transform.position.x < 30f; frame++)
		{
			Engine.Frame(BOOT.FrameTime);
		}
		Engine.Release(KeyCode.D);
		Run(1f);
		Words[0].transform.position = Player.transform.position + new Vector3(0f, 0f, 8f);

		Press(KeyCode.Space);
		Type(Words[0].GetCurrentText());

		Assert.True(Player.transform.position.x >= 30f);
		Assert.True(Cleared(Words[0]));
	}

	[Fact]
	public void B4_WordsOfALockedMagicShowSymbolsUntilItIsUnlocked()
	{
		Play();
		INTERACTABLE_REPEATING_PATTERN word = WorldWord(Find("CONTENT"), "easy", 0f);
		word.MagicType = MAGIC_TYPE.Fire;
		Run(0.1f);
		// A word added with MagicType Fire while fire is locked shows only characters between
		// U+1C50 and U+1CFF; unlocking the fire skill shows the real word in upper case without
		// running time.
		Assert.All(Letters(word).text, letter => Assert.InRange(letter, '\u1C50', '\u1CFF'));

		GAMEOBJECT_MANAGER.SkillManager.UnlockSkill(LEVELABLE_ATTRIBUTE.Fire);

		Assert.Equal(word.GetCurrentText().ToUpper(), Letters(word).text);
	}

	[Theory]
	[InlineData(20, "piou")]
	[InlineData(3, "piou2")]
	[InlineData(2, "piou3")]
	[InlineData(1, "piou4")]
	public void B4_EachFinishedWordSpawnsTheEffectOfTheComboIntensity(int combo_maximum_intensity, string effect)
	{
		Play("obstacle");
		// The combo's maximum intensity picks the effect: 20 gives piou, 3 piou2, 2 piou3 and 1
		// piou4. The word is finished twice 2.1 s apart, so both clones are under the pattern
		// together and none remain 2.1 s later.
		GAMEOBJECT_MANAGER.ComboManager.ComboMaximumIntensity = combo_maximum_intensity;
		Press(KeyCode.Space);
		Type(Words[0].GetCurrentText());
		Run(2.1f);

		Type(Words[0].GetCurrentText());
		Assert.Equal(2, Words[0].transform.Cast<Transform>().Count(child => child.name == effect + "(Clone)"));
		Run(2.1f);
		Assert.DoesNotContain(Words[0].transform.Cast<Transform>(), child => child.name.StartsWith("piou"));
	}

	[Fact]
	public void B5_WorldWordsAreDrawnWithoutRepeatsUntilTheirCategoryIsEmptied()
	{
		Play("easy", "easy", "easy", "easy", "easy", "easy");
		string[] drawn = Words.Select(word => word.GetCurrentText()).ToArray();
		// Six easy patterns draw from five easy words: the first five are all different, and only
		// the sixth repeats one. Typing all six words in one string clears every pattern.
		Assert.Equal(new[] { "book", "page", "pen", "tale", "tome" }, drawn.Take(5).OrderBy(word => word));
		Assert.Contains(drawn[5], drawn.Take(5));

		Press(KeyCode.Space);
		Type(string.Concat(drawn));

		Assert.All(Words, word => Assert.True(Cleared(word)));
	}

	[Theory]
	[InlineData("french", "azerty", "chat", "qsdf")]
	[InlineData("german", "qwertz", "pen", "glad")]
	public void B5_ALanguageOrKeyboardChangeReloadsTheDictionariesOrTheirFallback(string language, string keyboard, string easy_word, string home_row_word)
	{
		Boot();
		// The French file has only an easy category with one padded mixed-case word, the azerty
		// file only home_row; the words come out trimmed and in lower case, and the German case,
		// with no file registered, keeps the default words.
		Engine.RegisterResource("TextAsset/dictionaries_french", new TextAsset("{\"dictionaries\":[{\"name\":\"easy\",\"words\":[\" Chat \"]}]}"));
		Engine.RegisterResource("TextAsset/dictionaries_azerty", new TextAsset("{\"dictionaries\":[{\"name\":\"home_row\",\"words\":[\"QSDF\"]}]}"));
		List<bool> complete = new List<bool>();
		// Each load records whether both categories exist; the two changes must give two complete
		// loads, with any unknown category answering NO_WORD.
		DictionaryList.OnDictionaryLoaded += () => complete.Add(DictionaryList.HasCategory("easy") && DictionaryList.HasCategory("home_row"));

		GAMEOBJECT_MANAGER.ProfileManager.ChangeLanguage(language);
		GAMEOBJECT_MANAGER.ProfileManager.ChangeKeyboard(keyboard);

		Assert.Contains(easy_word, Enumerable.Range(0, 5).Select(i => DictionaryList.GetRandomizedWord("easy")));
		Assert.Contains(home_row_word, Enumerable.Range(0, 5).Select(i => DictionaryList.GetRandomizedWord("home_row")));
		Assert.Equal("NO_WORD", DictionaryList.GetRandomizedWord("unknown"));
		Assert.Equal(new[] { true, true }, complete);
	}

	[Fact]
	public void B6_TypedLanguageOptionRelocalisesTheTexts()
	{
		Play();
		// The French sentence file maps scene_hub_title; the non-typeable title shows the English
		// text first and the French text after the change, and the typed entry keyed by the same
		// sentence must then be typed as le hub.
		Engine.RegisterResource("TextAsset/sentences_french", new TextAsset("{\"scene_hub_title\":\"Le Hub\"}"));
		TextMeshProUGUI title = BOOT.Text(Find("CONTENT"), "Title", "scene_hub_title", typeof(INTERFACE_NON_TYPEABLE_TEXT));
		List<string> clicks = new List<string>();
		Entry("scene_hub_title", clicks);
		// The gameplay options, closed: their language entry is typed.
		INTERFACE_OPTION_GAMEPLAY options = BOOT.Node(null, "GameplayOptions").AddComponent<INTERFACE_OPTION_GAMEPLAY>();
		options.LanguageArray = new string[] { "english", "french" };
		// Typing language calls the right-arrow handler, moving from english to french in
		// LanguageArray.
		BOOT.Word(Find("CONTENT"), "language").GetComponent<Button>().onClick.AddListener(options.OnLanguageRightButtonPressed);
		Run(0.1f);
		Assert.Equal("The Hub", title.text);

		Type("language");
		Assert.Equal("Le Hub", title.text);

		Type("le hub");
		Assert.Equal(new[] { "scene_hub_title" }, clicks);
	}
}
