/*
 * Plays a steam particle effect at random intervals. It waits a random time between the minimum
 * and maximum, then plays a sound and starts the particles, stops them after EffectDuration and
 * draws a new wait. An object with children drives every particle system below it; one without
 * drives only its own.
 */
using UnityEngine;

public class EFFECT_RANDOM_ACTIVATION : MonoBehaviour {
	
	public float MinimumActivationIntervalTime=5f;
	public float MaximumActivationIntervalTime=15f;
	public float EffectDuration=2f;
	
	float ActivationIntervalTimer;
	float EffectDurationTimer;
	
	float ActualActivationIntervalTime;
	
	bool IsGroup;
	
	bool ItIsActive;
	
	ParticleSystem ActivatedEffect;
	ParticleSystem[] EffectsArray;
	
	
	// Use this for initialization
	void Awake () {
		if(transform.childCount!=0)
		{
			IsGroup=true;
		
			// GetComponentsInChildren also returns a particle system on this object itself.
			EffectsArray=transform.GetComponentsInChildren<ParticleSystem>();
		}
		else
		{
			IsGroup=false;

			ActivatedEffect=transform.GetComponent<ParticleSystem>();
		}
		ActualActivationIntervalTime=Random.Range(MinimumActivationIntervalTime,MaximumActivationIntervalTime);
	
	}

	
	// Update is called once per frame
	void Update () {
		if(!ItIsActive)
		{
			ActivationIntervalTimer+=Time.deltaTime;
			if(ActivationIntervalTimer>=ActualActivationIntervalTime)
			{
				ItIsActive=true;
				
				EffectDurationTimer=0;
				FMOD_StudioSystem.instance.PlayOneShot("event:/Sfx/Background/Steam", this.transform.position,GAMEOBJECT_MANAGER.ProfileManager.GetCurrentProfile().EffectVolume);

				if(IsGroup)
				{
					foreach(ParticleSystem PS in EffectsArray)
					{
						PS.Play();
					}
				}
				else
				{
					ActivatedEffect.Play();
				}
			}
		}
		else
		{
			EffectDurationTimer+=Time.deltaTime;
			if(EffectDurationTimer>=EffectDuration)
			{
				ItIsActive=false;
				ActivationIntervalTimer=0;
				
				if(IsGroup)
				{
					foreach(ParticleSystem PS in EffectsArray)
					{
						PS.Stop();
					}
				}
				else
				{
					ActivatedEffect.Stop();
				}
				
				// The float Random.Range includes both bounds; with the defaults each wait is 5 to
				// 15 seconds, counted from when the effect stops.
				ActualActivationIntervalTime=Random.Range(MinimumActivationIntervalTime,MaximumActivationIntervalTime);
			}
		}
	}
}
