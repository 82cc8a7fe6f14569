/*
 * Plays the change effect of one group member and then removes it. SwitchBehavior picks a shader
 * variable and duration for the magic type; for ice it also spawns a freezing effect whose
 * particles and renderer take over from the member's own. Update then moves through the phases:
 * Starting works out how long the effects run, Changing advances the shader value each frame
 * through PlayFX, and Finishing marks the object Dead and destroys it. StartChanging and Update
 * both use the particle list that Start fills, so Start must have run first.
 */
using UnityEngine;

/// <summary>
/// <para> This script is the GroupFollower </para>
/// 
/// <para> It plays the effects when the GroupLeader changes and dissapears </para>
/// </summary>
public class INTERACTABLE_GROUP_FOLLOWER : INTERACTABLE_OBJECT
{
    /// <summary>
    /// Waiting does nothing; SwitchBehavior moves to Starting, and each later phase is entered from
    /// Update.
    /// </summary>
    private enum PHASE
    {
        Waiting,
        Starting,
        Changing,            
        Finishing
    }

    private Animation Animation;

    private PHASE CurrentPhase;

    private ParticleSystem[] FXChildren;

    private MAGIC_TYPE MagicType;

    private MeshRenderer ChangingMeshRenderer;

    private Quaternion OriginalRotation;

    private float ShaderDuration;

    private float FXDuration;

    private NavMeshObstacle TileObstacle;

    private float TimeChanging;

    private float TimerLife;

    private string VariableChanging;

    private Renderer WaterRenderer;

    private float DurationShaderIce = 2f;

    private float DurationShaderFire = 2;

    /// <summary>
    /// Unity method
    /// </summary>
    protected override void Awake() 
    {
        base.Awake();

        if (!Application.isPlaying)
            return;

        TileObstacle = GetComponent<NavMeshObstacle>();
        Animation = GetComponent<Animation>();

        OriginalRotation = transform.rotation;
    }

    public override void ReactivateAfterLoad()
    {
    }

    public void StartChanging()
    {
        if (Animation != null)
        {
            Animation.Play("Assets_hit_anim_small");
        }

        foreach (ParticleSystem a_ParticleSystem in FXChildren)
        {
            a_ParticleSystem.Play();
        }
    }

    /// <summary>
    /// Unity method
    /// </summary>
    protected override void LateUpdate() 
    {
        base.LateUpdate();

        if (!Application.isPlaying)
            return;

        // Runs each frame after the base LateUpdate, putting back the rotation stored in Awake.
        transform.rotation = OriginalRotation;
    }

    /// <summary>
    /// TimeChanging is the shader progress, which grows by one per ShaderDuration seconds.
    /// </summary>
    private void PlayFX() 
    {
        float water;

        switch (MagicType) 
        {
            case MAGIC_TYPE.Ice:
                // For ice, at TimeChanging 0.25 the freezing value is 0.75 and the water
                // multiplier is 0.5; from 0.5 on, the water multiplier stays clamped at 0.
                water = 1 - (TimeChanging * 2);
                water = Mathf.Max(0, water);

                ChangingMeshRenderer.material.SetFloat(VariableChanging, 1 - TimeChanging);  
                WaterRenderer.material.SetFloat("_animationmult", water);
                break;
            default:
                // Fire and any other type drive the value at twice the rate, so 0.25 gives 0.5.
                ChangingMeshRenderer.material.SetFloat(VariableChanging, TimeChanging * 2);
                break;
        }
    }

    private void Start() 
    {
        WaterRenderer = GetComponent<Renderer>();

        ChangingMeshRenderer = gameObject.GetComponent<MeshRenderer>();
        TimerLife = 0;

        FXChildren = GetComponentsInChildren<ParticleSystem>();

        CurrentPhase = PHASE.Waiting;
    }

    /// <summary>
    /// Unity method
    /// </summary>
    private void Update()
    {
        if (!Application.isPlaying)
            return;

        switch (CurrentPhase)
        {
            case PHASE.Waiting:
                break;
            case PHASE.Starting:
                // FXDuration becomes the largest of ShaderDuration and each particle system's
                // duration plus startLifetime times duration, then halved. With ShaderDuration 2
                // and a system of duration 1 and lifetime 3, that is 4, halved to 2.
                FXDuration = ShaderDuration;

                foreach (ParticleSystem a_ParticleSystem in FXChildren)
                {
                    if (!a_ParticleSystem.isPlaying)
                    {
                        a_ParticleSystem.Play();
                    }

                    if ((a_ParticleSystem.duration + (a_ParticleSystem.startLifetime * a_ParticleSystem.duration)) > FXDuration) 
                    {
                        FXDuration = a_ParticleSystem.duration + (a_ParticleSystem.startLifetime * a_ParticleSystem.duration);
                    }
                }

                FXDuration /= 2;

                CurrentPhase = PHASE.Changing;
                break;
            case PHASE.Changing:
                if (TimerLife < FXDuration)
                {
                    // TimerLife counts real seconds against FXDuration, while TimeChanging is
                    // scaled by ShaderDuration for the shader.
                    TimeChanging += (Time.deltaTime / ShaderDuration);

                    TimerLife += Time.deltaTime;
                    PlayFX();
                } else
                {
                    CurrentPhase = PHASE.Finishing;
                }
                break;
            case PHASE.Finishing:
                if (MagicType == MAGIC_TYPE.Ice) {

                    // For ice, ChangingMeshRenderer is the spawned effect's renderer, so this end
                    // material goes on the effect and not on the follower.
                    Material material = Resources.Load("freezing_mat_end", typeof(Material)) as Material;

                    ChangingMeshRenderer.material = material;
                }

                // Setting Dead makes the base class unlock this object's rewards before the object
                // is destroyed.
                SetMode(INTERACTION_MODE.Dead, false);
                DestroyObject(gameObject);
                break;

        }

    }

    public void SwitchBehavior(MAGIC_TYPE magic_type)
    {
        MagicType = magic_type;

        // Update starts the effect on its next frame from this phase.
        CurrentPhase = PHASE.Starting;

        TimeChanging = 0;

        switch (magic_type)
        {
            case MAGIC_TYPE.Ice:
                ShaderDuration = DurationShaderIce;
                VariableChanging = "_freezing";

                GameObject freezing_fx = Instantiate(
                    Resources.Load("f_ice_freezing")) as GameObject;

                freezing_fx.transform.parent = GAMEOBJECT_MANAGER.RootObject.transform;

                freezing_fx.transform.position = this.transform.position;

                freezing_fx.layer = this.gameObject.layer;

                // The follower is lowered by 0.02 units once per call.
                transform.position -= new Vector3(0, 0.02f, 0);

                // Starting and PlayFX now drive the spawned effect, while WaterRenderer stays the
                // follower's own renderer.
                FXChildren = freezing_fx.GetComponentsInChildren<ParticleSystem>();
                ChangingMeshRenderer = freezing_fx.GetComponent<MeshRenderer>();

                TimeChanging = 0;

                // With TimeChanging at 0 this sets freezing and water to 1 at once.
                PlayFX();

                if (TileObstacle != null) 
                {
                    // Carving is switched off so this object stops cutting the navmesh.
                    TileObstacle.carving = false;
                }

                break;
            case MAGIC_TYPE.Fire:
                ShaderDuration = DurationShaderFire;
                VariableChanging = "_burning";

                if (TileObstacle != null)
                {
                    TileObstacle.carving = false;
                }
                break;
        }
    }
}
