/*
 * Unfolds the bridge in steps: each Hit plays a sound and queues the next opening clip, numbered
 * by ActivationCount. Die removes the ghost child after two seconds. If at least one Hit happened,
 * it queues only the final clip with a sound; otherwise it queues clips 0 through 5 in order.
 */
using UnityEngine;

public class EFFECT_MECHANICAL_BRIDGE : EFFECT_BASE {
	
	Animation BuildingConstruction;

	int ActivationCount;
	// Use this for initialization
	void Awake () 
	{
		ActivationCount=0;
		BuildingConstruction=GetComponentInChildren<Animation>();
	}

	public override void Die(bool after_reload)
	{

		Destroy(this.transform.Find("a_lightcity_bridge/a_lightcity_bridge_ghost").gameObject, 2f);//Hack !!
		if(ActivationCount>0)
		{
			FMOD_StudioSystem.instance.PlayOneShot("event:/Sfx/Assets/Unfolding", this.transform.position,GAMEOBJECT_MANAGER.ProfileManager.GetCurrentProfile().EffectVolume);
			BuildingConstruction.PlayQueued ("a_lightcity_bridge_opening5");
		}
		else
		{
			BuildingConstruction.PlayQueued ("a_lightcity_bridge_opening0");
			BuildingConstruction.PlayQueued ("a_lightcity_bridge_opening1");
			BuildingConstruction.PlayQueued ("a_lightcity_bridge_opening2");
			BuildingConstruction.PlayQueued ("a_lightcity_bridge_opening3");
			BuildingConstruction.PlayQueued ("a_lightcity_bridge_opening4");
			BuildingConstruction.PlayQueued ("a_lightcity_bridge_opening5");
		}
		
		
	}
	
	public override void Hit()
	{
		FMOD_StudioSystem.instance.PlayOneShot("event:/Sfx/Assets/UnfoldPlate", this.transform.position,GAMEOBJECT_MANAGER.ProfileManager.GetCurrentProfile().EffectVolume);

		// The first Hit queues opening0, the second opening1, and so on; PlayQueued waits for the
		// clip already playing.
		BuildingConstruction.PlayQueued ("a_lightcity_bridge_opening"+ActivationCount);
		
		ActivationCount++;
	}
	
	
	// Update is called once per frame
	void Update () {
	
	}
}
