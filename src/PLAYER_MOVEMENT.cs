/*
 * Drives the player character each frame from directional input, a NavMeshAgent and a counted
 * movement lock. Update samples the navmesh area under the player. When no lock is held it runs
 * walking or ice sliding; when locked it follows an agent path or a jump; rotation is applied
 * afterwards. ForbidMovement and AllowMovement raise and lower MovementLockCount, and Kill,
 * MoveToLocation, StartJumpingSequence and StartCombat take locks that arrival, StopCombat,
 * respawn or map load later release or zero. Death, respawn and map load warp the agent through
 * TeleportPlayer, clear direction state and raise events for other listeners.
 */
using UnityEngine;
using System;

/**
 * Character Controller for the Player
 */

public class PLAYER_MOVEMENT : MonoBehaviour {
	public enum MOVEMENT_MODE {
		Idle,
		Moving,
		Sliding,
		Count,
		None
	};

	/*
	========================================
	DELEGATES
	========================================
	*/

	public delegate void VoidHandler();

	/*
	========================================
	EVENTS
	========================================
	*/
	
	public event VoidHandler OnPlayerDeath;
	/// <summary>
	/// Raised by StartDeathSequence.
	/// </summary>
	public event VoidHandler OnStartDeathSequence;
	/// <summary>
	/// Raised at the start of Respawn, in arena mode as well.
	/// </summary>
	public event VoidHandler OnPlayerWillRespawn;

	/*
	========================================
	PUBLIC VARIABLES
	========================================
	*/

	public float Acceleration;
	public float Deceleration;
	/// <summary>
	/// Guards Kill so repeated hits during one death are ignored; Respawn and FinalizeRespawnArena
	/// clear it.
	/// </summary>
	public bool ItIsDead { get; private set; }
	/// <summary>
	/// Read once on the next map load, then nulled: null or empty means the level spawn point,
	/// "use_position" means NextSpawnPointPosition, and any other value is looked up as a
	/// GameObject name.
	/// </summary>
	public string NextSpawnPoint { private get; set; }
	public Vector3 NextSpawnPointPosition { private get; set; }

	public float MaximumMovementSpeedOnIce = 5f;
	public float RotationSpeed = 720;
	/// <summary>
	/// Degrees around 180 that count as a reversal and trigger a half-turn animation; since
	/// Vector3.Angle never exceeds 180, the default 10 means any angle from 170 up.
	/// </summary>
	public float TurnInPlaceAngle = 10;
	/// <summary>
	/// Sliding stops when actual speed falls below this fraction of desired speed; with 0.5 and an
	/// ice speed of 5, moving slower than 2.5 units per second stops the slide.
	/// </summary>
	public float RatioOfSlidingSpeedBeforeStoping = 0.5f;
	/// <summary>
	/// Combat turns wait this long before rotating, then rotate over CombatRotationTurnTime.
	/// </summary>
	public float CombatRotationWaitAnim = 0.2f;
	public float CombatRotationTurnTime = 0.4f;
	public float SprintStopDeceleration = 12.5f;

	/// <summary>
	/// Set by each TeleportPlayer call and cleared on scene load.
	/// </summary>
	internal bool ItWasTeleportedByTile;

	/*
	========================================
	PRIVATE VARIABLES
	========================================
	*/

	private int CurrentAreaMask;
	/// <summary>
	/// Movement input is applied only while this is zero; each ForbidMovement adds one, each
	/// AllowMovement subtracts one, and the reset paths set it straight back to zero.
	/// </summary>
	private int MovementLockCount;
	/// <summary>
	/// Facing kept separately from transform.rotation so UpdateRotation and UpdateCombatRotation
	/// can step from it each frame.
	/// </summary>
	private Quaternion CurrentRotation;
	private bool DEBUG_MovecheatActivated;

	private bool ItIsMoving;
	private bool ItIsReorienting;
	private bool ItIsSprinting;
	private bool ItWasSprinting;
	private bool ItIsJumping;
	private bool ItIsMovingToLocation;
	/// <summary>
	/// Set when typing mode turns on; Update clears it shortly after typing ends.
	/// </summary>
	private bool PlayerIsWriting;

