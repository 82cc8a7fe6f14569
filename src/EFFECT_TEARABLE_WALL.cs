/*
 * Tears down a wall. Die plays the opening animation and shakes the camera. Unless the game is
 * paused, Update then stops the nav-mesh obstacle from carving after DyingTime/3.5, fades the
 * alpha of the child renderers from 1 to 0 during a second DyingTime, and destroys the wall at
 * twice DyingTime.
 */
using UnityEngine;

public class EFFECT_TEARABLE_WALL : EFFECT_BASE
{
	Animation Animation;
	NavMeshObstacle NavObstacle;

	Renderer[] ChildRenderer;

	public float DyingTime = 1.0f;
	float DyingTimer;
	bool ItIsDying = false;
	
	public override void Die(bool after_reload)
	{
		ItIsDying = true;
		
		Animation.Play("tearable_wall_opening");
		
		Camera.main.GetComponent<Camera_Shaking>().CameraShake(0.15f, 0.25f);
	}

	public override void Hit() {}

	void Awake()
	{
		DyingTimer = 0.0f;
		ItIsDying = false;

		Animation = GetComponentInChildren<Animation>();
		NavObstacle = GetComponentInChildren<NavMeshObstacle>();
		ChildRenderer = GetComponentsInChildren<Renderer>();
	}
	

	void ChangeAlpha(float current_alpha)
	{
		for (int i = 0; i < ChildRenderer.Length; ++i)
		{
			if (ChildRenderer[i] != null)
			{
				// Reading material gives each renderer its own material instance, so only this
				// wall's alpha changes.
				ChildRenderer[i].material.SetFloat("_2sidedpaper_alpha", current_alpha);
			}
		}
	}
	


	void Update()
	{
		if (GAMEOBJECT_MANAGER.GameController != null && GAMEOBJECT_MANAGER.GameController.GameIsPaused)
			return;

		if (ItIsDying)
		{
			DyingTimer += Time.deltaTime;
			

			if (DyingTimer > DyingTime/3.5f)
			{
				NavObstacle.carving = false;
			}

			if (DyingTimer > DyingTime)
			{
				ChangeAlpha( Mathf.Lerp( 1.0f, 0.0f, (DyingTimer-DyingTime) / DyingTime ) );
				
				if (DyingTimer - DyingTime >= DyingTime)
				{
					Destroy(gameObject);
				}
			}
		}
	}
}
