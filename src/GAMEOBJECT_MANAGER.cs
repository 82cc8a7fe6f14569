/*
 * Keeps a scene-wide registry of manager components and key scene objects in static members, so
 * other code can reach them without its own lookups. AquireReferences fills them by searching the
 * scene by name and tag, and Start runs it once. Properties backed by private fields re-run the
 * whole search on any read while their field is null, so they also work when read before Start.
 * The plain public fields have no such fallback and stay null until a search has run. Start also
 * hides a debug error object and makes any error-level log message show it again.
 */
using UnityEngine;

public class GAMEOBJECT_MANAGER : MonoBehaviour
{
	#region public static fields
	public static AUDIO_MANAGER AudioManager;
	public static COLLECTIBLE_MANAGER CollectibleManager;
	public static SCORE_COMBO_MANAGER ComboManager;
	public static DIFFICULTY_MANAGER DifficultyManager;
	public static GAME_CONTROLLER GameController;
	public static HUD_MANAGER HudManager;
	public static INTERFACE_FADER InterfaceFader;
	public static MAGIC_MANAGER MagicManager;
	public static REWARD_MANAGER RewardManager;
	public static GameObject RootObject;
	public static GameObject Player;
	public static SCORE_MANAGER ScoreManager;
	public static SKILL_MANAGER SkillManager;
	public static STATISTICS_MANAGER StatisticsManager;
	public static VOICEOVER_MANAGER VoiceOverManager;
	#endregion
	#region private static fields
	static CONTROLS_CONTAINER _ControlsManager;
	static Map _CurrentLevel;
	static Camera _FrustumCamera;
	static CAMERA_MAIN _MainCamera;
	static PLAYER_PROFILE_MANAGER _ProfileManager;
	static TILE_ORGANIZER _TileManagerLayer;
	static TYPING_MANAGER _TypingManager;
	#endregion
	#region public properties
	/// <summary>
	/// While the field is null, every read repeats the full scene search, so an object missing from
	/// the scene costs a search on each access.
	/// </summary>
	public static CONTROLS_CONTAINER ControlsManager { get { if (_ControlsManager == null) { AquireReferences(); } return _ControlsManager; }
		private set { _ControlsManager = value; }
	}
	public static Map CurrentLevel { get { if (_CurrentLevel == null) { AquireReferences(); } return _CurrentLevel; }
		private set { _CurrentLevel = value; }
	}
	public static Camera FrustumCamera { get { if (_FrustumCamera == null) { AquireReferences(); } return _FrustumCamera; }
		private set { _FrustumCamera = value; }
	}
	public static CAMERA_MAIN MainCamera { get { if (_MainCamera == null) { AquireReferences(); } return _MainCamera; }
		private set { _MainCamera = value; }
	}
	public static PLAYER_PROFILE_MANAGER ProfileManager { get { if (_ProfileManager == null) { AquireReferences(); } return _ProfileManager; }
		private set { _ProfileManager = value; }
	}	
	public static TILE_ORGANIZER TileManagerLayer { get { if (_TileManagerLayer == null) { AquireReferences(); } return _TileManagerLayer; }
		private set { _TileManagerLayer = value; }
	}
	public static TYPING_MANAGER TypingManager { get { if (_TypingManager == null) { AquireReferences(); } return _TypingManager; }
		private set { _TypingManager = value; }
	}
	#endregion
	