	/// <summary>
	/// Speed the player is trying to reach, ramped by Acceleration and Deceleration;
	/// EffectiveMovementSpeed is what was actually covered.
	/// </summary>
	private float DesiredMovementSpeed;
	private float EffectiveMovementSpeed;
	private float CombatRotationTimer;
	private float MoveAfterModeSwitchTimer;

	private Transform HeadBone;

	private Vector3 JumpDestination;
	/// <summary>
	/// NextDirection is raw input, PreviousDirection is turned toward it, and CurrentDirection is
	/// turned toward PreviousDirection and used for motion and facing.
	/// </summary>
	private Vector3 NextDirection;
	private Vector3 PreviousDirection;
	private Vector3 CurrentDirection;
	private Vector3 NextSpawnLocation;

	private NavMeshAgent NavAgent;
	private PLAYER_ANIMATION PlayerAnimation;

	/*
	========================================
	PUBLIC METHODS
	========================================
	*/

	public void AllowMovement() {
		// Nothing clamps the count, so calls beyond the matching ForbidMovement calls leave it
		// below zero, which also blocks movement until a reset.
		--MovementLockCount;
	}

	public bool CanMove() {
		// Movement also waits for the writing flag to clear, not just for the lock.
		return MovementLockCount == 0 && !PlayerIsWriting;
	}

	/// <summary>
	/// Matches the non-arena branch of Respawn. ResetMovement after the teleport zeroes the lock
	/// that Kill took.
	/// </summary>
	public void FinalizeRespawnArena() {
		GAMEOBJECT_MANAGER.InterfaceFader.StartFadeOut(0.5f);
		TeleportPlayer(NextSpawnLocation);
		ResetMovement();
		ItIsDead = false;

		PlayerAnimation.Respawn();

		if (GAMEOBJECT_MANAGER.TypingManager.IsWriting()) {
			GAMEOBJECT_MANAGER.TypingManager.StopWriting();
		}
	}

	public void ForbidMovement() {
		++MovementLockCount;
	}

	public void Kill(Vector3 respawn_location) {
		if (ItIsDead == false) {

			ItIsDead = true;
			NextSpawnLocation = respawn_location;

			// This lock is not released by AllowMovement; the respawn paths zero the counter
			// through ResetMovement.
			ForbidMovement();

			PlayerAnimation.SetSliding(false);
			PlayerAnimation.TriggerAvatarDeath();

			TalkFXHelper.StartDeathSequence();

			// Uses the current profile's effect volume.
			FMOD_StudioSystem.instance.PlayOneShot("event:/Sfx/Death", transform.position, 
				GAMEOBJECT_MANAGER.ProfileManager.GetCurrentProfile().EffectVolume);

			if (GAMEOBJECT_MANAGER.TypingManager.IsWriting()) {
				GAMEOBJECT_MANAGER.TypingManager.StopWriting();
			}

			if (OnPlayerDeath != null) {
				OnPlayerDeath();
			}
		}
	}

	/// <summary>
	/// Leaves the move cheat first, because the cheat disables the agent and SetDestination needs
	/// it on the navmesh.
	/// </summary>
	public void MoveToLocation(Vector3 location) {
		if (DEBUG_MovecheatActivated) {
			DEBUG_ToggleMoveCheat();
		}

		if (NavAgent.isOnNavMesh) {
			// Takes only one lock per trip, even if a new destination is set before arrival;
			// Update releases it when the agent arrives.
			if (!ItIsMovingToLocation) {
				ForbidMovement();
			}

			//Reset Sliding Animation
			PlayerAnimation.SetSliding(false);

			// The agent steers facing during the trip; arrival in Update and StopCombat hand
			// rotation back to UpdateRotation.
			NavAgent.updateRotation = true;

			NavAgent.SetDestination(location);
			ItIsMovingToLocation = true;
		}
	}

	public void ReceivePower() {
		PlayerAnimation.PlayReceivePower();
	}

