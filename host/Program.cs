// The start: boots the game, then runs frames, feeding each console line as typed characters and as presses of their keys
// (the controls file binds some of them), until the game quits or the input ends. The game's log goes to the console.
using System;
using System.IO;
using UnityEngine;

public static class Program
{
	public static void Main(string[] args)
	{
		DictionaryList.OnDictionaryLoaded += delegate { Console.WriteLine("Dictionaries loaded"); };
		BOOT.Start(Path.Combine(Path.GetTempPath(), "TypingAdventure"));

		PLAYER_PREFERENCE profile = GAMEOBJECT_MANAGER.ProfileManager.GetCurrentProfile();
		Console.WriteLine("Profile " + profile.ProfileName + ": " + profile.Language + ", " + profile.KeyboardLayout);
		string loading_scene = null;
		GAMEOBJECT_MANAGER.GameController.OnSceneWillLoad += delegate (string scene_name) { loading_scene = scene_name; Console.WriteLine("Loading " + scene_name); };
		GAMEOBJECT_MANAGER.GameController.OnGameStart += delegate { Console.WriteLine("Scene started: " + loading_scene); };
		GAMEOBJECT_MANAGER.TypingManager.OnWritingModeChanged += delegate (bool it_can_write) { Console.WriteLine(it_can_write ? "Typing mode" : "Moving mode"); };
		GAMEOBJECT_MANAGER.TypingManager.OnWrittenWordChanged += delegate (string typed, int previous_length, INTERACTABLE_TEXT target) { Console.WriteLine("Typed: " + typed); };
		GAMEOBJECT_MANAGER.TypingManager.OnMisType += delegate { Console.WriteLine("Mistyped"); };
		BOOT.Run(4f);

		string line;
		while (!Engine.QuitRequested && (line = Console.ReadLine()) != null)
		{
			foreach (char letter in line + "\n")
			{
				KeyCode key = KeyOf(letter);
				Engine.Type(letter == '\n' ? "" : letter.ToString());
				Engine.Press(key);
				BOOT.Run(BOOT.FrameTime);
				Engine.Release(key);
				BOOT.Run(BOOT.FrameTime);
			}
			BOOT.Run(1f);
		}
	}

	static KeyCode KeyOf(char letter)
	{
		char lower = char.ToLowerInvariant(letter);
		if (lower >= 'a' && lower <= 'z')
		{
			return KeyCode.A + (lower - 'a');
		}
		if (letter >= '0' && letter <= '9')
		{
			return KeyCode.Alpha0 + (letter - '0');
		}
		return letter == ' ' ? KeyCode.Space : letter == '\n' ? KeyCode.Return : KeyCode.None;
	}
}
