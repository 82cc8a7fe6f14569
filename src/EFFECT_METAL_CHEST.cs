/*
 * Each Hit on the chest plays a random loop clip. Die plays the opening clip, shakes the camera
 * and starts a fade that ends by destroying the object. CountStat raises the opened-chest count
 * and mirrors it to Steam once stats have been received.
 */
using UnityEngine;

public class EFFECT_METAL_CHEST : EFFECT_BASE {
	
	Animation Animation;
	MeshRenderer[] ChildRenderer;
	public float Delay=1f;
	public float DyingTime=1f;

	float DyingTimer;
	
	bool ItIsDying;


	public override void CountStat()
	{
		GAMEOBJECT_MANAGER.StatisticsManager.OpenenedChestCount++;

		if (SteamManager.Initialized && GAMEOBJECT_MANAGER.GameController.StatsReceived) {
			Steamworks.SteamUserStats.SetStat ("chest_opened", GAMEOBJECT_MANAGER.StatisticsManager.OpenenedChestCount);
		}
	}

	public override void Die(bool after_reload)
	{
			ItIsDying=true;
		Animation.Play("metal_chest_opening");
	
	Camera.main.GetComponent<Camera_Shaking>().CameraShake(0.15f,0.25f);
	}
	
	public override void Hit()
	{
		// The int overload of Random.Range excludes the upper bound, so this picks
		// metal_chest_loop1 to metal_chest_loop3.
		Animation.Play("metal_chest_loop"+Random.Range(1,4));
		
	}
	
	// Use this for initialization
	void Awake () {
		
		DyingTimer=0;
		ItIsDying=false;
		
		Animation=GetComponentInChildren<Animation>();
		ChildRenderer=GetComponentsInChildren<MeshRenderer>();
		
	}
	
	void ChangeAlpha(float current_alpha)
	{
		for(int i=0;i<ChildRenderer.Length;i++)	
		{
			if(ChildRenderer[i]!=null)
			ChildRenderer[i].material.SetFloat("_2sidedpaper_alpha", current_alpha);
		}
	}
	
	
	// Update is called once per frame
	void Update () {
		if(GAMEOBJECT_MANAGER.GameController!=null && GAMEOBJECT_MANAGER.GameController.GameIsPaused)
			return;
		
		if(ItIsDying)
		{
			DyingTimer+=Time.deltaTime;
			if(DyingTimer>=Delay)
			{
				// Alpha stays untouched for Delay seconds, then falls from 1 to 0 over DyingTime;
				// with both at 1, at 1.5 s it is 0.5.
				ChangeAlpha(Mathf.Lerp(0f,1f,(1f-(DyingTimer-Delay)/DyingTime)));
			}
			if(DyingTimer-Delay >= DyingTime)
			{
				Destroy(this.gameObject);
				ItIsDying=false;
			}
		}
	}
}