	public void StartDeathSequence()
	{
		if (OnStartDeathSequence != null) {
			OnStartDeathSequence();
		}
	}

	/// <summary>
	/// In arena mode only the event fires, and FinalizeRespawnArena does the teleport and reset
	/// later.
	/// </summary>
	public void Respawn() {
		if (OnPlayerWillRespawn != null) {
			OnPlayerWillRespawn();
		}

		if (!GAMEOBJECT_MANAGER.GameController.GameIsInArenaMode) {
            GAMEOBJECT_MANAGER.InterfaceFader.StartFadeOut(0.5f);
			TeleportPlayer(NextSpawnLocation);
			ResetMovement();
            ItIsDead = false;

			PlayerAnimation.Respawn();

            if (GAMEOBJECT_MANAGER.TypingManager.IsWriting()) {
                GAMEOBJECT_MANAGER.TypingManager.StopWriting();
            }
        }
	}

	/// <summary>
	/// Can add two locks: MoveToLocation takes one when no trip is running, and a second is taken
	/// here if combat was not yet on. For example, the count goes 0 to 2, arrival drops it to 1,
	/// and StopCombat brings it back to 0.
	/// </summary>
	public void StartCombat(Vector3 combat_position) {	
		MoveToLocation(combat_position);

		if (!GAMEOBJECT_MANAGER.TypingManager.ItIsInCombat) {
			ForbidMovement();
		}

		GAMEOBJECT_MANAGER.TypingManager.ToggleCombatMode(true);
	}

	public void StopCombat() {
	
		if (NavAgent.isOnNavMesh) {
			NavAgent.ResetPath();
		}

		NavAgent.updateRotation = false;

		AllowMovement();

		// Resyncs CurrentRotation with the agent-driven facing so UpdateRotation continues from
		// where the player points instead of snapping back.
		CurrentRotation = transform.rotation;

		DesiredMovementSpeed = 0;
		EffectiveMovementSpeed = 0;
	}

	/// <summary>
	/// Snaps the target to the nearest navmesh point within 10 units, and uses the raw position
	/// when none is found.
	/// </summary>
	public void TeleportPlayer(Vector3 new_position, bool it_is_from_teleporter = false) {
		NavMeshHit hit_info;
		NavMesh.SamplePosition(new_position, out hit_info, 10f, NavMesh.AllAreas);

		// Jumping and the move cheat disable the agent, so it is re-enabled before Warp.
		NavAgent.enabled = true;

		Vector3 destination;

		if (hit_info.hit == true) {
			destination = hit_info.position;
		}
		else {
			destination  = new_position;
		}

		NavAgent.Warp(destination);
		GAMEOBJECT_MANAGER.MainCamera.GetComponent<CAMERA_MAIN>().PlayerTeleported();

		// The chained assignment zeroes both the Euler angles and CurrentDirection, so the player
		// faces world forward and UpdateRotation leaves it alone.
		transform.eulerAngles = 
			CurrentDirection = Vector3.zero;

		ItWasTeleportedByTile = it_is_from_teleporter;

		if (NavAgent.isOnNavMesh == false) {
			Debug.LogWarning("Player not on navmesh after teleport");
		}
		else {
			NavAgent.ResetPath();
		}

		// Every teleport saves, including respawns and map loads.
		GAMEOBJECT_MANAGER.GameController.Save();
	}

	/*
	========================================
	INTERNAL METHODS
	========================================
	*/

	internal void DEBUG_ResetMovementLock() {
		MovementLockCount = 0;
	}

	/// <summary>
	/// With the cheat on, the agent is off and movement writes transform.position directly. Turning
	/// it off teleports in place to put the agent back on the navmesh.
	/// </summary>
	internal void DEBUG_ToggleMoveCheat() {
		DEBUG_MovecheatActivated = !DEBUG_MovecheatActivated;

		if (DEBUG_MovecheatActivated)
		{
			NavAgent.enabled = false;
		}
		else
		{
			NavAgent.enabled = true;

			//Re-enable nav agent
			TeleportPlayer(transform.position);
		}
	}

