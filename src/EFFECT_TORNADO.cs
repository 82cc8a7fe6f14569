/*
 * Runs a tornado effect when hit. Hit shows the child tornado object and starts a timer, Update
 * plays its moving animation once the timer passes AnimDelay, and it hides the object again after
 * TimeToKill more seconds.
 */
using UnityEngine;

public class EFFECT_TORNADO : EFFECT_BASE
{


	bool ItIsActive;	

	GameObject tornado_effect;
	Animator tornado_anim;

	public float TimeToKill;
	float Timer;
	public float AnimDelay;
	bool IsAnimStarted;

	public override void Hit()
	{
		tornado_effect.SetActive(true);
		ItIsActive = true;
	}

	void Awake()
	{
		tornado_effect = transform.FindChild ("fx_tornado").gameObject;
		tornado_anim = transform.FindChild ("fx_tornado").GetComponent<Animator>();

		Reset ();
	}

	void Reset()
	{
		IsAnimStarted = false;
		ItIsActive = false;
		tornado_effect.SetActive (false);
		Timer = 0.0f;
	}
	// Use this for initialization
	void Start () {

	
	}
	
	// Update is called once per frame
	void Update () {

		if (ItIsActive) 
		{
			Timer += Time.deltaTime;

			// IsAnimStarted keeps Play from being called again on every frame after the delay.
			if(!IsAnimStarted)
			if(Timer > AnimDelay)
			{

				tornado_anim.Play("a_tornado_moving");
				IsAnimStarted =true;
			}
			if (Timer > TimeToKill+AnimDelay) 
			{
				tornado_effect.SetActive (false);
				ItIsActive = false;
	
			}


		

		}
	}
}
