using UnityEngine;

/// <summary>
/// Script to start level elements
/// </summary>
public class LEVEL_MANAGER : MonoBehaviour
{
    public delegate void LevelLoadedHandler();

    /// <summary>Event to notify that things are ready</summary>
    public event LevelLoadedHandler OnLevelLoaded;

    /// <summary>Camera body component</summary>
    private CAMERA_BODY CameraToInitialize;

    /// <summary>Player body component</summary>
    private PLAYER_BODY PlayerToInitialize;

    /// <summary>FMOD bank to load for scene</summary>
    [SerializeField]
    private string SceneBankToInitialize;

    /// <summary>
    /// Used to initialize loot recipe component cache
    /// </summary>
    private void Awake()
    {
        LEVEL_REWARD_RECIPE_LOOKUPS[] component_cache = FindObjectsOfType<LEVEL_REWARD_RECIPE_LOOKUPS>();
        foreach (LEVEL_REWARD_RECIPE_LOOKUPS component in component_cache)
        {
            if (component.LookupsCache == null)
            {
                component.Initialize();
            }
        }
    }

    private void Start()
    {
        if (GAMEOBJECT_MANAGER.AudioManager != null)
            GAMEOBJECT_MANAGER.AudioManager.LoadBank(SceneBankToInitialize);

        if (OnLevelLoaded != null)
        {
            OnLevelLoaded();
        }
    }

    private void OnDestroy()
    {
        if (GAMEOBJECT_MANAGER.AudioManager != null)
            GAMEOBJECT_MANAGER.AudioManager.UnloadBank(SceneBankToInitialize);
    }
}