	#region public static methods
	/// <summary>
	/// Most references are assigned only when their object is found, so a failed search keeps the
	/// earlier value. RootObject and Player are assigned directly and can become null.
	/// </summary>
	public static void AquireReferences()
	{
		GameObject game_controller = GameObject.Find("GameController");
		
		RootObject = GameObject.Find("CONTENT");
		// Set only while still null, so the first fader found is kept for later searches.
		if (InterfaceFader == null && game_controller != null)
		{
			InterfaceFader = game_controller.transform.Find("/main_parent/HUDManager/FaderCanvas").GetComponent<INTERFACE_FADER>();
		}
		if (RootObject != null)
		{
			CurrentLevel = RootObject.GetComponent<Map>();
		}
		Player = GameObject.Find("CameraLookAtPoint");
		if (GameObject.Find("MainCamera") != null)
		{
			MainCamera = GameObject.Find("MainCamera").GetComponent<CAMERA_MAIN>();
		}
		if (GameObject.Find("FrustumCamera") != null)
		{
			FrustumCamera = GameObject.Find("FrustumCamera").GetComponent<Camera>();
		}
		if (GameObject.Find("HUDManager") != null)
		{
			HudManager = GameObject.Find("HUDManager").GetComponent<HUD_MANAGER>();	
		}
		
		// Unity's bool conversion treats a destroyed object as false, the same as a missing one.
		if (game_controller)
		{
			// All of these components are read from the single GameController object, and any it
			// lacks come back null.
			GameController = game_controller.GetComponent<GAME_CONTROLLER>();
			MagicManager = game_controller.GetComponent<MAGIC_MANAGER>();
			TypingManager = game_controller.GetComponent<TYPING_MANAGER>();
			ControlsManager = game_controller.GetComponent<CONTROLS_CONTAINER>();
			RewardManager = game_controller.GetComponent<REWARD_MANAGER>();
			ScoreManager = game_controller.GetComponent<SCORE_MANAGER>();
			ComboManager = game_controller.GetComponent<SCORE_COMBO_MANAGER>();
			SkillManager = game_controller.GetComponent<SKILL_MANAGER>();
			CollectibleManager = game_controller.GetComponent<COLLECTIBLE_MANAGER>();
			DifficultyManager = game_controller.GetComponent<DIFFICULTY_MANAGER>();
			VoiceOverManager = game_controller.GetComponent<VOICEOVER_MANAGER>();
			StatisticsManager = game_controller.GetComponent<STATISTICS_MANAGER>();
			AudioManager = game_controller.GetComponent<AUDIO_MANAGER>();
		}
		
		if (GameObject.FindGameObjectWithTag("ProfileManager"))
		{
			ProfileManager = GameObject.FindGameObjectWithTag("ProfileManager").GetComponent<PLAYER_PROFILE_MANAGER>();
		}
		
		// Whether the TileManager lookup runs depends on an object tagged AllTile being present,
		// not on the TileManager object itself.
		if (GameObject.FindGameObjectWithTag("AllTile"))
		{
			TileManagerLayer = GameObject.Find("TileManager").GetComponent<TILE_ORGANIZER>();
		}
	}
	/// <summary>
	/// Reads the backing field, so unlike the TileManagerLayer property it never starts a search.
	/// </summary>
	public static bool HasTileManagerLayer()
	{
		return _TileManagerLayer != null;
	}
	public static bool HasTypingManager()
	{
		return _TypingManager != null;
	}
	#endregion
	#region private fields
	GameObject ErrorText;
	#endregion
	#region events methods
	/// <summary>
	/// Only LogType.Error turns the overlay on. Exceptions, assertions and warnings leave it as it
	/// is.
	/// </summary>
	void Application_logMessageReceived (string condition, string stackTrace, LogType type)
	{
		if(type == LogType.Error && ErrorText != null)
		{
			ErrorText.SetActive(true);
		}	
	}
	#endregion
	#region unity methods
	void Awake ()
	{
		
	}
	void Start()
	{
		// The error object is found and hidden before the log handler is attached, so an error
		// logged later can show it.
		ErrorText = GameObject.Find("DEBUG_ERROR");
		if (ErrorText != null)
			ErrorText.SetActive(false);

		Application.logMessageReceived += Application_logMessageReceived;
		
		AquireReferences();
	}
	

	
	void Update()
	{
		// True only on the frame F2 is released, and only while neither Alt key is held.
		if (Input.GetKeyUp(KeyCode.F2) && !Input.GetKey(KeyCode.LeftAlt) && !Input.GetKey(KeyCode.RightAlt))
		{
		}
	}
	#endregion
}
