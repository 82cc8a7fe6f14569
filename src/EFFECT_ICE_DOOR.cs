/*
 * When killed, the door plays its animation and turns on navmesh carving. Update then runs a timer
 * that fires two camera shakes, at 0.8 s and 1.5 s, and turns carving off again at 2.4 s.
 */
using UnityEngine;

public class EFFECT_ICE_DOOR : EFFECT_BASE {
	
	Animation DoorAnimation;

	bool ItIsActive;
	bool FirstShakeDone,SecondShakeDone;
	
	NavMeshObstacle NavObstacle;

	
	float ShakeTimer;
	
	
	public override void Die(bool after_reload)
	{
		NavObstacle.carving=true;
		DoorAnimation.Play();
		ItIsActive=true;
	}
	

	
	public override void Hit()
	{
	}
	
	
	// Use this for initialization
	void Awake () {
		DoorAnimation=this.GetComponentInChildren<Animation>();
		
		NavObstacle=this.GetComponent<NavMeshObstacle>();

		
		ItIsActive=false;
		FirstShakeDone=false;
		SecondShakeDone=false;
	}
	
	// Update is called once per frame
	void Update () {
		if(ItIsActive)
		{
			// Each shake has its own done flag, so it fires once even though the timer stays past
			// its threshold on later frames.
			ShakeTimer+=Time.deltaTime;
			if(!FirstShakeDone)
			{
				if(ShakeTimer>=0.8f)
				{
					FirstShakeDone=true;
					Camera.main.GetComponent<Camera_Shaking>().CameraShake(0.15f,0.33f);
				}
			}
			if(!SecondShakeDone)
			{
				if(ShakeTimer>=1.5f)
				{
					Camera.main.GetComponent<Camera_Shaking>().CameraShake(1f,0.075f);
					SecondShakeDone=true;
				}
			}
			if(ShakeTimer>=2.4f)
			{
				ItIsActive=false;
				NavObstacle.carving=false;
			}
		}
	}
}
