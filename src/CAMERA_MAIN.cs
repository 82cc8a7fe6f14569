/*
 * Drives the main follow camera in LateUpdate through one of four exclusive modes. A pending
 * teleport snaps it to the player plus the base offset. A path animation first blends from the
 * saved pose onto the path start and then plays. After an unfaded animation, a return blend eases
 * back to the player; otherwise the camera smooth-damps toward the player plus an offset. Trigger
 * volumes add and remove offsets on top of a per-level base, scene loads reset offsets and request
 * a teleport, and fader callbacks sequence faded animations.
 */
using UnityEngine;
using System.Collections.Generic;

using UnityStandardAssets.ImageEffects;

public class CAMERA_MAIN : MonoBehaviour
{
	#region CAMERA REFERENCES
	public float CameraSmoothDampValue = 0.25f;
	public float CameraMaximumSpeed = 10.0f;

	public float SmoothBeforeAnimationTime = 0.5f;
	public float FadeBeforeAnimationTime = 0.5f;

	/// <summary>
	/// When false, LateUpdate does nothing; it is set true in Start and on each scene load.
	/// </summary>
	internal bool ItShouldUpdate;

	Camera ChapterTransitionCamera;

	/// <summary>
	/// Volumes whose offsets are summed into TargetOffset; membership keeps one volume from being
	/// counted twice.
	/// </summary>
	List<CAMERA_CHANGER> CameraInfluenceArray;

	CameraPathAnimator CurrentAnimator;

	Vector3 CurrentCameraVelocity = Vector3.zero;
	Vector3 CurrentOffsetVelocity = Vector3.zero;

	Vector3 BaseOffset;

	Vector3 CurrentOffset;
	Vector3 TargetOffset;

	Vector3 PositionBeforeAnimation;

	/// <summary>
	/// Teleport only raises this flag; the next LateUpdate performs the snap, clears the flag and
	/// ends any running animation.
	/// </summary>
	bool ItShouldTeleportNextFrame = false;
	bool ItMustTransitionToPlayer = false;
	bool ItMustFade = false;
	bool ItWillAnimate = false;

	/// <summary>
	/// Easing time and speed cap for offset changes, copied from the last volume added or removed;
	/// both are zero until then.
	/// </summary>
	float OffsetChangeSmoothValue = 0.0f;
	float OffsetChangeMaximumSpeed = 0.0f;

	/// <summary>
	/// Seconds elapsed in the current blend, shared by the blend onto a path and the blend back to
	/// the player.
	/// </summary>
	float SmoothBeforeAnimationTimer = 0.0f;

	Quaternion RotationBeforeAnimation;

	Transform TargetTransform;

	TiltShift CameraTiltShift;
	#endregion

	#region PROPERTIES
	public bool ItIsAnimated { get; private set; }
	#endregion


	#region MONOBEHAVIOUR METHODS
	private void Awake()
	{
		ChapterTransitionCamera = transform.FindChild("ChapterTransitionCamera").GetComponent<Camera>();
		ChapterTransitionCamera.gameObject.SetActive(false);

		CameraTiltShift = GetComponent<TiltShift>();
	}

	void Start()
	{
		ItShouldUpdate = true;
	
		TargetTransform = GameObject.FindGameObjectWithTag("Player").transform;
		CameraTiltShift.enabled = GAMEOBJECT_MANAGER.ProfileManager.GetCurrentProfile().EdgeBlurEnabled;
		
		UpdateLookAt(TargetTransform.position);

		// CAMERA WILL TELEPORT AFTER THE LEVEL IS BUILT
		Teleport();

		#region MESSAGE/EVENT REGISTRATION
		GAMEOBJECT_MANAGER.ProfileManager.OnEdgeBlurChanged += ProfileManager_OnEdgeBlurChanged;

		GAMEOBJECT_MANAGER.GameController.OnSceneLoaded += GameController_OnSceneLoaded;
		GAMEOBJECT_MANAGER.GameController.OnSceneWillLoad += GameController_OnSceneWillLoad;

		GAMEOBJECT_MANAGER.InterfaceFader.OnTransitionFinished += InterfaceFader_OnTransitionFinished;
		#endregion

		// Set after Teleport is requested but before the first LateUpdate performs it, so the
		// first snap already uses this offset.
		BaseOffset = Vector3.one * 10.0f;

		CurrentOffset = BaseOffset;
		TargetOffset = BaseOffset;

		CameraInfluenceArray = new List<CAMERA_CHANGER>();
	}

	void UpdateLookAt(Vector3 new_look_at)
	{
		transform.LookAt(TargetTransform);
	}

	void ProfileManager_OnEdgeBlurChanged(bool new_value)
	{
		CameraTiltShift.enabled = new_value;
	}

