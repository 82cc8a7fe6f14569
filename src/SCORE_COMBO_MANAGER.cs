/*
 * Counts how many words the player completes in a row as a combo. Each completed word restarts a
 * countdown of ComboDuration seconds. The combo drops back to 0 when the countdown runs out or on
 * any mistype. The countdown stands still while the game is paused. OnComboChange passes the new
 * count to its listeners on every rise and on every reset.
 */
using UnityEngine;

public class SCORE_COMBO_MANAGER : MonoBehaviour
{
	//The combo ends when no word is completed within this time
	[Header("in seconds")]
	public float ComboDuration = 3.0f;
	//Combo at which the intensity reaches its maximum
	public int ComboMaximumIntensity = 20;

	float ComboTimer;

	#region events
	public event ComboChangedHandler OnComboChange;
	#endregion

	#region public methods
	// From 0 to 100
	public float GetComboIntensityValue()
	{
		// The float cast avoids integer division. For example, a combo of 5 with a maximum of 20
		// gives 0.25, so 25; a combo of 30 is clamped to 100.
		return Mathf.Clamp01((float)CurrentCombo / ComboMaximumIntensity) * 100;
	}
	// From 0 to 1
	public float GetComboTimePercentageLeft()
	{
		// This is 1 just after a completed word and falls toward 0. EndCombo sets the timer to
		// exactly 0, so a negative value is not kept.
		return ComboTimer / ComboDuration;
	}
	#endregion

	#region properties
	public int CurrentCombo { get; private set; }
	#endregion

	#region unity methods
	void Start()
	{
		GAMEOBJECT_MANAGER.TypingManager.OnWordCompleted += TypingManager_OnWordCompleted;
		GAMEOBJECT_MANAGER.TypingManager.OnMisType += TypingManager_OnMisType;
	}
	void Update()
	{
		// With no combo running there is no countdown to run.
		if (GAMEOBJECT_MANAGER.GameController.GameIsPaused || CurrentCombo == 0)
		{
			return;
		}

		ComboTimer -= Time.deltaTime;
		if (ComboTimer <= 0)
		{
			EndCombo();
		}
	}
	#endregion

	#region events methods
	void TypingManager_OnMisType()
	{
		if (CurrentCombo > 0)
		{
			EndCombo();
		}
	}
	void TypingManager_OnWordCompleted(INTERACTABLE_TEXT owner_of_word)
	{
		// Words that belong to interface texts never start or extend a combo.
		if (owner_of_word.IsUI())
		{
			return;
		}

		ComboTimer = ComboDuration;
		CurrentCombo++;
		GAMEOBJECT_MANAGER.StatisticsManager.HighestComboCount = CurrentCombo;

		if (OnComboChange != null)
		{
			OnComboChange(CurrentCombo);
		}
	}
	#endregion

	#region private methods
	void EndCombo()
	{
		ComboTimer = 0;
		CurrentCombo = 0;

		if (OnComboChange != null)
		{
			OnComboChange(CurrentCombo);
		}
	}
	#endregion

	#region public delegates
	public delegate void ComboChangedHandler(float new_value);
	#endregion
}
