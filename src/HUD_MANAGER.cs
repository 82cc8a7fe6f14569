using UnityEngine;

public class HUD_MANAGER : MonoBehaviour
{
	public bool PauseIsAllowed = true;

	INTERFACE_HUD HudInterface;
	INTERFACE_PAUSE PauseInterface;
	GameObject MagicCanvas;
	GameObject DisplayedText;
	int PauseToggleFrame = -1;

	#region public methods
	public bool CollectibleFeedbackIsDiplayed()
	{
		return HudInterface.CollectibleFeedbackIsDisplayed();
	}
	// Shows the HUD's child object of that name (one at a time)
	public void DisplayText(string text_name)
	{
		HideText();

		DisplayedText = HudInterface.transform.Find(text_name).gameObject;
		DisplayedText.SetActive(true);
	}
	public void HideText()
	{
		if (DisplayedText != null)
		{
			DisplayedText.SetActive(false);
			DisplayedText = null;
		}
	}
	public void TogglePauseInterface()
	{
		// The pause interface closes itself on the same key release that opens it: only one toggle per frame
		if (PauseIsAllowed && PauseToggleFrame != Time.frameCount)
		{
			PauseToggleFrame = Time.frameCount;

			PauseInterface.Toggle();
			GAMEOBJECT_MANAGER.GameController.GameIsPaused = !GAMEOBJECT_MANAGER.GameController.GameIsPaused;
		}
	}
	#endregion

	#region unity methods
	void Awake()
	{
		HudInterface = transform.Find("HudCanvas").GetComponent<INTERFACE_HUD>();
		PauseInterface = GetComponentsInChildren<INTERFACE_PAUSE>(true)[0];
		MagicCanvas = transform.Find("MagicCanvas").gameObject;
	}
	void Start()
	{
		GAMEOBJECT_MANAGER.GameController.OnGamePauseStateChanged += GameController_OnGamePauseStateChanged;
	}
	// The magic words are not typed while paused: the skill canvas uses the same names
	void GameController_OnGamePauseStateChanged(bool new_value)
	{
		MagicCanvas.SetActive(!new_value);
	}
	void Update()
	{
		// Opening; once opened, INTERFACE_PAUSE closes itself on the same control
		if (!GAMEOBJECT_MANAGER.GameController.GameIsPaused && !GAMEOBJECT_MANAGER.GameController.GameIsInMenuMode && GAMEOBJECT_MANAGER.ControlsManager.IsControlJustReleased(CONTROL_NAME.PauseMenu))
		{
			TogglePauseInterface();
		}
	}
	#endregion
}
