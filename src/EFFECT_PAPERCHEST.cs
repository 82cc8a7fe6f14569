/*
 * Drives a paper chest: Hit plays a hit animation, CountStat raises the opened-chest count and
 * pushes it to Steam, and Die starts particles, an opening animation and a camera shake. Update,
 * skipping paused frames, fades the child meshes from alpha 1 to 0, starting 0.5 seconds after Die
 * and lasting DyingTime seconds, then destroys the object.
 */
using UnityEngine;

public class EFFECT_PAPERCHEST : EFFECT_BASE {
	
	Animation Animation;
	MeshRenderer[] ChildRenderer;
	public float DyingTime=1f;

	float DyingTimer;
	
	bool ItIsDying;
	
	ParticleSystem Particles;
	
	public override void CountStat()
	{
		GAMEOBJECT_MANAGER.StatisticsManager.OpenenedChestCount++;

		// The local count always rises, but it is sent to Steam only when the Steam API is up and
		// stats have been received.
		if (SteamManager.Initialized && GAMEOBJECT_MANAGER.GameController.StatsReceived) {
			Steamworks.SteamUserStats.SetStat ("chest_opened", GAMEOBJECT_MANAGER.StatisticsManager.OpenenedChestCount);
		}
	}
	public override void Die(bool after_reload)
	{
		ItIsDying=true;
		Particles.Play();
		Animation.Play("paperchest_opening");
	
		Camera.main.GetComponent<Camera_Shaking>().CameraShake(0.15f,0.25f);
	}
	
	public override void Hit()
	{
		Animation.Play("Assets_hit_anim");
		
	}
	
	// Use this for initialization
	void Awake () {
		
		DyingTimer=0;
		ItIsDying=false;
		
		Particles=GetComponentInChildren<ParticleSystem>();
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
			if(DyingTimer>0.5f)
			{
				// With DyingTime 1, DyingTimer 0.75 gives Lerp(1,0,0.25), so the alpha is 0.75.
				ChangeAlpha(Mathf.Lerp(1f,0f,(DyingTimer-0.5f)/DyingTime));
				if(DyingTimer-0.5f >= DyingTime)
				{
					// Moving the particles under the root object keeps them alive for one second
					// after the chest is destroyed.
					Particles.transform.SetParent(GAMEOBJECT_MANAGER.RootObject.transform);
					Destroy(Particles.gameObject,1f);
					Destroy(this.gameObject);
				}
			}
		}
	}
}
