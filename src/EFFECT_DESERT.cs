/*
 * Destroys a desert prop. Die starts its particles, animation and camera shake, and Update fades
 * the child meshes over DyingTime, starting one second after Die. The particle system is then
 * detached so it outlives the destroyed object by one second.
 */
using UnityEngine;

public class EFFECT_DESERT : EFFECT_BASE 
{
	private Animation Animation;
	public float DyingTime = 1.0f;
	private float DyingTimer;
	private MeshRenderer[] ChildRenderer;
	private bool ItIsDying;
	private ParticleSystem Particles;

	public override void Die(bool after_reload)
	{
		ItIsDying = true;
		Particles.Play ();
		Animation.Play("a_destructible_desert_anim");
		Camera.main.GetComponent<Camera_Shaking>().CameraShake(0.15f, 0.25f);
	}

	// Use this for initialization
	void Awake () 
	{
		DyingTimer = 0.0f;
		ItIsDying = false;
		Particles = GetComponentInChildren <ParticleSystem>();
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
			
			// The fade start is a fixed one second; with DyingTime 2, a timer of 2.0 gives alpha
			// 0.5.
			if(DyingTimer > 1.0f)
			{
				ChangeAlpha(Mathf.Lerp (1.0f, 0.0f, (DyingTimer - 1.0f) / DyingTime));
				
				// 1.0 Because it's the middle of the frame and what we want is to detach the particles when there's no model
				
				if((DyingTimer - 1.0f) >= DyingTime)
				{
					// Reparenting to the root keeps the particles alive when this object is
					// destroyed two lines below.
					Particles.transform.SetParent (GAMEOBJECT_MANAGER.RootObject.transform);
					Destroy (Particles.gameObject, 1.0f);
					Destroy (gameObject);
				}
			}
		}
	}
}