	/// <summary>
	/// The agent first walks to jump_start under a lock. UpdateJump then disables the agent within
	/// 1 unit and flies the transform toward JumpDestination.
	/// </summary>
	internal void StartJumpingSequence(Vector3 jump_start, Vector3 jump_destination) {
		if (!ItIsJumping)
		{
			NavAgent.SetDestination(jump_start);
			ForbidMovement();
			ItIsJumping = true;
			JumpDestination = jump_destination;
		}
	}

	/*
	========================================
	PRIVATE METHODS
	========================================
	*/

	private void Awake()
	{
		MovementLockCount = 0;

		NavAgent = GetComponent<NavMeshAgent>();
		// The agent moves the position while UpdateRotation handles facing.
		NavAgent.autoRepath = false;
		NavAgent.updatePosition = true;
		NavAgent.updateRotation = false;

		ItIsSprinting = false;
		ItIsReorienting = false;
		ItWasSprinting = false;
		DEBUG_MovecheatActivated = false;

		DesiredMovementSpeed = 0f;

		//Get the child object with the animation script atached
		PlayerAnimation = transform.GetChild(0).GetComponent<PLAYER_ANIMATION>();

		// The head bone is found by scene-wide name and is rotated in LateUpdate.
		HeadBone = GameObject.Find("head_bone").transform;

		PreviousDirection = Vector3.forward;
		CurrentDirection = Vector3.forward;
	}

	private void GameController_OnSceneLoaded()
	{
		ItWasTeleportedByTile = false;
		GAMEOBJECT_MANAGER.TileManagerLayer.OnMapLoaded += TileManagerLayer_OnMapLoaded;
	}

	/// <summary>
	/// Runs after animation, so the head rotation set here replaces the animated pose; the extra
	/// -90 degrees about x lines the bone's axes up with the look direction.
	/// </summary>
	private void LateUpdate() {
		//Update head rotation
		if (MovementLockCount == 0 && DesiredMovementSpeed > 0.1f) {
			Quaternion head_rotation = Quaternion.LookRotation(PreviousDirection, new Vector3(0f, 1f, 0f));
			head_rotation *= Quaternion.Euler(-90f, 0f, 0f);
			HeadBone.rotation = head_rotation;
		}

		PlotManager.Instance.PlotAdd("PlayerSpeed", PlayerAnimation.GetSpeed());
	}

	/// <summary>
	/// Zeroing the lock discards every outstanding ForbidMovement call, including the one from
	/// Kill.
	/// </summary>
	private void ResetMovement() {
		NextDirection = 
			PreviousDirection = 
			CurrentDirection = Vector3.zero;

		CurrentRotation = Quaternion.identity;
		ItIsMovingToLocation = false;
		MovementLockCount = 0;
	}

	private void Start() {
		GAMEOBJECT_MANAGER.TypingManager.OnWritingModeChanged += TypingManager_OnWritingModeChanged;
		GAMEOBJECT_MANAGER.GameController.OnSceneLoaded += GameController_OnSceneLoaded;
		GAMEOBJECT_MANAGER.TypingManager.OnTargetWordUpdated += TypingManager_OnTargetWordUpdated;

		PlotManager.Instance.PlotCreate("PlayerSpeed", new Vector2(100, 15f), 0f, 15f, Color.blue, new Vector2(0, 0));
	}

