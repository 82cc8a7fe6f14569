/*
 * Plays an obelisk animation and a camera shake on Die, then Update, skipping paused frames, fades
 * the child meshes from alpha 1 toward 0, starting 0.75 seconds after Die and lasting DyingTime
 * seconds.
 */
using UnityEngine;

public class EFFECT_OBELISK : EFFECT_BASE {
	
	Animation Animation;
	MeshRenderer[] ChildRenderer;
	public float DyingTime=1f;

	float DyingTimer;
	
	bool ItIsDying;

	public override void Die(bool after_reload)
	{
			ItIsDying=true;
		Animation.Play("a_destructible_obelisk_anim",PlayMode.StopAll);
	
	Camera.main.GetComponent<Camera_Shaking>().CameraShake(0.15f,0.25f);
	
		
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
			if(DyingTimer>0.75f)
			{
				// Mathf.Lerp clamps its fraction, so alpha stays at 0 once DyingTimer passes 0.75
				// plus DyingTime.
				ChangeAlpha(Mathf.Lerp(1f,0f,(DyingTimer-0.75f)/DyingTime));
			}
		}
	}
}
