/*
 * Keeps a projector above the player and drives its visibility, colour, spin and size from typing,
 * magic selection and combo events. Awake caches the base orthographic size, and Start subscribes
 * the handlers, adding the combo handler only when ItReactsToCombo is set. StartBounce begins a
 * two-phase bounce that Update runs: the size grows by MagicChangedBouncePercent over
 * MagicChangedUpTime, then shrinks back over MagicChangedDownTime. When reacting to combo, every
 * size is the base plus combo times ComboSizeInfluence.
 */
using UnityEngine;

/**
 * Player Magic Circle and Combo Projector
 */

public class PLAYER_PROJECTOR : MonoBehaviour {
	/*
	========================================
	PUBLIC VARIABLES
	========================================
	*/
	public bool ItReactsToCombo;
	public ParticleSystem Projector_Effects;		//Center effect when writing

	/// <summary>
	/// Peak bounce size as a multiple of the resting size; 1.5 means 150 percent.
	/// </summary>
	public float MagicChangedBouncePercent = 1.5f;
	public float MagicChangedUpTime = 0.5f;
	public float MagicChangedDownTime = 1f;
	public float MaximumSpinSpeed = 10f;

	/// <summary>
	/// For example, a base size of 3 with a combo of 4 gives 3 + 4 × 0.5 = 5.
	/// </summary>
	public float ComboSizeInfluence = 0.5f;

	public Vector3 PlayerOffset = new Vector3(0f, 4f, 0f);

	/*
	========================================
	PRIVATE VARIABLES
	========================================
	*/
	private float MagicChangedUpTimer;
	private float MagicChangedDownTimer;
	private float OrthographicSizeBase;
	/// <summary>
	/// These flags form the bounce phases; Update checks ItGoesUp first, so restarting a bounce
	/// overrides a running shrink.
	/// </summary>
	private bool ItGoesUp;
	private bool ItGoesDown;

	private Projector MagicCircle;

	/*
	========================================
	PRIVATE METHODS
	========================================
	*/
	private void Awake() {
		MagicCircle = GetComponent<Projector>();
		MagicCircle.enabled = false;
		MagicCircle.material.color = Color.white;
		OrthographicSizeBase = MagicCircle.orthographicSize;

		Projector_Effects = GetComponentInChildren<ParticleSystem>();
	}

	private void ComboManager_OnComboChange(float new_value) {
		MagicCircle.orthographicSize = OrthographicSizeBase + (new_value * ComboSizeInfluence);
	}

	private void LateUpdate() {
		// Runs after the player has moved this frame, keeping the projector a fixed offset above
		// the player.
		transform.position = GAMEOBJECT_MANAGER.Player.transform.position + PlayerOffset;
	}

	private void MagicManager_OnSelectedMagicTypeChanged(MAGIC_TYPE new_magic_type) {
		UpdateMagicColor(new_magic_type);
		Camera.main.GetComponent<Camera_Shaking>().CameraShake(0.25f, 0.35f);
		StartBounce();
	}

	private void Start() {
		GAMEOBJECT_MANAGER.TypingManager.OnWritingModeChanged += TypingManager_OnWritingModeChanged;
		GAMEOBJECT_MANAGER.MagicManager.OnSelectedMagicTypeChanged += MagicManager_OnSelectedMagicTypeChanged;

		if (ItReactsToCombo) {
			GAMEOBJECT_MANAGER.ComboManager.OnComboChange += ComboManager_OnComboChange;
		}
	}

	/// <summary>
	/// ItGoesDown is left as it is; the else-if in Update gives the grow phase priority.
	/// </summary>
	private void StartBounce() {
		ItGoesUp = true;
		MagicChangedUpTimer = 0f;
		MagicChangedDownTimer = 0f;
	}

	private void TypingManager_OnWritingModeChanged(bool it_can_write) {
		//Disable/enable magic circle
		if (!ItReactsToCombo)
		{
			// Projectors that ignore combo are shown only while typing; combo projectors are
			// toggled each frame in Update.
			MagicCircle.enabled = it_can_write;
		}

		if (it_can_write) {
			UpdateMagicColor(GAMEOBJECT_MANAGER.MagicManager.CurrentSelectedMagic);

			if (Projector_Effects != null) {
				Projector_Effects.Play();
			}

			//If in combo mode reset combo magic circle size
			if (ItReactsToCombo) {
				MagicCircle.orthographicSize = OrthographicSizeBase + (GAMEOBJECT_MANAGER.ComboManager.CurrentCombo * ComboSizeInfluence);
			}

			Camera.main.GetComponent<Camera_Shaking>().CameraShake(0.15f, 0.25f);

			// A zero combo gives no other size change, so a bounce marks the start of typing.
			if (ItReactsToCombo && GAMEOBJECT_MANAGER.ComboManager.CurrentCombo == 0) {
				StartBounce();
			}
		}
		else if (Projector_Effects != null) {
			Projector_Effects.Stop();
		}
	}