	/// <summary>
	/// Chooses a spawn point, then clears all movement, jump and trip state so nothing carries over
	/// from the previous map.
	/// </summary>
	private void TileManagerLayer_OnMapLoaded() {
		if (NextSpawnPoint == null || NextSpawnPoint.Length == 0) {
			if (GAMEOBJECT_MANAGER.CurrentLevel.SpawnPoint != null) {
				TeleportPlayer(GAMEOBJECT_MANAGER.CurrentLevel.SpawnPoint.transform.position);
			}
		}
		else {
			Vector3 position;

			if (NextSpawnPoint == "use_position") {
				position = NextSpawnPointPosition;
			}
			else {
				position = GameObject.Find(NextSpawnPoint).transform.position;
			}

			TeleportPlayer(position);
			NextSpawnPoint = null;
		}

		MovementLockCount = 0;
		ItIsReorienting = false;
		ItIsSprinting = false;
		ItIsJumping = false;
		ItIsMovingToLocation = false;

		NextDirection = Vector3.zero;
		PreviousDirection = Vector3.zero;
		CurrentDirection = Vector3.zero;

		CurrentRotation = Quaternion.identity;
		ItIsMovingToLocation = false;

		PlayerAnimation.EndJump();
	}

	/// <summary>
	/// Leaves facing unchanged if any non-UI candidate lies 45 degrees or more from
	/// CurrentDirection. Otherwise, when standing almost still, not on ice, and at least 45 degrees
	/// off the flattened direction to the target, it snaps direction to that target and starts a
	/// timed combat turn.
	/// </summary>
	private void TypingManager_OnTargetWordUpdated(INTERACTABLE_TEXT target, System.Collections.Generic.List<INTERACTABLE_TEXT> potential_target_array) {
		if (!target.IsUI()) {
			foreach (INTERACTABLE_TEXT potential_target in potential_target_array) {
				Vector3 direction = potential_target.transform.position - transform.position;

				if (!potential_target.IsUI()) {
					if (Vector3.Angle(CurrentDirection, direction) >= 45) {
						return;
					}
				}
			}

			Vector3 direction_to_target = (target.transform.position - transform.position);
			// Built the same way as in Update so it can be compared with CurrentAreaMask.
			int sliding_mask = 1 << NavMesh.GetAreaFromName("Ice");

			direction_to_target.y = 0;
			direction_to_target.Normalize();

			if (PlayerAnimation.GetSpeed() < 0.1f && Vector3.Angle(CurrentDirection, direction_to_target) >= 45 && CurrentAreaMask != sliding_mask) {
				PreviousDirection = direction_to_target;
				CurrentDirection = direction_to_target;
				ItIsReorienting = true;
				CombatRotationTimer = 0f;
				PlayerAnimation.TriggerCombatRotation();
			}
		}
	}

	/// <summary>
	/// Only turning typing on is handled here; Update clears the flag once typing has ended.
	/// </summary>
	private void TypingManager_OnWritingModeChanged(bool it_can_write) {
		if (it_can_write) {
			MoveAfterModeSwitchTimer = 0f;
			PlayerIsWriting = true;
		}
	}

	private void Update()  {
		if (GAMEOBJECT_MANAGER.GameController != null && GAMEOBJECT_MANAGER.GameController.GameIsPaused) {
			return;
		}

		if (GAMEOBJECT_MANAGER.GameController != null && GAMEOBJECT_MANAGER.GameController.GameIsInMenuMode) {
			return;
		}

		NavMeshHit hit;
		// Samples within 0.1 units; hit.mask is a bitmask of navmesh areas, so ice matches only
		// when the player stands on the Ice area alone.
		NavMesh.SamplePosition(transform.position, out hit, 0.1f, NavMesh.AllAreas);
		CurrentAreaMask = hit.mask;
		int sliding_area = NavMesh.GetAreaFromName("Ice");
		int sliding_mask = 1 << sliding_area;

		// Arrival is when a finished path has under 0.1 units left; this releases the trip's lock
		// and clears directions.
		if (ItIsMovingToLocation && NavAgent.isOnNavMesh && NavAgent.remainingDistance < 0.1f && NavAgent.pathPending == false) {
			NavAgent.ResetPath();
			NavAgent.updateRotation = false;

			NextDirection = 
				PreviousDirection = 
				CurrentDirection = Vector3.zero;

			CurrentRotation = Quaternion.identity;
			ItIsMovingToLocation = false;

			AllowMovement();
		}

		if (MovementLockCount == 0) {
			if (CurrentAreaMask == sliding_mask) {
				UpdateSlidingMovement();
			}
			else {
				UpdateNormalMovement();
			}
		}
		else {
			if (ItIsJumping) {
				UpdateJump();
			}
			else {
				// While locked, the animation follows the agent's real velocity.
				PlayerAnimation.SetSpeed(NavAgent.velocity.magnitude);

				// A normalized vector has magnitude above zero only when the velocity is non-zero.
				if (NavAgent.velocity.normalized.magnitude > 0f
				&&  ItIsMovingToLocation) {
					NextDirection = NavAgent.velocity.normalized;
					PreviousDirection = NextDirection;
					CurrentDirection = NextDirection;
				}
			}
		}

		//Move anyway
		if (PlayerIsWriting) {
			// After typing ends, the flag stays set while a direction is held, for at most 0.2
			// seconds. This stops a key held during typing from moving the player at once; with no
			// key held it clears on the first frame.
			if (!GAMEOBJECT_MANAGER.TypingManager.IsWriting()) {
				Vector3 temp;
				PlayerIsWriting = GAMEOBJECT_MANAGER.ControlsManager.GetInputDirection(out temp);
				MoveAfterModeSwitchTimer += Time.deltaTime;
				if (MoveAfterModeSwitchTimer > 0.2f) {
					PlayerIsWriting = false;
				}
			}
		}

		if (ItIsReorienting) {
			UpdateCombatRotation();
		}
		else {
			UpdateRotation();
		}
	}

