/*
 * Drives a scene's music event through FMOD and sets the scene's render look. Awake copies the
 * colour and fog fields into RenderSettings and the main camera, then subscribes to game start and
 * music-volume changes. On game start, saved parameter values for the current scene are loaded. An
 * event instance is made from the emitter's path, given those values and the profile's music
 * volume, then started. SetSoundParameterValue changes one parameter at run time, records its
 * value and can persist it. OnDestroy unsubscribes and fades the instance out.
 */
using FMOD.Studio;
using System.Collections.Generic;
using UnityEngine;

public class Map : MonoBehaviour, ISaveable
{
    public Vector3 CameraOffset = new Vector3(18f, 27f, -18f);
    /// <summary>
    /// Written to the main camera's background colour in Awake.
    /// </summary>
    public Color ClearColor = new Color(4f / 255f, 53f / 255f, 83f / 255f, 1f);
    public Color AmbientColor = Color.white;
    /// <summary>
    /// The fog fields, like AmbientColor, are copied into the global RenderSettings once in Awake.
    /// </summary>
    public Color FogColor;
    public bool FogIsEnabled;
    public float FogStartDistance;
    public float FogEndDistance;
    public GameObject SpawnPoint;
    /// <summary>
    /// Null until game start finds an emitter and FMOD returns an event, and null again after
    /// OnDestroy, so every use checks it first.
    /// </summary>
    private FMOD.Studio.EventInstance EventInstance;
    private FMOD_StudioEventEmitter MapStem;
    /// <summary>
    /// Parameter handles looked up by name and cached by SetSoundParameterValue; recreated on each
    /// game start.
    /// </summary>
    private Dictionary<string, ParameterInstance> ParameterInstanceArray;
    /// <summary>
    /// Last value set per parameter name; this is what Save writes and what game start replays onto
    /// the event.
    /// </summary>
    private Dictionary<string, float> ParameterValueArray;

    public void InitializeSave()
    {
        if (ES2.Exists(SaveFileName))
        {
            Load();
        }
        else
        {
            // With no save file the dictionary starts empty, so game start has nothing to replay
            // and SetSoundParameterValue can add entries.
            ParameterValueArray = new Dictionary<string, float>();
        }
    }

    public void Load()
    {
        ParameterValueArray = ES2.LoadDictionary<string, float>(SaveFileName + "?tag=ParameterValueArray");
    }

    public void LoadStem()
    {
    }

    public void Save()
    {
        ES2.Save(ParameterValueArray, SaveFileName + "?tag=ParameterValueArray");
    }

    /// <summary>
    /// Sets an FMOD parameter absolutely or relative to its current value: with the parameter at
    /// 0.5, new_value 0.25 and it_is_incremental true, it is set to 0.75. A name the event does not
    /// have changes nothing and is neither recorded nor saved.
    /// </summary>
    public void SetSoundParameterValue(string parameter_name, float new_value, bool it_is_incremental,
        bool should_save)
    {
        if (EventInstance != null)
        {
            float value = 0f;
            ParameterInstance parameter;

            if (!ParameterInstanceArray.TryGetValue(parameter_name, out parameter))
            {
                EventInstance.getParameter(parameter_name, out parameter);

                // Only handles FMOD actually returned are cached, so an unknown name is queried
                // again on every call.
                if (parameter != null)
                {
                    ParameterInstanceArray.Add(parameter_name, parameter);
                }
            }

            if (parameter != null)
            {
                if (it_is_incremental)
                {
                    float current_value;
                    parameter.getValue(out current_value);
                    value = current_value + new_value;
                }
                else
                {
                    value = new_value;
                }

                parameter.setValue(value);
            }
            else
            {
                return;
            }

            // The value is kept in memory even when should_save is false; it reaches disk only on
            // this or a later Save.
            if (ParameterValueArray.ContainsKey(parameter_name))
            {
                ParameterValueArray[parameter_name] = value;
            }
            else
            {
                ParameterValueArray.Add(parameter_name, value);
            }

            if (should_save)
            {
                Save();
            }
        }
    }

    /// <summary>
    /// The name includes the current scene, so each scene keeps its own parameter values.
    /// </summary>
    public string SaveFileName { get { return GAMEOBJECT_MANAGER.GameController.CurrentScene + "_map_parameters.bin"; } }

    private void Awake()
    {
        RenderSettings.ambientLight = AmbientColor;
        RenderSettings.fogColor = FogColor;
        RenderSettings.fog = FogIsEnabled;
        RenderSettings.fogStartDistance = FogStartDistance;
        RenderSettings.fogEndDistance = FogEndDistance;
        GAMEOBJECT_MANAGER.MainCamera.GetComponent<Camera>().backgroundColor = ClearColor;
        GAMEOBJECT_MANAGER.GameController.OnGameStart += GameController_OnGameStart;
        GAMEOBJECT_MANAGER.ProfileManager.OnMusicVolumeChanged += ProfileManager_OnMusicVolumeChanged;
    }

    private void GameController_OnGameStart()
    {
        // Must run before the replay loop below, which reads ParameterValueArray.
        InitializeSave();

        MapStem = GetComponent<FMOD_StudioEventEmitter>();

        if (MapStem != null)
        {
            // The emitter's own playback is stopped and a separate instance is created from its
            // path, so this component alone controls the music.
            MapStem.Stop();
            ParameterInstanceArray = new Dictionary<string, ParameterInstance>();
            EventInstance = FMOD_StudioSystem.instance.GetEvent(MapStem.path);

            if (EventInstance != null)
            {
                EventInstance.setVolume(GAMEOBJECT_MANAGER.ProfileManager.GetCurrentProfile().MusicVolume);

                ParameterInstance current_parameter;
                // Saved names the event no longer has are skipped.
                foreach (var saved_parameter in ParameterValueArray)
                {
                    EventInstance.getParameter(saved_parameter.Key, out current_parameter);
                    if (current_parameter != null)
                    {
                        current_parameter.setValue(saved_parameter.Value);
                    }
                }

                // Started only after the saved values are applied, so playback begins with them.
                EventInstance.start();
            }
        }
    }

    private void OnDestroy()
    {
        GAMEOBJECT_MANAGER.GameController.OnGameStart -= GameController_OnGameStart;
        GAMEOBJECT_MANAGER.ProfileManager.OnMusicVolumeChanged -= ProfileManager_OnMusicVolumeChanged;

        if (EventInstance != null)
        {
            // Fades out, releases, then clears the field so the volume handler cannot reach a
            // released instance.
            EventInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            EventInstance.release();
            EventInstance = null;
        }
    }

    private void ProfileManager_OnMusicVolumeChanged(float new_volume)
    {
        if (EventInstance != null)
        {
            EventInstance.setVolume(new_volume);
        }
    }
}