	private void Update() {
		//Activate or deactivate the player projector
		if (ItReactsToCombo) {
			MagicCircle.enabled = GAMEOBJECT_MANAGER.ComboManager.CurrentCombo > 0 || GAMEOBJECT_MANAGER.TypingManager.IsWriting();
		}
		
		//Update projector rotation acording to combo time left
		if (ItReactsToCombo && GAMEOBJECT_MANAGER.ComboManager.CurrentCombo > 0) {
			// Spins about local z, faster with more combo time left, scaled by MaximumSpinSpeed.
			Vector3 diff = new Vector3(0, 0, GAMEOBJECT_MANAGER.ComboManager.GetComboTimePercentageLeft() * Time.deltaTime * MaximumSpinSpeed);
			transform.Rotate(diff);
		}

		if (ItGoesUp) {
			MagicChangedUpTimer += Time.deltaTime;

			// Only an object named MagicCircle resizes here. For any other name the up phase never
			// completes, so the shrink phase is never reached.
			if (transform.name == "MagicCircle") {
				float size = ItReactsToCombo ? OrthographicSizeBase + (GAMEOBJECT_MANAGER.ComboManager.CurrentCombo * ComboSizeInfluence) : OrthographicSizeBase;
				// Lerp clamps its factor; for example, base 3 with bounce 1.5 halfway through
				// gives 3.75.
				MagicCircle.orthographicSize = Mathf.Lerp(size, size * MagicChangedBouncePercent, MagicChangedUpTimer / MagicChangedUpTime);

				if (MagicChangedUpTimer >= MagicChangedUpTime) {
					if (ItReactsToCombo) {
						MagicCircle.orthographicSize = (OrthographicSizeBase + (GAMEOBJECT_MANAGER.ComboManager.CurrentCombo * ComboSizeInfluence)) * MagicChangedBouncePercent;
					}
					else {
						MagicCircle.orthographicSize = OrthographicSizeBase * MagicChangedBouncePercent;
					}

					ItGoesUp = false;
					ItGoesDown = true;
				}
			}
		}
		else if (ItGoesDown) {
			MagicChangedDownTimer += Time.deltaTime;

			if (ItReactsToCombo) {
				// Recomputes both ends from the live combo, so a combo change mid-shrink moves the
				// target.
				MagicCircle.orthographicSize = Mathf.Lerp((OrthographicSizeBase + (GAMEOBJECT_MANAGER.ComboManager.CurrentCombo * ComboSizeInfluence)) * MagicChangedBouncePercent, OrthographicSizeBase + (GAMEOBJECT_MANAGER.ComboManager.CurrentCombo * ComboSizeInfluence), MagicChangedDownTimer / MagicChangedDownTime);
			}
			else {
				MagicCircle.orthographicSize = Mathf.Lerp(OrthographicSizeBase * MagicChangedBouncePercent, OrthographicSizeBase, MagicChangedDownTimer / MagicChangedDownTime);
			}

			if (MagicChangedDownTimer >= MagicChangedDownTime) {
				if (ItReactsToCombo) {
					MagicCircle.orthographicSize = OrthographicSizeBase + (GAMEOBJECT_MANAGER.ComboManager.CurrentCombo * ComboSizeInfluence);
				}
				else {
					MagicCircle.orthographicSize = OrthographicSizeBase;
				}

				ItGoesDown = false;
			}
		}
	}

	private void UpdateMagicColor(MAGIC_TYPE magic_type) {
		MagicCircle.material.color = GAMEOBJECT_MANAGER.MagicManager.GetMagicColor(magic_type);

		if (Projector_Effects != null) {
			Projector_Effects.startColor = GAMEOBJECT_MANAGER.MagicManager.GetMagicColor(magic_type);
		}
	}
}