	/// <summary>
	/// With the defaults, nothing turns for 0.2 s, then the slerp factor rises from 0 to 1 over 0.4
	/// s and the turn ends after 0.6 s. Each step starts from the updated CurrentRotation, so it
	/// closes in faster than linearly.
	/// </summary>
	private void UpdateCombatRotation() {
		Quaternion newRotation = Quaternion.LookRotation(CurrentDirection);

		CombatRotationTimer += Time.deltaTime;

		if (CombatRotationTimer > CombatRotationWaitAnim) {
			CurrentRotation = Quaternion.Slerp(CurrentRotation, newRotation, (CombatRotationTimer - CombatRotationWaitAnim) / CombatRotationTurnTime);
			transform.rotation = CurrentRotation;

			if (CombatRotationTimer > CombatRotationWaitAnim + CombatRotationTurnTime) {
				ItIsReorienting = false;
			}
		}
	}

	/// <summary>
	/// ItWasSprinting keeps the state from before the toggle, so switching sprint off selects the
	/// sprint-stop deceleration branch.
	/// </summary>
	private void UpdateInput() {
		if (GAMEOBJECT_MANAGER.ControlsManager.IsToggleSprintPressed()) {
			ItWasSprinting = ItIsSprinting;
			ItIsSprinting = !ItIsSprinting;
		}
	}

	/// <summary>
	/// Has two phases. While the agent is enabled, the player walks to the jump start and the agent
	/// is switched off within 1 unit. After that the transform flies flat at 15 units per second
	/// and starts sinking at 9.81 per second within about 3.16 units (square distance 10), and it
	/// keeps sinking once within 1 unit. ItIsJumping is cleared only on map load.
	/// </summary>
	private void UpdateJump() {
		if (NavAgent.enabled == false) {
			Vector3 flatPosition = JumpDestination - transform.position;
			flatPosition.y = 0f;
			float sqrDistance = flatPosition.sqrMagnitude;

			if (sqrDistance > 1f) {
				flatPosition.Normalize();

				transform.position += flatPosition * 15f * Time.deltaTime;

				NextDirection = flatPosition;
				PreviousDirection = NextDirection;
				CurrentDirection = NextDirection;

				if (sqrDistance < 10f) {
					transform.position += Vector3.down * 9.81f * Time.deltaTime;
				}
			}
			else {
				transform.position += Vector3.down * 9.81f * Time.deltaTime;
			}
		}
		else {
			if (NavAgent.remainingDistance < 1f) {
				NavAgent.enabled = false;
				PlayerAnimation.StartJump();
			}
			else {
				PlayerAnimation.SetSpeed(NavAgent.velocity.magnitude);
				NextDirection = NavAgent.velocity.normalized;
				PreviousDirection = NextDirection;
				CurrentDirection = NextDirection;
			}
		}
	}

