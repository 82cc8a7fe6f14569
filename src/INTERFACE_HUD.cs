/*
 * Drives the in-game heads-up display: an experience gauge made of two stacked bars, the score and
 * required-score texts, and three timed pop-ups for level up, collectibles and door reveals. Score
 * and level events from the game controller and score manager set flags and targets, and Update
 * advances them frame by frame. The gained bar climbs toward the target first, then after a wait
 * the count bar lerps up to meet it. A level change fills both bars to full, then restarts the
 * count bar from zero toward the new level's fill. Pop-ups open and close by playing named clips
 * on their Animation components, with timers or manager flags deciding when they close.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class INTERFACE_HUD : INTERFACE_BASE
{
	public float LevelUpRotationSpeed = 45.0f;
	/// <summary>
	/// Seconds the count bar waits after the last gain before it starts catching up; each new gain
	/// restarts this wait.
	/// </summary>
	public float SliderWaitTime = 1.5f;
	/// <summary>
	/// Seconds the count bar takes to lerp from its start value to the gained bar's value.
	/// </summary>
	public float SliderFillTime = 1.5f;
	/// <summary>
	/// Fraction of the gauge the gained bar climbs per second toward TargetFillAmount; at 0.2, a
	/// rise from 0.3 to 0.5 takes one second.
	/// </summary>
	public float PointsGainedFillSpeed = 0.2f;
	/// <summary>
	/// Seconds before the collectible and reveal pop-ups close on their own.
	/// </summary>
	public float CollectibleFeedbackTime = 10.0f;
	public float RevealFeedbackTime = 15.0f;
	
	private GameObject RevealFeedback;
	private GameObject LevelUpFeedback;
	private GameObject CollectibleFeedback;
	private GameObject DoorHubFeedback;
	private bool LevelUpFrameWait = false;
	private bool UpgradeAvailableIsDisplayed = false;
	private bool CollectibleIsDisplayed = false;
	private bool RevealFeedbackIsDisplayed = false;

	/// <summary>
	/// Set when a level up happens during combat, so Update can show the pop-up once combat ends.
	/// </summary>
	private bool ItMustDisplayLevelUp = false;

	/// <summary>
	/// ItMustCatchUp means the count bar is lerping, ItMustWaitCatchUp means the wait timer is
	/// running before a catch-up, and ItMustWaitLevelUp means a level change is in progress, so
	/// score events are ignored until the count bar has reached full and been reset.
	/// </summary>
	private bool ItMustCatchUp = false;
	private bool ItMustWaitLevelUp = false;
	private bool ItMustWaitCatchUp = false;
	/// <summary>
	/// Trailing bar showing points already counted; it only moves during a catch-up.
	/// </summary>
	private Image PointsCountGauge;
	/// <summary>
	/// Leading bar showing points just gained; it moves first and the count bar follows it.
	/// </summary>
	private Image PointsGainedGauge;
	private TextMeshProUGUI RequiredPointsText;
	private TextMeshProUGUI PointsText;
	private float SliderWaitTimer = 0.0f;
	private float SliderFillTimer;
	private float SliderCatchUpValueStart;
	private float SliderCatchUpValueEnd;
	/// <summary>
	/// Fill value the gained bar climbs toward in Update.
	/// </summary>
	private float TargetFillAmount;

	private float CollectibleFeedbackTimer;
	private float RevealFeedbackTimer;

	internal bool CollectibleFeedbackIsDisplayed()
	{
		return CollectibleIsDisplayed;
	}

	protected override void Awake()
	{
		base.Awake();

		// These child paths are fixed: if a child is renamed or moved, Find returns null and Awake
		// throws.
		PointsCountGauge = transform.Find("InfoDisplay/points_gauge/experience_points").GetComponent<Image>();
		PointsGainedGauge = transform.Find("InfoDisplay/points_gauge/gained_points").GetComponent<Image>();
		PointsText = transform.Find("PointsInfoDisplay").GetComponentInChildren<TextMeshProUGUI>();
		RequiredPointsText = transform.Find("PointsRequiredInfoDisplay").GetComponentInChildren<TextMeshProUGUI>();
		CollectibleFeedback = transform.Find("Collectible_InfoPopUp_parent/Collectible_InfoPopUp").gameObject;
		LevelUpFeedback = transform.Find("LevelUp_InfoPopUp_parent/LevelUp_InfoPopUp").gameObject;
		RevealFeedback = transform.Find("Reveal_InfoPopUp_parent/Reveal_InfoPopUp").gameObject;
		DoorHubFeedback = transform.Find("DoorInfoDisplay").gameObject;

		PointsCountGauge.fillAmount = 0.0f;
		PointsGainedGauge.fillAmount = 0.0f;
		DoorHubFeedback.SetActive(false);

		PointsText.gameObject.SetActive(true);
		RequiredPointsText.gameObject.SetActive(true);

		// Every pop-up starts hidden by playing its hide clip.
		LevelUpFeedback.GetComponent<Animation>().Play("hide_notif");
		RevealFeedback.GetComponent<Animation>().Play("hide_notif");
		CollectibleFeedback.GetComponent<Animation>().Play("hide_notif");

		TILE_HUB_DOOR.OnOpenedChange += TILE_HUB_DOOR_OnOpenedChange;
	}

	private void TILE_HUB_DOOR_OnOpenedChange()
	{
		// The reveal pop-up opens here and is closed by its timer in Update.
		RevealFeedback.GetComponent<Animation>().Play("level_up");
		RevealFeedbackIsDisplayed = true;
	}

	/// <summary>
	/// Returns progress through the current level as a fraction. For 150 points, a level start of
	/// 100 and a next goal of 200, the result is (150 - 100) / (200 - 100) = 0.5. The result is not
	/// clamped.
	/// </summary>
	private float ComputeFillAmount()
	{
		float current_xp = GAMEOBJECT_MANAGER.ScoreManager.InspirationPointGlobal;
		float level_goal_inspiration = GAMEOBJECT_MANAGER.GameController.GetInspirationRequiredForCurrentLevel();
		float next_goal_inspiration = GAMEOBJECT_MANAGER.GameController.GetInspirationRequiredForLevelUp();

		// First, we normalize our current score
		float inspiration_fill = current_xp - level_goal_inspiration;

		// Then, we scale it to the next goal
		inspiration_fill /= (next_goal_inspiration - level_goal_inspiration);

		return inspiration_fill;
	}

	private void DisplayUpgradeAvailable()
	{
		// During combat the pop-up is only deferred; Update calls this method again once combat
		// ends.
		if (GAMEOBJECT_MANAGER.TypingManager.ItIsInCombat)
		{
			ItMustDisplayLevelUp = true;
		}
		else if (!UpgradeAvailableIsDisplayed)
		{
			UpgradeAvailableIsDisplayed = true;

			// We need to wait one frame to have to reset the animation
			LevelUpFrameWait = true;

			// We can now safely play the before and after animation
			LevelUpFeedback.GetComponent<Animation>().Play("level_up");
			// The idle clip is queued so it plays after the level-up clip ends.
			LevelUpFeedback.GetComponent<Animation>().PlayQueued("level_up_idle");
		}
	}

	/// <summary>
	/// Starts the level-up sequence: the gained bar jumps to full and, after the usual wait, the
	/// count bar catches up to it. Update then resets the count bar to zero and fills toward the
	/// new level's fraction.
	/// </summary>
	private void GameController_OnHeroLevelChanged(int level)
	{
		// The Level has changed, display feeedback
		DisplayUpgradeAvailable();

		// Point Gained should have stopped, to update the points
		ItMustWaitLevelUp = true;
		PointsGainedGauge.fillAmount = 1.0f;
		ItMustWaitCatchUp = true;
		SliderWaitTimer = 0.0f; // will continue to fill up to current value, because of OnGlobalInspirationChange + load
		RequiredPointsText.text = GAMEOBJECT_MANAGER.GameController.GetInspirationRequiredForLevelUp().ToString();
	}

	private void GameController_OnSceneLoaded()
	{
		// The HUD hides itself in menu, ending and arena modes and shows itself in every other
		// scene.
		if (GAMEOBJECT_MANAGER.GameController.GameIsInMenuMode ||
			GAMEOBJECT_MANAGER.GameController.GameIsInEndingMode ||
			GAMEOBJECT_MANAGER.GameController.GameIsInArenaMode)
		{
			gameObject.SetActive(false);
			ItIsActive = false;
		}
		else
		{
			gameObject.SetActive(true);
			ItIsActive = true;
		}

		// When a scene loads, both bars snap to the current fraction with no animation.
		PointsGainedGauge.fillAmount = ComputeFillAmount();
		PointsCountGauge.fillAmount = PointsGainedGauge.fillAmount;

		PointsText.text = Mathf.RoundToInt(GAMEOBJECT_MANAGER.ScoreManager.InspirationPointGlobal).ToString();

		RequiredPointsText.text = GAMEOBJECT_MANAGER.GameController.GetInspirationRequiredForLevelUp().ToString();
	}

	private void HideUpgradeAvailable()
	{
		if (UpgradeAvailableIsDisplayed)
		{
			UpgradeAvailableIsDisplayed = false;

			LevelUpFeedback.GetComponent<Animation>().Play("hide_notif");
		}
	}

	private void INTERFACE_HUD_OnPlayerWillRespawn()
	{
		// On respawn, any pending wait or catch-up is cancelled and both bars snap to the current
		// fraction.
		PointsGainedGauge.fillAmount = ComputeFillAmount();
		PointsCountGauge.fillAmount = PointsGainedGauge.fillAmount;

		ItMustWaitLevelUp = false;
		ItMustWaitCatchUp = false;
		ItMustCatchUp = false;
		SliderWaitTimer = 0.0f;

		PointsText.text = Mathf.RoundToInt(GAMEOBJECT_MANAGER.ScoreManager.InspirationPointGlobal).ToString();
		RequiredPointsText.text = GAMEOBJECT_MANAGER.GameController.GetInspirationRequiredForLevelUp().ToString();
	}

	private void INTERFACE_HUD_OnSkillDisplay()
	{
		HideUpgradeAvailable();
	}

	private void LateUpdate()
	{
		// Clears the frame-wait flag at the end of the frame, but only while the pop-up is still
		// displayed.
		if (LevelUpFrameWait && UpgradeAvailableIsDisplayed)
		{
			LevelUpFrameWait = false;
		}
	}

	private void ScoreManager_OnGlobalInspirationChange(float new_value)
	{
		// The gained change, animate if possible
		if (ItMustWaitLevelUp) { return; }

		// Point Gained should have tick, to launch the update of points
		ItMustWaitCatchUp = true;
		// Each gain restarts the wait, so rapid gains keep the count bar still until they stop for
		// SliderWaitTime seconds.
		SliderWaitTimer = 0.0f;
		TargetFillAmount = ComputeFillAmount();
		PointsText.text = Mathf.RoundToInt(new_value).ToString();
	}

	private void Start()
	{
		// Step (0) : Registering to the event
		GAMEOBJECT_MANAGER.GameController.OnHeroLevelChanged += GameController_OnHeroLevelChanged;
		GAMEOBJECT_MANAGER.ScoreManager.OnGlobalInspirationChange += ScoreManager_OnGlobalInspirationChange;
		transform.parent.Find("SkillCanvas").GetComponent<INTERFACE_PAUSE_SKILL>().OnDisplay += INTERFACE_HUD_OnSkillDisplay;
		GAMEOBJECT_MANAGER.GameController.OnSceneLoaded += GameController_OnSceneLoaded;

		GAMEOBJECT_MANAGER.Player.GetComponent<PLAYER_MOVEMENT>().OnPlayerWillRespawn += INTERFACE_HUD_OnPlayerWillRespawn;

		// Step (1) : Initial Fill Up
		ItMustCatchUp = false;
		SliderWaitTimer = 0.0f;
		// Both bars start at the current fraction, so the HUD does not animate in from empty.
		PointsGainedGauge.fillAmount = ComputeFillAmount();
		PointsCountGauge.fillAmount = PointsGainedGauge.fillAmount;
		PointsText.text = Mathf.RoundToInt(GAMEOBJECT_MANAGER.ScoreManager.InspirationPointGlobal).ToString();

		RequiredPointsText.text = GAMEOBJECT_MANAGER.GameController.GetInspirationRequiredForLevelUp().ToString();
	}

	/// <summary>
	/// Captures the lerp's endpoints from the bars as they are now. Any later growth of the gained
	/// bar is picked up by a follow-up catch-up queued at the end of this one.
	/// </summary>
	private void StartCatchUp()
	{
		ItMustWaitCatchUp = false;
		ItMustCatchUp = true;
		SliderCatchUpValueEnd = PointsGainedGauge.fillAmount;
		SliderCatchUpValueStart = PointsCountGauge.fillAmount;
		SliderFillTimer = 0.0f;
	}

	private void Update()
	{
		if (ItMustWaitCatchUp)
		{
			// After SliderWaitTime seconds with no new gain, the catch-up begins.
			SliderWaitTimer += Time.deltaTime;
			if (SliderWaitTimer >= SliderWaitTime)
			{
				SliderWaitTimer = 0.0f;
				StartCatchUp();
			}
		}
		if (ItMustCatchUp)
		{
			SliderFillTimer += Time.deltaTime;
			// Mathf.Lerp clamps its factor to 1, so an overshot timer still lands exactly on the
			// end value. For example, start 0.2, end 0.6, SliderFillTime 1.5 and 0.75 s elapsed
			// gives 0.4.
			PointsCountGauge.fillAmount = Mathf.Lerp(SliderCatchUpValueStart, SliderCatchUpValueEnd, SliderFillTimer / SliderFillTime);

			if (SliderFillTimer >= SliderFillTime)
			{
				ItMustCatchUp = false;
				// If the gained bar moved during the catch-up, another wait and catch-up are
				// queued.
				if (PointsCountGauge.fillAmount != PointsGainedGauge.fillAmount)
				{
					ItMustWaitCatchUp = true;
				}

				if (ItMustWaitLevelUp)
				{
					// Once the count bar reaches full on a level change, both bars restart from
					// the new level. The gained bar takes the new fraction and the count bar lerps
					// from zero to it at once, because StartCatchUp clears the wait flag set just
					// above.
					PointsGainedGauge.fillAmount = ComputeFillAmount();

					// Fill up completely and gauge count start at 0
					PointsCountGauge.fillAmount = 0.0f;

					ItMustWaitCatchUp = true;

					SliderWaitTimer = 0.0f; // will continue to fill up to current value, because of OnGlobalInspirationChange + load

					TargetFillAmount = ComputeFillAmount();
					PointsText.text = Mathf.RoundToInt(GAMEOBJECT_MANAGER.ScoreManager.InspirationPointGlobal).ToString();

					StartCatchUp();
					ItMustWaitLevelUp = false;
				}
			}
		}
		// Growth of the gained bar is frozen during a level change so it stays full until the
		// reset.
		if (!ItMustWaitLevelUp && TargetFillAmount > PointsGainedGauge.fillAmount)
		{
			PointsGainedGauge.fillAmount += PointsGainedFillSpeed * Time.deltaTime;

			if (PointsGainedGauge.fillAmount > TargetFillAmount)
			{
				PointsGainedGauge.fillAmount = TargetFillAmount;
			}
		}

		if (ItMustDisplayLevelUp)
		{
			// Polls each frame for the end of combat, then shows the deferred level-up pop-up.
			if (!GAMEOBJECT_MANAGER.TypingManager.ItIsInCombat)
			{
				ItMustDisplayLevelUp = false;

				DisplayUpgradeAvailable();
			}
		}

		// The collectible pop-up opens when the manager reports a new unlock. It closes when that
		// flag clears or after CollectibleFeedbackTime seconds.
		if (GAMEOBJECT_MANAGER.CollectibleManager.ItHasNewUnlock && !CollectibleIsDisplayed)
		{
			CollectibleIsDisplayed = true;
			CollectibleFeedbackTimer = 0.0f;
			CollectibleFeedback.GetComponent<Animation>().Play("level_up");

			// Shows the unlocked count over the total, such as "3 / 12".
			CollectibleFeedback.transform.Find("Text_collectible_nbr").GetComponent<TextMeshProUGUI>().text = GAMEOBJECT_MANAGER.CollectibleManager.GetUnlockedCollectibleCount() + " / " + GAMEOBJECT_MANAGER.CollectibleManager.GetCollectibleCount();
		}
		else if (CollectibleIsDisplayed)
		{
			CollectibleFeedbackTimer += Time.deltaTime;
			if (!GAMEOBJECT_MANAGER.CollectibleManager.ItHasNewUnlock || CollectibleFeedbackTimer > CollectibleFeedbackTime)
			{
				// Resetting the manager's flag matters on timeout; without it, the still-set flag
				// would reopen the pop-up on the next frame.
				GAMEOBJECT_MANAGER.CollectibleManager.ResetHasNewUnlock();
				CollectibleFeedback.GetComponent<Animation>().Play("hide_notif");
				CollectibleIsDisplayed = false;
			}
		}

		if (RevealFeedbackIsDisplayed)
		{
			RevealFeedbackTimer += Time.deltaTime;
			// The timer is reset on close, so the next reveal starts counting from zero.
			if (RevealFeedbackTimer >= RevealFeedbackTime)
			{
				RevealFeedbackIsDisplayed = false;
				RevealFeedbackTimer = 0.0f;

				RevealFeedback.GetComponent<Animation>().Play("hide_notif");
			}
		}

		// Linking to FX

		TalkFXHelper.DisplayXpBar(PointsGainedGauge.fillAmount);
	}
}
