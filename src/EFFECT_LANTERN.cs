using UnityEngine;

public class EFFECT_LANTERN : EFFECT_BASE {
	public Material LitMaterial;
	
	Animation Animation;

	public override void Die(bool after_reload)
	{
		if (!after_reload)
		{
			Animation.Play ("a_city_lantern_impact", PlayMode.StopAll);
		}

		GetComponentInChildren<Renderer>().material=LitMaterial;


	}
	
	
	// Use this for initialization
	void Awake () 
	{
		Animation=GetComponentInChildren<Animation>();
	}
	
	// Update is called once per frame
	void Update () 
	{
		if(!Application.isPlaying)
			return;
		
		
		
	}
}
