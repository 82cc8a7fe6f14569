/*
 * Runs debug cheats bound to F1–F12, with three inspector-set tables chosen by holding Ctrl,
 * Shift, or both. Each table entry is a command string that ParseFunction splits on '&'. Most
 * commands act at once, while scene opening and skill reset only set flags. Execute consumes those
 * flags on a frame with no modifier held, and a world reset waits for the next OnSceneLoaded
 * event. Nothing runs when the game controller reports a Steam release.
 */
using System;
using UnityEngine;

public class DEBUG_CHEAT_HANDLER : MonoBehaviour
{
	#region Public Members

	// FKeys - Control
	public string[] FKeyFunctions = new String[12];
	// FKeys - Shifted
	public string[] ShiftedFKeyFunctions = new String[12];
	// FKeys - Control + Shift
	public string[] ControlShiftedFKeyFunctions = new String[12];

	#endregion

	#region Public Methods


	/// <summary>
	/// The integer is cast to MAGIC_TYPE without a range check.
	/// </summary>
	public void DEBUG_AddMagicType(int magic_type)
	{
		GAMEOBJECT_MANAGER.MagicManager.UnlockMagic((MAGIC_TYPE)magic_type);
	}

	public void KillAllEnemies()
	{
		// Only active enemies in loaded scenes are found and killed.
		COMBAT_ENEMY[] all_enemies = FindObjectsOfType<COMBAT_ENEMY>();

		foreach (COMBAT_ENEMY enemy in all_enemies)
		{
			enemy.Kill();
		}
	}

	public void ResetTimeDilation()
	{
		Time.timeScale = 1f;
	}

	/// <summary>
	/// Each call reveals ten consecutive layers and advances LayerIndex, so the first call covers
	/// layers 0–9 and the next covers 10–19.
	/// </summary>
	public void RevealNextTiles()
	{
		for (int i = 0; i < 10; i++)
		{
			GAMEOBJECT_MANAGER.TileManagerLayer.RevealTilesLayer(LayerIndex, 200);
			LayerIndex++;
		}

	}

	public void ToggleMoveCheatMode()
	{
		GAMEOBJECT_MANAGER.Player.GetComponent<PLAYER_MOVEMENT>().DEBUG_ToggleMoveCheat();
		GAMEOBJECT_MANAGER.Player.GetComponent<PLAYER_MOVEMENT>().DEBUG_ResetMovementLock();
	}

	#endregion

	#region Private Members

	/// <summary>
	/// These pending flags are set by ParseFunction and cleared by Execute or by the scene-loaded
	/// handler.
	/// </summary>
	private bool ItMustOpenScene = false;
	private bool ItMustResetSkill = false;
	private bool ItMustResetWorlds = false;
	private string SceneToOpen;
	private int LayerIndex = 0;

	#endregion

	#region MonoBehaviour

	private void Awake()
	{
		GAMEOBJECT_MANAGER.GameController.OnSceneLoaded += GameController_OnSceneLoaded;
	}

	/// <summary>
	/// Runs every frame with no modifier held and clears the flags afterwards, so each queued
	/// action fires once. Pressing Ctrl+F1 with "open_scene:X&amp;reset_skill" loads X and resets
	/// skills on the first frame after Ctrl is released.
	/// </summary>
	private void Execute()
	{
		if (ItMustOpenScene == true)
		{
			// The spawn point is cleared before loading.
			GAMEOBJECT_MANAGER.Player.GetComponent<PLAYER_MOVEMENT>().NextSpawnPoint = string.Empty;
			GAMEOBJECT_MANAGER.GameController.LoadScene(SceneToOpen);
		}

		if (ItMustResetSkill == true)
		{
			GAMEOBJECT_MANAGER.SkillManager.ResetSkills();
		}
		ItMustOpenScene = false;
		ItMustResetSkill = false;
	}

	private void GameController_OnSceneLoaded()
	{
		// A world reset applies to whichever scene loads next, so pairing it with open_scene
		// resets the newly opened world.
		if (ItMustResetWorlds == true)
		{
			GAMEOBJECT_MANAGER.TileManagerLayer.ResetWorld();
			ItMustResetWorlds = false;
		}
	}

