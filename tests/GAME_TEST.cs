// The tests' shared part: each test boots a fresh game on its own save folder through the host's boot, then plays it
// frame by frame, typing and pressing keys as a player does.
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// xUnit makes a new instance per test, so each test gets its own save folder. Dispose deletes it.
/// Tests run one at a time because the game's state is static.
/// </summary>
public abstract class GAME_TEST : IDisposable
{
	protected readonly string SaveFolder = Path.Combine(Path.GetTempPath(), "game_test_" + Guid.NewGuid().ToString("N"));

	protected static GAME_CONTROLLER Game
	{
		get { return GAMEOBJECT_MANAGER.GameController; }
	}

	protected static GameObject Player
	{
		get { return GAMEOBJECT_MANAGER.Player; }
	}

	// Boots into the first scene; every level scene gets the blank level plus what fill_content adds to its CONTENT.
	protected void Boot(Action<string, GameObject> fill_content = null)
	{
		// Every static delegate field in the game's assembly is cleared, so handlers subscribed
		// during an earlier boot are not called again on destroyed objects.
		foreach (Type type in typeof(GAME_CONTROLLER).Assembly.GetTypes())
		{
			foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
			{
				if (typeof(Delegate).IsAssignableFrom(field.FieldType))
				{
					field.SetValue(null, null);
				}
			}
		}
		// The same folder on a second call is what makes Boot a restart.
		BOOT.Start(SaveFolder);
		if (fill_content != null)
		{
			// Without fill_content the scene builder is left as it is.
			Engine.SceneBuilder = scene_name => BOOT.BuildLevel(scene_name, content => fill_content(scene_name, content));
		}
		// Same wait as LoadScene, long enough for the first scene to be playable.
		Run(3.5f);
	}

	protected static void Run(float seconds)
	{
		BOOT.Run(seconds);
	}

	// Loads a scene through the loading screen and waits until it is playable.
	protected static void LoadScene(string scene_name)
	{
		Game.LoadScene(scene_name);
		Run(3.5f);
	}

	// Types the text one character a frame, as the keyboard gives it.
	protected static void Type(string text)
	{
		foreach (char letter in text)
		{
			// One character per frame, plus a last frame so the finished word is handled.
			Engine.Type(letter.ToString());
			Engine.Frame(BOOT.FrameTime);
		}
		Engine.Frame(BOOT.FrameTime);
	}

	protected static void Press(KeyCode key)
	{
		// Down and up fall in separate frames so both are seen.
		Engine.Press(key);
		Engine.Frame(BOOT.FrameTime);
		Engine.Release(key);
		Engine.Frame(BOOT.FrameTime);
	}

	// Plays a part of the game on a system whose decimal separator is a comma.
	protected static void UnderCommaDecimalCulture(Action play)
	{
		CultureInfo culture = CultureInfo.CurrentCulture;
		CultureInfo.CurrentCulture = new CultureInfo("fr-FR");
		try
		{
			play();
		}
		finally
		{
			// Restored in finally so a failing play does not change the culture of later tests.
			CultureInfo.CurrentCulture = culture;
		}
	}

	protected static GameObject Find(string path)
	{
		return GameObject.Find(path);
	}

	public void Dispose()
	{
		Engine.Reset();
		if (Directory.Exists(SaveFolder))
		{
			Directory.Delete(SaveFolder, true);
		}
	}
}
