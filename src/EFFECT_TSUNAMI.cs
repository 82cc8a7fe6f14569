/*
 * Hit turns on the child named Moving and plays its wave animation. Update then counts time and
 * switches on each impact object once its paired timer has passed. At EndTime the whole object is
 * disabled.
 */
using UnityEngine;

public class EFFECT_TSUNAMI : EFFECT_BASE
{
	public GameObject[] TsunamiImpactGameObjects;
	public float[] TsunamiImpactTimers; 
	public float EndTime = 10.0f;

	bool ItIsActive;
	GameObject tsunami_moving;
	Animator Anim_wave;

	float Timer;

	public override void Hit()
	{
		ItIsActive = true;
		tsunami_moving.SetActive (true);
		Anim_wave.Play ("a_tsunami_moving");
	}
	// Use this for initialization
	void Start () {
	
	}

	void Reset()
	{
		Debug.Log ("RESEEEET");
	}

	void Awake()
	{
		// FindChild looks up a direct child by name. Awake must run before Hit uses these
		// references.
		Anim_wave = transform.FindChild ("Moving").GetComponent<Animator>();
		tsunami_moving = transform.FindChild ("Moving").gameObject;
	}

	void Update () {
	
		if (ItIsActive) 
		{
			Timer += Time.deltaTime;


			for(int i = 0; i < TsunamiImpactGameObjects.Length; i++)
			{
				// The impact objects and TsunamiImpactTimers are paired by index, so the timers
				// array needs at least as many entries.
				if(Timer > TsunamiImpactTimers[i])
				{
					TsunamiImpactGameObjects [i].SetActive (true);
				}
			}
			if(Timer >= EndTime)
			{
				ItIsActive = false;
				gameObject.SetActive (false);
			}

		}
	
	}
}
