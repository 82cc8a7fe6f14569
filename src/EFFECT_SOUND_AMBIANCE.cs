/*
 * Fades an FMOD ambiance event in when something enters this object's trigger and out when it
 * leaves, over four seconds each way. Awake stops the emitter and takes the event instance at zero
 * volume. The trigger handlers set a direction flag and snapshot the current level, and Update
 * lerps from that snapshot, scaled by the profile's music volume.
 */
using UnityEngine;

public class EFFECT_SOUND_AMBIANCE : MonoBehaviour
{
	FMOD_StudioEventEmitter EventEmitter;
	FMOD.Studio.EventInstance EventInstance;
	float CurrentVolumeModifier;
	float BaseVolume;
	float TransitionTime = 4.0f;
	float VolumeChangeTimer;
	bool VolumeMustGoUp;
	bool VolumeMustGoDown;
	
	void Awake()
	{
		CurrentVolumeModifier = 0.0f;;
		
		EventEmitter = GetComponent<FMOD_StudioEventEmitter>();
		if (EventEmitter != null)
		{
			EventEmitter.Stop();
			EventInstance = FMOD_StudioSystem.instance.GetEvent(EventEmitter.path);
			
			if (EventInstance != null)
			{
				EventInstance.setVolume(0.0f);
			}
		}
	}
	
	void OnTriggerEnter()
	{
		// Re-entering during a fade-out reverses it from the current level instead of starting the
		// event again.
		if (!VolumeMustGoDown)
		{
			EventInstance.start();
		}
			
		VolumeMustGoUp = true;
		VolumeMustGoDown = false;
		VolumeChangeTimer = 0.0f;
		// Fading from the snapshot keeps the volume continuous: exiting at 0.5 fades from 0.5 to 0
		// over the full four seconds.
		BaseVolume = CurrentVolumeModifier;
	}
	
	void OnTriggerExit()
	{
		VolumeMustGoUp = false;
		VolumeMustGoDown = true;
		VolumeChangeTimer = 0.0f;
		BaseVolume = CurrentVolumeModifier;
	}
	
	void Update()
	{
		if (VolumeMustGoUp)
		{
			VolumeChangeTimer += Time.deltaTime;
			CurrentVolumeModifier = Mathf.Lerp(BaseVolume, 1.0f, VolumeChangeTimer / TransitionTime);
			
			if (VolumeChangeTimer >= TransitionTime)
			{
				CurrentVolumeModifier = 1.0f;
				VolumeMustGoUp = false;
			}
			
			EventInstance.setVolume(CurrentVolumeModifier * GAMEOBJECT_MANAGER.ProfileManager.GetCurrentProfile().MusicVolume);
		}
			
		if (VolumeMustGoDown)
		{
			VolumeChangeTimer += Time.deltaTime;
			CurrentVolumeModifier = Mathf.Lerp(BaseVolume, 0.0f, VolumeChangeTimer / TransitionTime);
			
			if (VolumeChangeTimer >= TransitionTime)
			{
				CurrentVolumeModifier = 0.0f;
				VolumeMustGoDown = false;
			}
			
			EventInstance.setVolume(CurrentVolumeModifier * GAMEOBJECT_MANAGER.ProfileManager.GetCurrentProfile().MusicVolume);
		}	
	}
	
	void OnDestroy()
	{
		EventInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);	
		EventInstance.release();
	}
}