	private void UpdateNormalMovement() {
		Vector3 offset;
		Vector3 originalPosition;
		Vector3 differenceVectors;

		bool Iswaiting = false;

		PlayerAnimation.SetSliding(false);
		originalPosition = transform.position;

		UpdateInput();

		if (ItIsMoving) {
			// Uses the input read on the previous frame, because NextDirection is refreshed
			// further down this method.
			if (Vector3.Angle(PreviousDirection, NextDirection) <= 180f + TurnInPlaceAngle
			&&  Vector3.Angle(PreviousDirection, NextDirection) >= 180f - TurnInPlaceAngle) {
				// True only for world forward, left, forward-left and forward-right; right, back
				// and the back diagonals turn the other way.
				bool it_turns_left = NextDirection == Vector3.forward
				|| NextDirection == Vector3.left
				|| NextDirection == Vector3.Normalize(Vector3.left + Vector3.forward)
				|| NextDirection == Vector3.Normalize(Vector3.forward + Vector3.right);

				PreviousDirection = NextDirection;
				Iswaiting = true;
				PlayerAnimation.TriggerHalfTurn(it_turns_left);
			}
			else {
				// Turns at 20 radians per second; at 60 fps that is about 0.33 radians, or 19
				// degrees, per frame.
				PreviousDirection = Vector3.RotateTowards(PreviousDirection, NextDirection, 2000 * (1f / 100f) * Time.deltaTime, 2000 * (1f / 100f) * Time.deltaTime);
				PreviousDirection.Normalize();
			}
		}

		if (Iswaiting) {
			CurrentDirection = PreviousDirection;
		}
		else {
			// Follows more slowly, at 7.5 radians per second, or about 7 degrees per frame at 60
			// fps. This CurrentDirection drives both motion and facing.
			CurrentDirection = Vector3.RotateTowards(CurrentDirection, PreviousDirection, 750 * (1f / 100f) * Time.deltaTime, 750 * (1f / 100f) * Time.deltaTime);
		}

		if (DEBUG_MovecheatActivated == false) {
			if (MovementLockCount == 0 && !PlayerIsWriting) {
				ItIsMoving = GAMEOBJECT_MANAGER.ControlsManager.GetInputDirection(out NextDirection);
			}
			else {
				ItIsMoving = false;
			}
		}
		else {
			if (!PlayerIsWriting) {
				ItIsMoving = GAMEOBJECT_MANAGER.ControlsManager.GetInputDirection(out NextDirection);
			}
		}

		// While the animation refuses direction changes, a new direction stops motion instead of
		// turning.
		if (ItIsMoving && !PlayerAnimation.CanChangeDirection() && PreviousDirection != NextDirection) {
			ItIsMoving = false;
		}

		if (!ItIsMoving) {
			ItWasSprinting = false;
			ItIsSprinting = false;
		}

		if (MovementLockCount == 0 && ItIsMoving) {
			//deceleration from Sprint to Walk
			if (ItWasSprinting && !ItIsSprinting) {
				float OriginalSpeed = DesiredMovementSpeed;
				DesiredMovementSpeed -= SprintStopDeceleration * Time.deltaTime;
				DesiredMovementSpeed = Mathf.Max(DesiredMovementSpeed, 0f);
				if (OriginalSpeed < GAMEOBJECT_MANAGER.SkillManager.GetMaximumSpeed(ItIsSprinting)) {
					ItWasSprinting = false;
				}
			} else {
				DesiredMovementSpeed += Acceleration * Time.deltaTime;
				DesiredMovementSpeed = Mathf.Min(DesiredMovementSpeed, GAMEOBJECT_MANAGER.SkillManager.GetMaximumSpeed(ItIsSprinting));
			}
		}
		else {
			DesiredMovementSpeed -= Deceleration * Time.deltaTime;
			DesiredMovementSpeed = Mathf.Max(DesiredMovementSpeed, 0f);
		}

		offset = CurrentDirection * DesiredMovementSpeed * Time.deltaTime;

		if (DEBUG_MovecheatActivated == false) {
			if (NavAgent.isOnNavMesh) {
				NavAgent.Move(offset);
			}
		}
		else {
			transform.position += offset;
		}

		//Effective velocity
		differenceVectors = originalPosition - transform.position;
		// Measured from actual displacement, so motion blocked by navmesh edges shows a lower
		// speed to the animation.
		EffectiveMovementSpeed = differenceVectors.magnitude * (1f / Time.deltaTime);

		PlayerAnimation.SetSpeed(EffectiveMovementSpeed);
	}

