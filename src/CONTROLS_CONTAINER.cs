/*
 * Keeps, for each game control, the list of keyboard keys bound to it, and answers per-frame input
 * queries through Unity's Input class. Initialize picks a JSON text resource from the current
 * profile's keyboard layout and falls back to the qwerty file. DecodeJsonInput then fills a
 * dictionary keyed by the control's integer value. The Is... queries and GetInputDirection return
 * false while ControlsAvailable is off. That flag is cleared on scene load and player death and
 * set on game start and respawn. A profile keyboard change reloads the whole mapping.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class CONTROLS_CONTAINER : MonoBehaviour
{
	#region Public Members

	public string BaseFilename = "controls";

	#endregion

	#region Public Methods

	/// <summary>
	/// Reads the dictionary directly without checking ControlsAvailable, so a control absent from
	/// the loaded file throws KeyNotFoundException.
	/// </summary>
	public List<KeyCode> GetControlKey(CONTROL_NAME control_name)
	{

		return ControlsArray[(int)control_name];
	}

	/// <summary>
	/// Straight controls give unit axis steps on the XZ plane, while the Alt controls give
	/// diagonals of length about 1.41 that are not normalized here; AltUp, for example, yields
	/// (-1,0,1), and any other control yields zero.
	/// </summary>
	public Vector3 GetDirectionForControl(CONTROL_NAME control)
	{
		Vector3 control_direction;

		switch (control)
		{
			case CONTROL_NAME.RightDown: control_direction = new Vector3(1, 0, 0); break;
			case CONTROL_NAME.LeftUp: control_direction = new Vector3(-1, 0, 0); break;

			case CONTROL_NAME.LeftDown: control_direction = new Vector3(0, 0, -1); break;
			case CONTROL_NAME.RightUp: control_direction = new Vector3(0, 0, 1); break;

			case CONTROL_NAME.AltUp: control_direction = new Vector3(-1, 0, 1); break;
			case CONTROL_NAME.AltDown: control_direction = new Vector3(1, 0, -1); break;
			case CONTROL_NAME.AltLeft: control_direction = new Vector3(-1, 0, -1); break;
			case CONTROL_NAME.AltRight: control_direction = new Vector3(1, 0, 1); break;

			default: control_direction = Vector3.zero; break;
		}

		return control_direction;
	}

	/// <summary>
	/// Sums the vectors of all held movement controls and normalizes the total, so holding
	/// RightDown (1,0,0) and RightUp (0,0,1) gives about (0.707,0,0.707). Opposite keys such as
	/// LeftUp plus RightDown cancel to zero, which Normalize leaves at zero, yet the method still
	/// returns true.
	/// </summary>
	public bool GetInputDirection(out Vector3 direction_vector)
	{
		bool some_input = false;
		direction_vector = Vector3.zero;

		if (ControlsAvailable == false)
		{
			return false;
		}

		// Check for active control inputs to build our direction envelope.
		for (CONTROL_NAME i = CONTROL_NAME.LeftUp; i <= CONTROL_NAME.AltRight; i++)
		{
			// Every enum value from LeftUp through AltRight, in numeric order, must have an entry
			// in the dictionary, or this lookup throws.
			if (IsControlPressed(i) == true)
			{
				Vector3 movement_vector = GetDirectionForControl(i);
				if (movement_vector != Vector3.zero)
				{
					direction_vector += movement_vector;
					some_input = true;
				}
			}
		}
		// Normalize it just in case.
		direction_vector.Normalize();

		return some_input;

	}

	/// <summary>
	/// True only on the frame any bound key went down.
	/// </summary>
	public bool IsControlJustPressed(CONTROL_NAME control)
	{
		if (ControlsAvailable == false)
		{
			return false;
		}

		List<KeyCode> control_array = ControlsArray[(int)control];
		foreach (KeyCode key in control_array)
		{
			if (Input.GetKeyDown(key) == true)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// True only on the frame any bound key came up.
	/// </summary>
	public bool IsControlJustReleased(CONTROL_NAME control)
	{
		if (ControlsAvailable == false)
		{
			return false;
		}

		List<KeyCode> control_array = ControlsArray[(int)control];
		foreach (KeyCode key in control_array)
		{
			if (Input.GetKeyUp(key) == true)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// True on every frame any bound key is held.
	/// </summary>
	public bool IsControlPressed(CONTROL_NAME control)
	{
		if (ControlsAvailable == false)
		{
			return false;
		}

		List<KeyCode> control_array = ControlsArray[(int)control];
		foreach (KeyCode key in control_array)
		{
			if (Input.GetKey(key) == true)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Behaves the same as IsControlJustPressed(CONTROL_NAME.ToggleSprint).
	/// </summary>
	public bool IsToggleSprintPressed()
	{
		if (ControlsAvailable == false)
		{
			return false;
		}

		List<KeyCode> control_array = ControlsArray[(int)CONTROL_NAME.ToggleSprint];
		foreach (KeyCode key in control_array)
		{
			if (Input.GetKeyDown(key) == true)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Behaves the same as IsControlJustPressed(CONTROL_NAME.ToggleWrite).
	/// </summary>
	public bool IsToggleWritePressed()
	{
		if (ControlsAvailable == false)
		{
			return false;
		}

		List<KeyCode> control_array = ControlsArray[(int)CONTROL_NAME.ToggleWrite];
		foreach (KeyCode key in control_array)
		{
			if (Input.GetKeyDown(key) == true)
			{
				return true;
			}
		}
		return false;
	}

	#endregion

	#region Private Members


	private Dictionary<int, List<KeyCode>> _ControlsArray;
	/// <summary>
	/// On first access while the backing field is null, the getter builds the mapping by running
	/// Initialize; Initialize itself replaces the dictionary through the setter.
	/// </summary>
	private Dictionary<int, List<KeyCode>> ControlsArray
	{
		get
		{
			if (_ControlsArray == null)
			{
				_ControlsArray = new Dictionary<int, List<KeyCode>>();
				Initialize();
			}
			return _ControlsArray;
		}
		set { _ControlsArray = value; }
	}

	/// <summary>
	/// Starts false, so every guarded query stays inert until the game-start or respawn event
	/// fires.
	/// </summary>
	private bool ControlsAvailable;

	#endregion

	#region MonoBehaviour

	private void Awake()
	{
		// The mapping is loaded before any subscription, so ProfileManager, GameController and the
		// Player with its PLAYER_MOVEMENT must already exist when Awake runs.
		Initialize();

		GAMEOBJECT_MANAGER.ProfileManager.OnKeyboardChanged += ProfileManager_OnKeyboardChanged;
		GAMEOBJECT_MANAGER.GameController.OnSceneWillLoad += GameController_OnSceneWillLoad;
		GAMEOBJECT_MANAGER.GameController.OnGameStart += GameController_OnGameStart;
		GAMEOBJECT_MANAGER.Player.GetComponent<PLAYER_MOVEMENT>().OnPlayerDeath += this.CONTROLS_CONTAINER_OnPlayerDeath;
		GAMEOBJECT_MANAGER.Player.GetComponent<PLAYER_MOVEMENT>().OnPlayerWillRespawn += this.CONTROLS_CONTAINER_OnPlayerWillRespawn;

	}

	private void CONTROLS_CONTAINER_OnPlayerDeath()
	{
		ControlsAvailable = false;
	}

	private void CONTROLS_CONTAINER_OnPlayerWillRespawn()
	{
		ControlsAvailable = true;
	}

	/// <summary>
	/// Expects a top-level "controls" object whose values are either a single key name or an array
	/// of key names; for example {"controls":{"LeftUp":["w","UpArrow"]}} maps LeftUp to W and
	/// UpArrow.
	/// </summary>
	private void DecodeJsonInput(Hashtable input_hashtable)
	{
		Hashtable controlsHashTable = input_hashtable["controls"] as Hashtable;
		foreach (String key in controlsHashTable.Keys)
		{
			CONTROL_NAME control_name = CONTROL_NAME.None;
			List<KeyCode> control_keycode = new List<KeyCode>();
			ArrayList control_value_array = controlsHashTable[key] as ArrayList;

			try
			{
				// Matching ignores case, and an unknown control name is logged and skipped.
				control_name = (CONTROL_NAME)Enum.Parse(typeof(CONTROL_NAME), key, true);
			}
			catch (Exception ex)
			{
				Debug.LogWarning(ex.Message);
				// if this control is not supported go to the next key
				continue;
			}

			// if there are multiple control keys, we'll parse them all
			if (control_value_array != null)
			{
				// Each array element must be a string naming a KeyCode; a bad key name is not
				// caught and aborts the rest of the decode.
				foreach (String control_value in control_value_array)
				{
					control_keycode.Add((KeyCode)Enum.Parse(typeof(KeyCode), control_value.ToString(), true));
				}
			}
			else
			{
				control_keycode.Add((KeyCode)Enum.Parse(typeof(KeyCode), controlsHashTable[key].ToString(), true));

			}

			// Add throws if two JSON keys resolve to the same control, for instance names
			// differing only in case.
			ControlsArray.Add((int)control_name, control_keycode);
		}
	}

	private void GameController_OnGameStart()
	{
		ControlsAvailable = true;
	}

	private void GameController_OnSceneWillLoad(string scene_name)
	{
		ControlsAvailable = false;
	}

	private void Initialize()
	{
		TextAsset controls_asset = null;
		// Replacing the dictionary wholesale drops bindings from a previous layout before the new
		// file is decoded.
		ControlsArray = new Dictionary<int, List<KeyCode>>();

		// Depending on the keyboard that is active, we'll load the corresponding controls file

		controls_asset = Resources.Load<TextAsset>("TextAsset/" + BaseFilename + "_" + GAMEOBJECT_MANAGER.ProfileManager.GetCurrentProfile().KeyboardLayout);

		if (controls_asset == null)
		{
			controls_asset = Resources.Load<TextAsset>("TextAsset/" + BaseFilename + "_qwerty");
		}

		DecodeJsonInput(MiniJSON.jsonDecode(controls_asset.text) as Hashtable);
	}

	private void LateUpdate()
	{

	}

	private void ProfileManager_OnKeyboardChanged(string new_keyboard)
	{
		// The new layout is read back from the current profile, not from the event argument.
		Initialize();
	}

	#endregion
}

public class Controls_List
{
}
