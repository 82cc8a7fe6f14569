/*
 * Keeps a flower floating and spinning until Die is called, then eases it back to its starting
 * pose. While waiting, Update bobs the child anim_parent around the spawn position with a sine of
 * amplitude 0.75 and spins it. Die stops that motion and sets _IsActive to 0 on every material
 * under the parent. It then plays the opening animation and plays a sound unless it is restoring
 * after a reload.
 */
using UnityEngine;

public class EFFECT_FLOWER : EFFECT_BASE
{
	private Animation Animation;
	public float DyingTime = 5.0f;
	private float DyingTimer;
	private Transform ChildAssetTransform;
	private MeshRenderer[] ChildRenderer;
	private float AnimTimer;
	private Vector3 CurrentRot;
	private Vector3 RotationOrigin;
	private Vector3 CurrentPos;
	private Vector3 AnimOrigin;
	private bool Waiting4Interaction;
	private bool ItIsDying;
	
	public override void Die(bool after_reload)
	{
		ItIsDying = true;
		Camera.main.GetComponent<Camera_Shaking>().CameraShake(0.15f, 0.25f);
		
		// Trick to have all particles going away at the same time. Otherwise they'll all hide themselves at a different time
		Renderer[] rens = transform.parent.GetComponentsInChildren<Renderer>();
		
		for (int i = 0; i < rens.Length; i++)
		{
			Material[] mats = rens[i].materials;
			
			for (int j = 0; j < mats.Length; j++)
			{
				mats[j].SetFloat("_IsActive", 0.0f);
			}
		}
		
		Waiting4Interaction = false;
		
		Animation.Play("a_destructible_flower_opening");
		
		if(!after_reload)
			FMOD_StudioSystem.instance.PlayOneShot("event:/Sfx/Background/WindyTile", transform.position, GAMEOBJECT_MANAGER.ProfileManager.GetCurrentProfile().EffectVolume);
	}

	// Use this for initialization
	void Awake () 
	{
		DyingTimer = 0.0f;
		ItIsDying = false;
		Waiting4Interaction = true;
		Animation = GetComponentInChildren<Animation>();
		ChildRenderer = GetComponentsInChildren<MeshRenderer>();
		ChildAssetTransform = transform.Find ("anim_parent");
		AnimOrigin = transform.position;
		RotationOrigin = transform.rotation.eulerAngles;
	}

	// Update is called once per frame
	void Update () 
	{
		// The bobbing runs before the pause check, so it keeps moving while the game is paused.
		if(Waiting4Interaction)
		{
			AnimTimer += Time.deltaTime;
			ChildAssetTransform.transform.position = AnimOrigin + new Vector3(0.0f, Mathf.Sin(AnimTimer) * 0.75f, 0.0f);
			
			// Wrapping at 2π keeps AnimTimer small without changing the sine value.
			if (AnimTimer >= 2.0f * Mathf.PI)
			{
				AnimTimer -= 2.0f * Mathf.PI;
			}
			
			// Spins 100 degrees per second around the local y axis.
			ChildAssetTransform.transform.Rotate(new Vector3(0.0f,1.0f,0.0f) * Time.deltaTime * 100);
		}

		#region Standard System Call
		if (GAMEOBJECT_MANAGER.GameController != null && 
		    GAMEOBJECT_MANAGER.GameController.GameIsPaused)
			return;
		#endregion

		if(ItIsDying)
		{
			CurrentPos = ChildAssetTransform.transform.position;
			CurrentRot = ChildAssetTransform.transform.rotation.eulerAngles;
			// DyingTimer is a 0-to-1 fraction that reaches 1 after DyingTime seconds. With the
			// default of 5 s, each frame adds deltaTime / 5.
			DyingTimer += Time.deltaTime / DyingTime;
			
			// Each Lerp starts from the current pose, so the return eases out instead of moving
			// linearly.
			ChildAssetTransform.transform.position = Vector3.Lerp(CurrentPos, AnimOrigin, DyingTimer);
			ChildAssetTransform.transform.eulerAngles = Vector3.Lerp(CurrentRot, RotationOrigin, DyingTimer);
			
			if(DyingTimer >= 1.0f)
			{
				ItIsDying = false;
			}
		}

	}
}