	void ComputeOffset()
	{
		// Runs only in free-follow mode, so offsets do not move during blends or animations.
		CurrentOffset = Vector3.SmoothDamp(CurrentOffset, TargetOffset, ref CurrentOffsetVelocity, OffsetChangeSmoothValue, OffsetChangeMaximumSpeed, Time.deltaTime);
	}

	void GameController_OnSceneLoaded()
	{
		// Adopts the level's offset at once and drops every volume influence from the previous
		// scene.
		BaseOffset = GAMEOBJECT_MANAGER.CurrentLevel.CameraOffset;
		CurrentOffset = BaseOffset;
		TargetOffset = BaseOffset;

		CameraInfluenceArray.Clear();

		ItShouldUpdate = true;

		Teleport();
	}

	void GameController_OnSceneWillLoad(string scene_name)
	{
		CameraInfluenceArray.Clear();
		ChapterTransitionCamera.Render();
	}

	private void InterfaceFader_OnTransitionFinished()
	{
		// Acts only when a fade-in has just finished: it either starts the pending path animation
		// or restores the pre-animation pose and returns control, then fades back out in both
		// cases.
		if (GAMEOBJECT_MANAGER.InterfaceFader.IsFadedIn())
		{
			if (ItWillAnimate)
			{
				ItIsAnimated = true;
				ItWillAnimate = false;

				CurrentAnimator.Seek(0.0f);
				CurrentAnimator.Play();
			}
			else
			{
				ItIsAnimated = false;

				GAMEOBJECT_MANAGER.Player.GetComponent<PLAYER_MOVEMENT>().AllowMovement();

				// Restores the pose saved in StartAnimating.
				transform.position = PositionBeforeAnimation;
				transform.rotation = RotationBeforeAnimation;
			}

			GAMEOBJECT_MANAGER.InterfaceFader.StartFadeOut(FadeBeforeAnimationTime);
		}
	}

	void LateUpdate()
	{
		if (ItShouldUpdate == false)
			return;

		// Branches are checked in priority order: teleport, path blend, return blend, free follow.
		if (ItShouldTeleportNextFrame == true)
		{
			transform.position = TargetTransform.position + BaseOffset;
			UpdateLookAt(TargetTransform.position);

			ResetAndRecomputeOffset();

			if (ItIsAnimated == true)
			{
				// A teleport during an animation cancels it and unlocks player movement.
				GAMEOBJECT_MANAGER.Player.GetComponent<PLAYER_MOVEMENT>().DEBUG_ResetMovementLock();

				CurrentAnimator = null;
				ItIsAnimated = false;
			}

			ItShouldTeleportNextFrame = false;
		}
		else if (ItIsAnimated == true && ItMustFade == false && CurrentAnimator != null)
		{
			SmoothBeforeAnimationTimer += Time.deltaTime;

			// Example: with a 0.5 s blend time and the timer at 0.25 s, the camera sits halfway
			// between its saved pose and the path start; from 0.5 s on, the animator plays and is
			// restarted from 0 whenever it stops.
			if (SmoothBeforeAnimationTimer >= SmoothBeforeAnimationTime)
			{
				if (CurrentAnimator.isPlaying == false)
				{
					CurrentAnimator.Seek(0.0f);
					CurrentAnimator.Play();
				}
			}
			else
			{
				transform.position = Vector3.Lerp(PositionBeforeAnimation, CurrentAnimator.cameraPath.GetPathPosition(0.0f), SmoothBeforeAnimationTimer / SmoothBeforeAnimationTime);
				transform.rotation = Quaternion.Lerp(RotationBeforeAnimation, CurrentAnimator.cameraPath.GetPathRotation(0.0f, false), SmoothBeforeAnimationTimer / SmoothBeforeAnimationTime);
			}				
		}
		else if (ItMustTransitionToPlayer == true)
		{
			// Eases toward the player plus CurrentOffset, then unlocks movement once the timer
			// reaches SmoothBeforeAnimationTime.
			SmoothBeforeAnimationTimer += Time.deltaTime;

			if (SmoothBeforeAnimationTimer >= SmoothBeforeAnimationTime)
			{
				ItMustTransitionToPlayer = false;

				GAMEOBJECT_MANAGER.Player.GetComponent<PLAYER_MOVEMENT>().AllowMovement();
			}
			else
			{
				transform.position = Vector3.Lerp(PositionBeforeAnimation, TargetTransform.position + CurrentOffset, SmoothBeforeAnimationTimer / SmoothBeforeAnimationTime);
				transform.rotation = Quaternion.Lerp(RotationBeforeAnimation, 
				                                     Quaternion.LookRotation(TargetTransform.position - transform.position), 
				                                     SmoothBeforeAnimationTimer / SmoothBeforeAnimationTime);
			}	
		}
		else if (ItIsAnimated == false)
		{		
			ComputeOffset();
			
			// The position trails its goal by roughly CameraSmoothDampValue seconds, capped at
			// CameraMaximumSpeed units per second.
			transform.position = Vector3.SmoothDamp(transform.position, TargetTransform.position + CurrentOffset, ref CurrentCameraVelocity, CameraSmoothDampValue, CameraMaximumSpeed, Time.deltaTime);
			UpdateLookAt(TargetTransform.position);			
		}
	}