	/// <summary>
	/// Commands take the form name or name:arg[:arg] and are matched by prefix. A missing argument
	/// or a bad number throws and skips the remaining commands in the entry. An empty entry matches
	/// nothing.
	/// </summary>
	private void ParseFunction(string fkey_function)
	{
		string[] cheat_functions = fkey_function.Split('&');

		foreach (string cheat_function in cheat_functions)
		{
			string[] cheat_pieces = null;
			if (cheat_function.StartsWith("open_scene"))
			{
				cheat_pieces = cheat_function.Split(':');
				// The scene load itself is deferred, but unpausing, completing the tutorial and
				// unlocking typing mode happen immediately.
				SceneToOpen = cheat_pieces[1];
				ItMustOpenScene = true;
				GAMEOBJECT_MANAGER.GameController.GameIsPaused = false;
				GAMEOBJECT_MANAGER.ProfileManager.SetTutorialIsComplete(true);
				GAMEOBJECT_MANAGER.TypingManager.UnlockTypingMode();
			}
			else if (cheat_function.StartsWith("reset_skill"))
			{
				ItMustResetSkill = true;
			}
			else if (cheat_function.StartsWith("reset_world"))
			{
				ItMustResetWorlds = true;
			}
			else if (cheat_function.StartsWith("unlock_skill"))
			{
				cheat_pieces = cheat_function.Split(':');
				GAMEOBJECT_MANAGER.SkillManager.UnlockSkill((LEVELABLE_ATTRIBUTE)Enum.Parse(typeof(LEVELABLE_ATTRIBUTE), cheat_pieces[1]));
			}
			else if (cheat_function.StartsWith("level_up_skill"))
			{
				cheat_pieces = cheat_function.Split(':');
				GAMEOBJECT_MANAGER.SkillManager.UnlockSkill((LEVELABLE_ATTRIBUTE)Enum.Parse(typeof(LEVELABLE_ATTRIBUTE), cheat_pieces[1]));
				GAMEOBJECT_MANAGER.SkillManager.LevelSkillUp((LEVELABLE_ATTRIBUTE)Enum.Parse(typeof(LEVELABLE_ATTRIBUTE), cheat_pieces[1]), true);
			}
			else if (cheat_function.StartsWith("set_skill_level"))
			{
				cheat_pieces = cheat_function.Split(':');
				GAMEOBJECT_MANAGER.SkillManager.UnlockSkill((LEVELABLE_ATTRIBUTE)Enum.Parse(typeof(LEVELABLE_ATTRIBUTE), cheat_pieces[1]));
				// "set_skill_level:NAME:3" unlocks the named skill and then sets it to level 3.
				GAMEOBJECT_MANAGER.SkillManager.SetSkillLevel((LEVELABLE_ATTRIBUTE)Enum.Parse(typeof(LEVELABLE_ATTRIBUTE), cheat_pieces[1]), int.Parse(cheat_pieces[2]), true);
			}
			else if (cheat_function.StartsWith("move_cheat"))
			{
				ToggleMoveCheatMode();
			}
			else if (cheat_function.StartsWith("add_points"))
			{
				cheat_pieces = cheat_function.Split(':');
				GAMEOBJECT_MANAGER.ScoreManager.DEBUG_AddInspirationPoint(int.Parse(cheat_pieces[1]));
			}
			else if (cheat_function.StartsWith("kill_all"))
			{
				KillAllEnemies();
			}
			else if (cheat_function.StartsWith("speed_up"))
			{
				cheat_pieces = cheat_function.Split(':');
				// Changes accumulate: speed_up:0.5 from the normal scale of 1 gives 1.5, and
				// speed_reset restores 1.
				Time.timeScale += float.Parse(cheat_pieces[1]);
			}
			else if (cheat_function.StartsWith("speed_down"))
			{
				cheat_pieces = cheat_function.Split(':');
				Time.timeScale -= float.Parse(cheat_pieces[1]);
			}
			else if (cheat_function.StartsWith("speed_reset"))
			{
				ResetTimeDilation();
			}
			else if (cheat_function.StartsWith("reveal_zone"))
			{
				RevealNextTiles();
			}
			else if (cheat_function.StartsWith("change_language"))
			{
				cheat_pieces = cheat_function.Split(':');
				GAMEOBJECT_MANAGER.ProfileManager.ChangeLanguage(cheat_pieces[1]);
			}
			else if (cheat_function.StartsWith("difficulty_up"))
			{
				cheat_pieces = cheat_function.Split(':');
				GAMEOBJECT_MANAGER.DifficultyManager.CurrentDifficultyLevel += int.Parse(cheat_pieces[1]);
			}

			else if (cheat_function.StartsWith("difficulty_down"))
			{
				cheat_pieces = cheat_function.Split(':');
				GAMEOBJECT_MANAGER.DifficultyManager.CurrentDifficultyLevel -= int.Parse(cheat_pieces[1]);
			}
		}
	}

	/// <summary>
	/// Ctrl+Shift is tested first so it does not also fire the Shift-only or Ctrl-only table. Table
	/// index i maps to KeyCode.F1 + i, and commands fire when that key is released.
	/// </summary>
	private void Update()
	{
		int index = 0;
		bool control_key = Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);
		bool shift_key = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);

		// This returns before any key check, so the End-key pin removal is disabled as well.
		if (GAMEOBJECT_MANAGER.GameController.ItIsSteamRelease == true)
			return;

		if (Input.GetKeyUp(KeyCode.End) == true)
		{ 
			DEBUG_PIN_SPAWNER.RemoveAllPins();
		}
		
		if (control_key == true && shift_key == true)
		{
			foreach (string cheat_function in ControlShiftedFKeyFunctions)
			{
				if (Input.GetKeyUp(KeyCode.F1 + index) == true)
				{
					ParseFunction(cheat_function);
				}
				index++;
			}
		}
		else if (shift_key == true)
		{
			foreach (string cheat_function in ShiftedFKeyFunctions)
			{
				if (Input.GetKeyUp(KeyCode.F1 + index) == true)
				{
					ParseFunction(cheat_function);
				}
				index++;
			}
		}
		else if (control_key == true)
		{
			foreach (string cheat_function in FKeyFunctions)
			{
				if (Input.GetKeyUp((KeyCode.F1 + index)) == true)
				{
					ParseFunction(cheat_function);
				}
				index++;
			}
		}
		else
		{

			// Queued actions wait until both Ctrl and Shift are let go.
			Execute();
		}
	}

	#endregion
}
