/*
 * Plays a destruction animation and a camera shake when Die is called. Once Delay seconds have
 * passed, it fades the alpha of every child mesh from 1 to 0 over DyingTime seconds and then
 * destroys the object. Die only sets the flag, and Update does the timed fade while the game is
 * not paused.
 */
using UnityEngine;

public class EFFECT_CODE_STALAGMITES2 : EFFECT_BASE 
{
	private Animation Animation;
	public float Delay = 1.0f;
	public float DyingTime = 1.0f;

	private float DyingTimer;
	private MeshRenderer[] ChildRenderer;
	private bool ItIsDying;

	public override void Die(bool after_reload)
	{
		ItIsDying = true;
		Animation.Play("a_destructible4b_opening");
		Camera.main.GetComponent<Camera_Shaking>().CameraShake(0.15f, 0.25f);
	}

	// Use this for initialization
	void Awake () 
	{
		DyingTimer = 0.0f;
		ItIsDying = false;
		Animation = GetComponentInChildren<Animation>();
		ChildRenderer = GetComponentsInChildren<MeshRenderer>();
	}

	private void ChangeAlpha(float current_alpha)
	{
		for (int i = 0; i < ChildRenderer.Length; i++)
		{
			if (ChildRenderer[i] != null)
			{
				ChildRenderer[i].material.SetFloat("_2sidedpaper_alpha", current_alpha);
			}
		}
	}
	// Update is called once per frame
	void Update () 
	{
		#region Standard System Call
		if (GAMEOBJECT_MANAGER.GameController != null && 
		    GAMEOBJECT_MANAGER.GameController.GameIsPaused)
			return;
		#endregion
		
		if(ItIsDying)
		{
			DyingTimer += Time.deltaTime;
			
			if(DyingTimer >= Delay)
			{
				// Alpha is 1 when DyingTimer equals Delay and falls linearly after that. With
				// Delay 1 and DyingTime 1, a timer of 1.5 gives 1 - 0.5 = 0.5.
				ChangeAlpha(Mathf.Lerp (0.0f, 1.0f, 1.0f - ((DyingTimer - Delay) / DyingTime)));
			}
			
			if((DyingTimer - Delay) >= DyingTime)
			{
				Destroy (gameObject);
				ItIsDying = false;
			}
		}

	}
}
