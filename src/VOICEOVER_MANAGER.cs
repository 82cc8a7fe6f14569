/*
 * Plays queued AudioSource voice-overs one at a time, each after its own delay. Update takes an
 * entry from the queue only when nothing is playing, counts its delay down by frame time, then
 * plays it at the profile's voice volume and raises OnVoiceStarted with its Guid. Pause and
 * voice-volume events from GAMEOBJECT_MANAGER are applied to the current source. Awake creates the
 * queue, so it must run before EnqueueVoiceOver.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class VOICEOVER_MANAGER : MonoBehaviour
{
    public delegate void VoiceStartedHandler(Guid voice_guid);

    public event VoiceStartedHandler OnVoiceStarted;

    private AudioSource CurrentVoiceOver;
    /// <summary>
    /// A default struct has a null Sound, so IsValid reports no pending entry until one is
    /// dequeued.
    /// </summary>
    private VOICE_OVER_INFO NextVoiceOver;
    private Queue<VOICE_OVER_INFO> VoiceOverQueue;

    public void EnqueueVoiceOver(AudioSource audio_source, float delay, Guid voice_guid)
    {
        VoiceOverQueue.Enqueue(new VOICE_OVER_INFO(audio_source, delay, voice_guid));
    }

    private void Awake()
    {
        GAMEOBJECT_MANAGER.GameController.OnGamePauseStateChanged += GameController_OnGamePauseStateChanged;
        GAMEOBJECT_MANAGER.ProfileManager.OnVoiceVolumeChanged += ProfileManager_OnVoiceVolumeChanged;

        // Three is only the starting capacity; the queue grows as needed.
        VoiceOverQueue = new Queue<VOICE_OVER_INFO>(3);
    }

    private void GameController_OnGamePauseStateChanged(bool new_value)
    {
        if (CurrentVoiceOver != null)
        {
            if (new_value)
            {
                CurrentVoiceOver.Pause();
            }
            else
            {
                CurrentVoiceOver.UnPause();
            }
        }
    }

    private void ProfileManager_OnVoiceVolumeChanged(float new_volume)
    {
        if (CurrentVoiceOver != null)
        {
            CurrentVoiceOver.volume = new_volume;
        }
    }

    private void Update()
    {
        // Returning early also freezes the pending delay while the game is paused.
        if (GAMEOBJECT_MANAGER.GameController.GameIsPaused)
            return;

        if (NextVoiceOver.IsValid())
        {
            // The struct field is changed in place, so a 0.5 delay at 60 frames per second plays
            // after about 30 frames.
            NextVoiceOver.Delay -= Time.deltaTime;

            if (NextVoiceOver.Delay <= 0f)
            {
                CurrentVoiceOver = NextVoiceOver.Sound;
                CurrentVoiceOver.volume = GAMEOBJECT_MANAGER.ProfileManager.GetCurrentProfile().VoiceVolume;
                CurrentVoiceOver.Play();

                if (OnVoiceStarted != null)
                {
                    OnVoiceStarted(NextVoiceOver.VoiceGuid);
                }

                // Clearing Sound marks the entry as spent, so a later frame can dequeue the next
                // one.
                NextVoiceOver.Sound = null;
            }
        }
        else if (VoiceOverQueue.Count > 0)
        {
            // A queued entry is taken only after the current clip has stopped playing.
            if (CurrentVoiceOver == null || (CurrentVoiceOver != null && !CurrentVoiceOver.isPlaying))
            {
                NextVoiceOver = VoiceOverQueue.Dequeue();
            }
        }
    }
}

public struct VOICE_OVER_INFO
{
    public float Delay;
    public AudioSource Sound;
    public Guid VoiceGuid;

    public VOICE_OVER_INFO(AudioSource audio_source, float delay, Guid voice_guid)
    {
        Sound = audio_source;
        Delay = delay;
        VoiceGuid = voice_guid;
    }

    public bool IsValid()
    {
        return Sound != null;
    }
}
