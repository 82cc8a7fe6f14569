using UnityEngine;

public class INTERACTABLE_SCENE_CHANGER : INTERACTABLE_OBJECT
{
    public string LinkedSpawnPoint;
    public string SceneName;

    private float ChangeTimer; //Counts how many seconds passed while standing on the teleporter
    public float TimeToChange = 2.0f; //How many seconds you need to stand on the teleporter before it starts the engine and activates
    public float TimeToTeleport = 0.5f; //How many seconds after activation before the teleport actually occurs

    private EFFECT_BASE TileEffect;

    public override void ReactivateAfterLoad() {
    }

	private void Awake () {
        TileEffect = GetComponent<EFFECT_BASE>();
    }
	

    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            TileEffect.Change();
            ChangeTimer = 0.0f;
            SetMode(INTERACTION_MODE.Changing, false);
            FMOD_StudioSystem.instance.PlayOneShot("event:/Sfx/Assets/Escape", transform.position,
                GAMEOBJECT_MANAGER.ProfileManager.GetCurrentProfile().EffectVolume);
        }       
    }



    private void OnTriggerExit(Collider other)
    {
        if (other.CompareTag("Player") && CurrentMode == INTERACTION_MODE.Changing)
        {
            TileEffect.DisplayEffect();
            SetMode(INTERACTION_MODE.Inactive, false);
            FMOD_StudioSystem.instance.PlayOneShot("event:/Sfx/Assets/EscapeAbort", transform.position,
                GAMEOBJECT_MANAGER.ProfileManager.GetCurrentProfile().EffectVolume);
        }       
    }

	private void Update () 
    {
        if (!Application.isPlaying || GAMEOBJECT_MANAGER.GameController.GameIsPaused) { return; } //Don't do the following if we are in editor world of he game has been paused

        if (CurrentMode == INTERACTION_MODE.Changing)
        {
            ChangeTimer += Time.deltaTime;

            if (ChangeTimer >= TimeToChange)
            {
                GAMEOBJECT_MANAGER.Player.GetComponent<PLAYER_MOVEMENT>().ForbidMovement();
                GAMEOBJECT_MANAGER.Player.GetComponentInChildren<Renderer>().enabled = false;
                TileEffect.Die(false);
                ChangeTimer = 0.0f;
                SetMode(INTERACTION_MODE.Active, false);
            }
        }
        else if (CurrentMode == INTERACTION_MODE.Active)
        {
            ChangeTimer += Time.deltaTime;

            if (ChangeTimer >= TimeToTeleport)
            {
                GAMEOBJECT_MANAGER.GameController.LoadScene(SceneName);
                GAMEOBJECT_MANAGER.Player.GetComponent<PLAYER_MOVEMENT>().NextSpawnPoint = LinkedSpawnPoint;
                SetMode(INTERACTION_MODE.Dead, false);
                
            }
        }
	}
}
