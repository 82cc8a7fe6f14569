/*
 * Sends the player standing on this pad to TeleporterExit's position after two timed stages,
 * driving particles and lights from the interaction mode. Trigger callbacks move the mode from
 * Inactive to Changing when the reward lock allows it. Update counts TeleportTimeToLoad in
 * Changing, hides the player and switches to Active, then after TeleportTimeToPort shows and moves
 * the player, returns to Inactive and registers the use. The mode-change and unlock handlers
 * subscribed in Awake switch the particles, base light and pillar, and Update also bobs the base
 * light on every unpaused frame.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

public class TELEPORTER : INTERACTABLE_OBJECT {
    public float LightEffectSpeed = 2f;
    public float LightEffectAmplitude = 0.75f;
    public GameObject TeleporterExit;
    public float TeleportTimeToLoad;
    public float TeleportTimeToPort;

    public bool ExitOnTeleporter = true; 

    private Light BaseLight;
    private Vector3 BaseLightOrigin;
    private ParticleSystem CirclingPaperParticle;
    private ParticleSystem ActivatedPaperParticle;
    private ParticleSystem ShockwaveParticle;
    private GameObject LightPillar;
    private float LightTimer;
    private REWARD_LOCK RewardLock;
    private float TeleportTimer;

    #region PUBLIC METHODS

    public override void ReactivateAfterLoad() {
        UnlockReward(true);
    }

    #endregion PUBLIC METHODS

    #region MONOBEHAVIOUR METHODS

    protected override void Awake() {
        base.Awake();

        // A missing REWARD_LOCK counts as unlocked in every check below.
        RewardLock = GetComponent<REWARD_LOCK>();

        if (RewardLock != null) {
            RewardLock.OnUnlock += RewardLock_OnUnlock;
        }

        OnCurrentModeChanged += TELEPORTER_OnCurrentModeChanged;

        ParticleSystem[] all_particle_system = GetComponentsInChildren<ParticleSystem>();

        // Particle systems are matched by exact GameObject name; Start and the mode handler expect
        // all three to have been found.
        foreach (ParticleSystem system in all_particle_system) {
            if (system.name == "fx_paperbands_loop") {
                CirclingPaperParticle = system;
            } else if (system.name == "Enter_activated") {
                ActivatedPaperParticle = system;
            } else if (system.name == "Enter_activated2") {
                ShockwaveParticle = system;
            } else {
                Debug.LogWarning("Unknown particle system in teleporter: " + this.name);
            }
        }

        LightPillar = transform.FindChild("a_teleporter_tile/a_light_pilars").gameObject;
        BaseLight = transform.Find("a_teleporter_tile/bottom_light").GetComponent<Light>();
        // The world position is saved so the bob in Update offsets from a fixed origin instead of
        // piling up.
        BaseLightOrigin = BaseLight.transform.position;
    }

    void OnTriggerEnter(Collider other) {
        if (!other.CompareTag("Player")) {
            return;
        }

        // Check if collider is valid and reward is obtained
        if (!ExitOnTeleporter || !other.GetComponent<PLAYER_MOVEMENT>().ItWasTeleportedByTile) {
			if(RewardLock == null || !RewardLock.ItIsLocked)
			{
				SetMode(INTERACTION_MODE.Changing, false);
			
				TeleportTimer = 0f;
			}
        }
    }

    void OnTriggerExit(Collider other) {
        if (other.CompareTag("Player")) {
            // Returning to Inactive makes Update skip both countdown cases, and the mode handler
            // stops the circling particles.
            other.GetComponent<PLAYER_MOVEMENT>().ItWasTeleportedByTile = false;
            SetMode(INTERACTION_MODE.Inactive, false);
        }
    }

    private void OnTriggerStay(Collider other) {
        if (!other.CompareTag("Player")) {
            return;
        }

        // Check if collider is valid and reward is obtained
        if (!ExitOnTeleporter || !other.GetComponent<PLAYER_MOVEMENT>().ItWasTeleportedByTile) {
            // Starts the teleport if the player is already inside when the pad becomes usable,
            // such as after the lock opens. The Inactive check keeps a running countdown from
            // being restarted.
            if (CurrentMode == INTERACTION_MODE.Inactive) {
                if (RewardLock == null || !RewardLock.ItIsLocked) {
                    SetMode(INTERACTION_MODE.Changing, false);

                    TeleportTimer = 0f;
                }
            }
        }
    }

    #endregion MONOBEHAVIOUR METHODS

    #region PRIVATE METHODS

    private void RewardLock_OnUnlock() {
        // Unlocking turns the light and pillar on and plays the burst particles, whatever the
        // current mode is.
        EnergyBurst();
    }

    private void Start() {
        CirclingPaperParticle.Stop();
        ActivatedPaperParticle.Stop();
        ShockwaveParticle.Stop();

        // The light and pillar are on only when no lock is closed.
        BaseLight.enabled = (RewardLock == null || !RewardLock.ItIsLocked);
        LightPillar.SetActive(RewardLock == null || !RewardLock.ItIsLocked);
    }

    void TELEPORTER_OnCurrentModeChanged(INTERACTION_MODE new_mode, INTERACTION_MODE previous_mode) {
        switch (new_mode) {
            case INTERACTION_MODE.Changing: {
                    CirclingPaperParticle.Play();
                }
                break;

            case INTERACTION_MODE.Inactive: {
                    CirclingPaperParticle.Stop();
                    BaseLight.enabled = (RewardLock == null || !RewardLock.ItIsLocked);
                    LightPillar.SetActive(RewardLock == null || !RewardLock.ItIsLocked);
                }
                break;
        }
    }

    private void EnergyBurst() {
        BaseLight.enabled = true;
        LightPillar.SetActive(true);
        ActivatedPaperParticle.Play();
        ShockwaveParticle.Play();
    }

    private void Update() {
        if (!Application.isPlaying || GAMEOBJECT_MANAGER.GameController.GameIsPaused) {
            return;
        }

        // Because abs(sin) repeats every π of LightTimer, with LightEffectSpeed 2 the light rises
        // and falls about every 1.57 seconds, up to LightEffectAmplitude (0.75) above its origin.
        // Wrapping at 2π keeps LightTimer small without changing the sine.
        LightTimer += Time.deltaTime* LightEffectSpeed;

        BaseLight.transform.position =  BaseLightOrigin + new Vector3(0, Math.Abs(Mathf.Sin(LightTimer))* LightEffectAmplitude, 0);

        if(LightTimer>= 2.0f* Mathf.PI) {
            LightTimer -= 2.0f * Mathf.PI;
        }

        switch (CurrentMode) {
            case INTERACTION_MODE.Changing: {
                    TeleportTimer += Time.deltaTime;

                    // The timer is reset at each stage change so the Active stage measures
                    // TeleportTimeToPort from zero.
                    if (TeleportTimer >= TeleportTimeToLoad) {
                        GAMEOBJECT_MANAGER.Player.SetActive(false);

                        ActivatedPaperParticle.Play();
                        ShockwaveParticle.Play();

                        SetMode(INTERACTION_MODE.Active, false);

                        TeleportTimer = 0f;
                    }
                }
                break;

            case INTERACTION_MODE.Active: {
                    TeleportTimer += Time.deltaTime;

                    if (TeleportTimer >= TeleportTimeToPort) {
                        GAMEOBJECT_MANAGER.Player.SetActive(true);

                        GAMEOBJECT_MANAGER.Player.GetComponent<PLAYER_MOVEMENT>().TeleportPlayer(TeleporterExit.transform.position, ExitOnTeleporter);

                        SetMode(INTERACTION_MODE.Inactive, false);

                        TeleportTimer = 0f;

                        // A completed teleport passes false here, while ReactivateAfterLoad calls
                        // the same method with true.
                        UnlockReward(false);
                        
                        GAMEOBJECT_MANAGER.TileManagerLayer.RegisterUsedInteractable(UniqueIdentifier);
                    }

                }
                break;
        }
    }

    #endregion PRIVATE METHODS
}