	/// <summary>
	/// Skips a zero direction, for example after a reset or teleport, leaving the facing unchanged.
	/// Half of RotationSpeed is used, so the default 720 turns 360 degrees per second.
	/// </summary>
	private void UpdateRotation() {
		if (CurrentDirection != Vector3.zero) {
			Quaternion newRotation = Quaternion.LookRotation(CurrentDirection);
			CurrentRotation = Quaternion.RotateTowards(CurrentRotation, newRotation, RotationSpeed * Time.deltaTime / 2f);
			transform.rotation = CurrentRotation;
		}
	}

	/// <summary>
	/// On ice the direction is locked once sliding starts. Input is read only at zero speed, and
	/// the speed is pulled toward MaximumMovementSpeedOnIce from either side.
	/// </summary>
	private void UpdateSlidingMovement() {
		Vector3 offset;
		Vector3 originalPosition;
		Vector3 differenceVectors;
		
		originalPosition = transform.position;
		PlayerAnimation.SetSliding(true);
		PlayerAnimation.SetSpeed(0);

		//Movement
		ItIsMoving = false;

		//Sprint
		ItIsSprinting = false;
		ItWasSprinting = false;

		if (DesiredMovementSpeed == 0) {
			if (MovementLockCount == 0 && !GAMEOBJECT_MANAGER.TypingManager.IsWriting()) {
				ItIsMoving = GAMEOBJECT_MANAGER.ControlsManager.GetInputDirection(out NextDirection);

				if (ItIsMoving) {
					CurrentDirection = NextDirection;
					PreviousDirection = CurrentDirection;
					DesiredMovementSpeed = MaximumMovementSpeedOnIce;
				}
			}
		}
		else {
			if (DesiredMovementSpeed > MaximumMovementSpeedOnIce) {
				DesiredMovementSpeed -= Deceleration * Time.deltaTime;

				if (DesiredMovementSpeed < MaximumMovementSpeedOnIce) {
					DesiredMovementSpeed = MaximumMovementSpeedOnIce;
				}
			}

			if (DesiredMovementSpeed < MaximumMovementSpeedOnIce) {
				DesiredMovementSpeed += Acceleration * Time.deltaTime;

				if (DesiredMovementSpeed > MaximumMovementSpeedOnIce) {
					DesiredMovementSpeed = MaximumMovementSpeedOnIce;
				}
			}
		}

		offset = (CurrentDirection * DesiredMovementSpeed) * Time.deltaTime;

		if (DEBUG_MovecheatActivated == false) {
			if (NavAgent.isOnNavMesh) {
				NavAgent.Move(offset);
			}
		}
		else {
			transform.position += offset;
		}

		//Effective velocity
		differenceVectors = originalPosition - transform.position;
		EffectiveMovementSpeed = differenceVectors.magnitude * (1f / Time.deltaTime);

		PlayerAnimation.SetSpeed(EffectiveMovementSpeed);

		// A blocked slide stops: the speed is zeroed and the position restored to the start of the
		// frame, so new input is accepted next frame.
		if (EffectiveMovementSpeed < (DesiredMovementSpeed * RatioOfSlidingSpeedBeforeStoping)) {
			DesiredMovementSpeed = 0;
			EffectiveMovementSpeed = 0;
			transform.position = originalPosition;
		}
	}
}
