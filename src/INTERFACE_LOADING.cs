/*
 * Drives the loading screen shown between scenes. When the game controller announces a scene load,
 * the forward transition plays. When that finishes, the main screen appears with the target
 * scene's localised name and OnLoadingDisplayed fires. Update keeps the screen up for at least two
 * seconds and until the controller reports the game has started. It then plays the backward
 * transition, hides the screen and the first-image cover, and fires OnLoadingRemoved.
 */
using UnityEngine;

public class INTERFACE_LOADING : INTERFACE_BASE
{
	private EFFECT_TRANSITION ForwardTransition;
	private EFFECT_TRANSITION BackwardTransition;
	private GameObject MainLoadingScreen;
	private GameObject FirstImageCover;
	private INTERFACE_NON_TYPEABLE_TEXT DungeonNameText;

	private string NextScene;

	private float LoadingTimer;
	/// <summary>
	/// Set by OnGameStart and cleared on each scene load. Together with LoadingTimer it gates the
	/// removal of the loading screen.
	/// </summary>
	private bool ItIsReady = false;

	public event VoidHandler OnLoadingDisplayed;
	public event VoidHandler OnLoadingRemoved;

	protected override void Awake()
	{
		base.Awake();

		GAMEOBJECT_MANAGER.GameController.OnSceneWillLoad += GameController_OnSceneWillLoad;
		GAMEOBJECT_MANAGER.GameController.OnGameStart += GameController_OnGameStart;
		ForwardTransition = transform.Find("LoadingTransitionScreen/LoadingPreScreen").GetComponent<EFFECT_TRANSITION>();
		BackwardTransition = transform.Find("LoadingTransitionScreen/LoadingPostScreen").GetComponent<EFFECT_TRANSITION>();
		MainLoadingScreen = transform.Find("MainLoadingScreen").gameObject;
		FirstImageCover = transform.Find("FirstImageCover").gameObject;
		DungeonNameText = transform.Find("MainLoadingScreen/DungeonName").GetComponent<INTERFACE_NON_TYPEABLE_TEXT>();
		// The cover starts visible and stays up until the loading screen is first removed.
		FirstImageCover.SetActive(true);

		ForwardTransition.OnFinishedPlaying += ForwardTransition_OnFinishedPlaying;
		BackwardTransition.OnFinishedPlaying += BackwardTransition_OnFinishedPlaying;
		
	}

	private void GameController_OnGameStart()
	{
		ItIsReady = true;
	}

	private void GameController_OnSceneWillLoad(string scene_name)
	{
		ItIsReady = false;
		LoadingTimer = 0.0f;
		NextScene = scene_name;
		ForwardTransition.Play();
	}

	private void Start()
	{
		MainLoadingScreen.SetActive(false);
	}

	private void BackwardTransition_OnFinishedPlaying()
	{
	}

	private void ForwardTransition_OnFinishedPlaying()
	{
		MainLoadingScreen.SetActive(true);
		DungeonNameText.SetLocalizationTag(GetLocalisationTagFromSceneName(NextScene));

		if (OnLoadingDisplayed != null) { OnLoadingDisplayed(); }
	}

	private void Update()
	{
		if (MainLoadingScreen.activeInHierarchy)
		{
			// The timer counts only while the main screen is active, so the two-second minimum
			// starts after the forward transition ends. It is reset on each scene load.
			LoadingTimer += Time.deltaTime;
			if (LoadingTimer >= 2.0f && ItIsReady)
			{
				BackwardTransition.Play();
				MainLoadingScreen.SetActive(false);
				FirstImageCover.SetActive(false);

				if (OnLoadingRemoved != null) { OnLoadingRemoved(); }
			}
		}
	}

	


	public static string GetLocalisationTagFromSceneName(string scene_name)
	{
		// Unrecognised scene names, including null, fall through to an empty tag.
		string res = string.Empty;
		if (scene_name == "Scene_Dungeon_Fire")
		{
			res = "1.1.0t"; // Dungeon Fire
		}
		else if (scene_name == "Scene_Dungeon_Forest")
		{
			res = "1.2.0t"; // Dungeon Forest
		}
		else if (scene_name == "Scene_Dungeon_WaterSpring")
		{
			res = "2.1.0t"; // Dungeon Spring
		}
		else if (scene_name == "Scene_Dungeon_IceMountain")
		{
			res = "2.2.0t"; // Dungeon Mountain
		}
		else if (scene_name == "Scene_Dungeon_LightCity")
		{
			res = "3.1.0t"; // Dungeon City
		}
		else if (scene_name == "Scene_Dungeon_DarkMine")
		{
			res = "3.2.0t"; // Dungeon Mine
		}
		else if (scene_name == "Scene_Dungeon_WindIsland")
		{
			res = "4.1.0t"; // Dungeon Island
		}
		else if (scene_name == "Scene_Dungeon_Desert")
		{
			res = "4.2.0t"; // Dungeon Desert
		}
		else if (scene_name == "Scene_Hub")
		{
			res = "scene_hub_title"; // Hub
		}
		return res;
	}
}
