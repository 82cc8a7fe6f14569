/*
 * Stages a lightning strike on a set of buildings. Awake finds the lit and unlit building objects,
 * the strike effect and the falling-parts animation by child path, and Hit resets that state and
 * starts a timer. Update then runs a timeline relative to Time_Strike: first the strike effect and
 * a screen flash driven by FlashCurve, then the buildings flicker between lit and unlit, with the
 * impact animation started on the second switch. The effect stops updating six seconds after the
 * strike.
 */
using UnityEngine;

public class EFFECT_LIGHTNING_STORM : EFFECT_BASE {
	
	GameObject Buildings_on,Buildings_off;
	GameObject Fx_Lightning;
	public AnimationCurve FlashCurve;
	
	CC_Levels ScreenOverlayEffect;
	
	bool ItIsActive;
	
	float Timer;
	public float Time_Strike=0.4f;
	
	bool TimerFirstCheck,TimerSecondCheck,TimerSecondCheck2,TimerSecondCheck3,TimerSecondCheck4,TimerSecondCheck5,TimerThirdCheck;
	
	Animation Lightning_impact;
	
	public override void Hit()
	{
		Reset ();

		ItIsActive=true;
	}
	void Awake () {
		Buildings_on=this.transform.FindChild("u_entrance_lightcity/Objects_buildings_on").gameObject;
		Buildings_off=this.transform.FindChild("u_entrance_lightcity/Objects_buildings_off").gameObject;
		Fx_Lightning=this.transform.FindChild("fx_strike_lightning").gameObject;
		Lightning_impact=this.transform.FindChild("u_entrance_lightcity_falling_parts").GetComponent<Animation>();
		
		ScreenOverlayEffect=Camera.main.GetComponent<CC_Levels>();
		
		Reset ();
	}
	
	/// <summary>
	/// Restores the lit buildings, hides the strike and clears the timer and every step flag, so a
	/// repeated Hit replays the whole sequence from the start.
	/// </summary>
	void Reset () {
		

		Buildings_on.SetActive(true);
		Buildings_off.SetActive(false);
		Fx_Lightning.SetActive(false);
		
		
		Timer=0f;
		TimerFirstCheck=false;
		TimerSecondCheck=false;
		TimerSecondCheck2=false;
		TimerSecondCheck3=false;
		
		TimerSecondCheck4=false;
		TimerSecondCheck5=false;
		TimerThirdCheck=false;
	}
	
	void Start(){
		
	}
	
	// Update is called once per frame
	void Update () {
		if(ItIsActive)
		{

			Timer+=Time.deltaTime;
			if(!TimerFirstCheck)
			{
				if(Timer> Time_Strike)
				{
					TimerFirstCheck=true;
					Fx_Lightning.SetActive(true);
					
					Camera.main.GetComponent<CC_Levels>().StartEffect(FlashCurve);
				}
			}
			
			
			// With Time_Strike at 0.4, the buildings go dark after 0.9 s, light after 1.1 s, dark
			// after 1.2 s, light after 1.3 s and end dark after 1.4 s.
			if(!TimerSecondCheck)
			{
				if(Timer> Time_Strike+0.5)
				{
					TimerSecondCheck=true;
					

					Buildings_on.SetActive(false);
					Buildings_off.SetActive(true);
				}
			}
			
			if(!TimerSecondCheck2)
			{
				if(Timer> Time_Strike+0.7)
				{
					TimerSecondCheck2=true;
					
		
					Buildings_on.SetActive(true);
					Buildings_off.SetActive(false);
					Lightning_impact.Play("u_entrance_lightcity_LightningImpact");

				}
			}
			
			if(!TimerSecondCheck3)
			{
				if(Timer> Time_Strike+0.8)
				{
					TimerSecondCheck3=true;
					
					Buildings_on.SetActive(false);
					Buildings_off.SetActive(true);
				}
			}
			
			if(!TimerSecondCheck4)
			{
				if(Timer> Time_Strike+0.9)
				{
					TimerSecondCheck4=true;
					
		
					Buildings_on.SetActive(true);
					Buildings_off.SetActive(false);

				}
			}
			
			if(!TimerSecondCheck5)
			{
				if(Timer> Time_Strike+1)
				{
					TimerSecondCheck5=true;

					Buildings_on.SetActive(false);
					Buildings_off.SetActive(true);
				}
			}
			
			
			if(Timer> Time_Strike+6)
			{
				ItIsActive=false;
			}
			
			
		}
	}
}
