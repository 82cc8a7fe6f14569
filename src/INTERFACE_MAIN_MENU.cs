/*
 * Runs the main menu: its buttons either switch the shown sub-interface through CurrentInterface
 * or start play. Awake finds the options, arena and stats canvases among its siblings and switches
 * every sibling on. Start pauses the game and locks typing, and both play buttons undo this before
 * loading a scene. Whether New Game or Continue is visible depends on whether the profile's
 * tutorial is complete, checked at Start and again whenever the save profile changes.
 */
using UnityEngine;

public class INTERFACE_MAIN_MENU : INTERFACE_BASE
{
	private INTERFACE_BASE OptionInterface;
	private INTERFACE_BASE ArenaInterface;
	private INTERFACE_BASE StatsInterface;

	private PLAYER_PROFILE_MANAGER ProfileManager;
	/// <summary>
	/// Scene loaded by a new game, and by Continue when the tutorial is unfinished.
	/// </summary>
	public string FirstSceneName = "Scene_Museum_2";

	private GameObject NewGameButton;
	private GameObject ContinueGameButton;

	public void OnStatsGameButtonClicked()
	{
		CurrentInterface = StatsInterface;
	}

	public void OnArenaGameButtonClicked()
	{
		CurrentInterface = ArenaInterface;
	}

	public void OnContinueButtonClicked()
	{
		// Saves first. If the tutorial is not complete, this falls through to a new game, which
		// removes the save just written; otherwise the last scene resumes.
		ProfileManager.Save();
		if (!GAMEOBJECT_MANAGER.ProfileManager.GetTutorialIsComplete())
		{
			OnNewGameButtonClicked();
		}
		else
		{
			GAMEOBJECT_MANAGER.GameController.GameIsInArenaMode = false;
			GAMEOBJECT_MANAGER.GameController.GameIsPaused = false;
			GAMEOBJECT_MANAGER.TypingManager.UnlockTypingMode();
			GAMEOBJECT_MANAGER.GameController.ResumeLastScene();
		}
	}

	public void OnNewGameButtonClicked()
	{
		// Removes the existing save before unpausing, unlocking typing and loading the first
		// scene.
		ProfileManager.RemoveSave();

		GAMEOBJECT_MANAGER.GameController.GameIsInArenaMode = false;
		GAMEOBJECT_MANAGER.GameController.GameIsPaused = false;
		GAMEOBJECT_MANAGER.TypingManager.UnlockTypingMode();
		GAMEOBJECT_MANAGER.GameController.LoadScene(FirstSceneName);
	}

	public void OnOptionsButtonClicked()
	{
		CurrentInterface = OptionInterface;
	}

	public void OnQuitButtonClicked()
	{
		Application.Quit();
	}

	protected override void Awake()
	{
		base.Awake();

		OptionInterface = transform.parent.FindChild("OptionsCanvas").GetComponent<INTERFACE_BASE>();
		ArenaInterface = transform.parent.FindChild("ArenaCanvas").GetComponent<INTERFACE_BASE>();
		StatsInterface = transform.parent.FindChild("StatsCanvas").GetComponent<INTERFACE_BASE>();
		ProfileManager = GameObject.FindGameObjectWithTag("ProfileManager").GetComponent<PLAYER_PROFILE_MANAGER>();

		ProfileManager.OnSaveProfileChanged += ProfileManager_OnSaveProfileChanged;

		OnToggle += INTERFACE_MAIN_MENU_OnToggle;

		// Every sibling canvas is switched on here, including the three sub-interfaces found
		// above.
		foreach(Transform child in transform.parent)
		{
			child.gameObject.SetActive(true);
		}

		NewGameButton = transform.FindChild("New Game").gameObject;
		ContinueGameButton = transform.FindChild("Continue").gameObject;

		ItMustCrossFade = true;
		ItIsActive = true;
	}

	private void ProfileManager_OnSaveProfileChanged()
	{
		if (GAMEOBJECT_MANAGER.ProfileManager.GetTutorialIsComplete())
		{
			NewGameButton.SetActive(false);
			ContinueGameButton.SetActive(true);
		}
		else
		{
			NewGameButton.SetActive(true);
			ContinueGameButton.SetActive(false);
		}
	}

	/// <summary>
	/// Toggling the menu clears whichever sub-interface was selected.
	/// </summary>
	private void INTERFACE_MAIN_MENU_OnToggle()
	{
		CurrentInterface = null;
	}

	private void OnDestroy()
	{
		// Unsubscribes so that a later save change does not reach this destroyed menu's buttons.
		ProfileManager.OnSaveProfileChanged -= ProfileManager_OnSaveProfileChanged;
	}

	private void Start()
	{
		if (GAMEOBJECT_MANAGER.ProfileManager.GetTutorialIsComplete())
		{
			NewGameButton.SetActive(false);
			ContinueGameButton.SetActive(true);
		}
		else
		{
			NewGameButton.SetActive(true);
			ContinueGameButton.SetActive(false);
		}
		// The menu keeps the game paused and typing locked until a play handler reverses both.
		GAMEOBJECT_MANAGER.GameController.GameIsPaused = true;
		GAMEOBJECT_MANAGER.TypingManager.LockTypingMode();
	}
}
