using UnityEngine;

/// <summary>
/// <para> Extends the Interactable word torch base class. Pauses the word reveal and animates a burning fire. </para> 
/// <para> When timer ends restores word reveal and extinguishes torch. </para>
/// <para> Optionally spawns an object when activated. </para>
/// </summary>
public class INTERACTABLE_EXTINGUISHABLE_TORCH : INTERACTABLE_WORLD_TEXT
{
    /// <summary>
    /// Duration of how long the fire burns when activated.
    /// </summary>
    public float ActivationDuration = 60.0f;

    /// <summary>
    /// Full name with path (omit .prefab) of object to spawn
    /// </summary>
    public string ObjectToSpawnFullName;

    /// <summary>
    /// Offset position of object to spawn
    /// </summary>
    public Vector3 ObjectToSpawnPositionOffset;

    /// <summary>
    /// Number of words required to complete the activation
    /// </summary>
    public int WordCount = 1;

    /// <summary>
    /// Particle system for the fire effect
    /// </summary>
    private ParticleSystem ActivationParticleSystem;

    /// <summary>
    /// Timer that tells how long the fire has been burning for.
    /// </summary>
    private float CurrentActivationTimer;

    /// <summary>
    /// Fire light attached to the torch
    /// </summary>
    private Light FireLight = null;

    /// <summary>
    /// GameObject instantiated when activated
    /// </summary>
    private GameObject SpawnedObject;

    /// <summary>
    /// The torch has nothing to restore after a reload.
    /// </summary>
    public override void ReactivateAfterLoad()
    {
    }

    /// <summary>
    /// Unity function called on the object the script is attached to. Initializes the script.
    /// 
    /// http://docs.unity3d.com/ScriptReference/MonoBehaviour.Awake.html
    /// </summary>
    protected override void Awake() {
        base.Awake();

        // Initialize timer, get fire particles and light, disable light (activated by touching)
        CurrentActivationTimer = 0f;
        // The torch needs a ParticleSystem and a Light among its children; without a Light, the
        // line that turns it off throws here in Awake.
        ActivationParticleSystem = GetComponentInChildren<ParticleSystem>();
        FireLight = GetComponentInChildren<Light>();
        FireLight.enabled = false;

        // When the current mode changes, call method to do extra functionality
        OnCurrentModeChanged += new CurrentModeChangedHandler(INTERACTABLE_TORCH_OnCurrentModeChanged);
    }

    /// <summary>
    /// Called by the RemainingWordCount property 
    /// </summary>
    /// <returns> Number of words required to complete the event </returns>
    protected override int GetNumberOfWordsRequired()
    {
        return WordCount;
    }

    /// <summary>
    /// Unity function
    /// </summary>
    protected override void Start() {
        base.Start();
    }

    /// <summary>
    /// Unity function called on all the frames of the scene
    /// http://docs.unity3d.com/ScriptReference/MonoBehaviour.Update.html
    /// </summary>
    protected override void Update() {

        // Do nothing if it is the map creator scene or if the game is paused
        if (!Application.isPlaying || GAMEOBJECT_MANAGER.GameController.GameIsPaused)
            return;

        // Call original update method
        base.Update();

        switch (CurrentMode) {

            // If torch is active - then count until deactivation
            case INTERACTABLE_OBJECT.INTERACTION_MODE.Active:
                CurrentActivationTimer += Time.deltaTime;
                // The timer only runs in Active mode while the game is not paused, so paused time
                // does not shorten the burn.
                if (CurrentActivationTimer >= ActivationDuration) {
                    // Reset the timer and deactivate the torch.
                    CurrentActivationTimer = 0f;

                    // Hide the torch, enable reveal ability
                    SetMode(INTERACTABLE_OBJECT.INTERACTION_MODE.Inactive, false);
                    // Puts the word back into play: it is reset, then offered for reveal again. If
                    // the player is typing right now, it is shown and added to the active texts at
                    // once; otherwise it stays hidden until writing starts.
                    HardReset();
                    GAMEOBJECT_MANAGER.TypingManager.AddWorldText(this);
                    if (GAMEOBJECT_MANAGER.TypingManager.IsWriting()) {
                        ChangeRenderer(true);
                        GAMEOBJECT_MANAGER.TypingManager.AddActiveText(this, false);
                    } else {
                        ChangeRenderer(false);
                    }

                    // Stop fire effects and destroy if there was a spawned object
                    ActivationParticleSystem.Stop();
                    FireLight.enabled = false;
                    // The spawned object lives only as long as the fire burns.
                    Destroy(SpawnedObject);
                }
                break;

            // If torch is updating, set it to active.
            case INTERACTABLE_OBJECT.INTERACTION_MODE.Changing:
                // Changing lasts a single frame. The mode-change handler has already lit the fire,
                // and this switches to Active so the burn timer starts next frame.
                SetMode(INTERACTABLE_OBJECT.INTERACTION_MODE.Active, false);
                break;
        }
    }

    /// <summary>
    /// Event Handler for when the CurrentModeChanged event is triggered.
    /// </summary>
    private void INTERACTABLE_TORCH_OnCurrentModeChanged(INTERACTABLE_OBJECT.INTERACTION_MODE new_mode, INTERACTABLE_OBJECT.INTERACTION_MODE previous_mode) {
        switch (new_mode) {

            // If torch is updating, animate it with particles and light.
            case INTERACTABLE_OBJECT.INTERACTION_MODE.Changing:

                // If we have an object to spawn load it and set position
                if (ObjectToSpawnFullName != string.Empty) {
                    // The path is relative to a Resources folder. A new object is spawned on each
                    // lighting; the previous one was destroyed when its burn ended.
                    SpawnedObject = Instantiate(Resources.Load<GameObject>(ObjectToSpawnFullName));
                    SpawnedObject.transform.position = transform.position + ObjectToSpawnPositionOffset;
                }

                // Start fire effects and light
                ActivationParticleSystem.Play();
                FireLight.enabled = true;

                // Don't count this torch as available for reveal
                GAMEOBJECT_MANAGER.TypingManager.RemoveWorldText(this);

                break;
        }
    }
}