	#endregion

	#region PUBLIC METHODS
	public void AddOffset(CAMERA_CHANGER offset_influencer)
	{
		// A repeat call for a volume that is already listed is ignored, so its offset is never
		// added twice.
		if (CameraInfluenceArray.Contains(offset_influencer) == false)
		{
			TargetOffset += offset_influencer.NewOffset;

			// The volume touched last sets the easing for the whole offset.
			OffsetChangeSmoothValue = offset_influencer.OffsetSmoothDampValue;
			OffsetChangeMaximumSpeed = offset_influencer.OffsetMaximumChangingSpeed;

			CameraInfluenceArray.Add(offset_influencer);
		}
	}

	public void PlayerTeleported()
	{
		Teleport();
	}

	public void RemoveOffset(CAMERA_CHANGER offset_influencer)
	{
		if (CameraInfluenceArray.Contains(offset_influencer) == true)
		{
			TargetOffset -= offset_influencer.NewOffset;
			
			OffsetChangeSmoothValue = offset_influencer.OffsetSmoothDampValue;
			OffsetChangeMaximumSpeed = offset_influencer.OffsetMaximumChangingSpeed;
			
			CameraInfluenceArray.Remove(offset_influencer);
		}
	}

	/// <summary>
	/// Rebuilds TargetOffset from BaseOffset plus each listed volume whose collider bounds contain
	/// the player, drops the rest, and snaps CurrentOffset with no easing; e.g. base (10,10,10)
	/// plus a containing volume of (0,5,0) gives (10,15,10).
	/// </summary>
	public void ResetAndRecomputeOffset()
	{
		List<CAMERA_CHANGER> camera_influencer_to_remove = new List<CAMERA_CHANGER>();

		TargetOffset = BaseOffset;

		foreach (CAMERA_CHANGER camera_influencer in CameraInfluenceArray)
		{
			if (camera_influencer.GetComponent<Collider>().bounds.Contains(GAMEOBJECT_MANAGER.Player.transform.position))
			{
				TargetOffset += camera_influencer.NewOffset;
			}
			else
			{
				camera_influencer_to_remove.Add(camera_influencer);
			}
		}

		// Removal happens after the loop because a List cannot change while it is being
		// enumerated.
		CameraInfluenceArray.RemoveAll(x => camera_influencer_to_remove.Contains(x));

		CurrentOffset = TargetOffset;
	}

	/// <summary>
	/// Locks movement and saves the blend start. With fade, only a fade-in starts here and the
	/// fader callback begins playback; without fade, the blend onto the path begins next
	/// LateUpdate.
	/// </summary>
	public void StartAnimating(CameraPathAnimator animation_director, bool it_uses_fade)
	{	
		CurrentAnimator = animation_director;
		GAMEOBJECT_MANAGER.Player.GetComponent<PLAYER_MOVEMENT>().ForbidMovement();

		PositionBeforeAnimation = transform.position;
		RotationBeforeAnimation = transform.rotation;

		ItMustFade = it_uses_fade;

		if (ItMustFade == true)
		{
			ItWillAnimate = true;

			GAMEOBJECT_MANAGER.InterfaceFader.StartFadeIn(FadeBeforeAnimationTime);
		}
		else
		{
			ItIsAnimated = true;

			SmoothBeforeAnimationTimer = 0.0f;
		}
	}

	/// <summary>
	/// With fade, a second fade-in completes with ItWillAnimate false, restoring the saved pose;
	/// without fade, the camera blends back to the player from its current pose.
	/// </summary>
	public void StopAnimating()
	{
		CurrentAnimator = null;

		if (ItMustFade == true)
		{
			ItMustFade = false;
			GAMEOBJECT_MANAGER.InterfaceFader.StartFadeIn(FadeBeforeAnimationTime);
		}
		else
		{
			ItIsAnimated = false;
			ItMustTransitionToPlayer = true;

			SmoothBeforeAnimationTimer = 0.0f;

			PositionBeforeAnimation = transform.position;
			RotationBeforeAnimation = transform.rotation;
		}
	}

	public void Teleport()
	{		
		ItShouldTeleportNextFrame = true;
	}
	#endregion
}
