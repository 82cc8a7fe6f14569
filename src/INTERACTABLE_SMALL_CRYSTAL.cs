using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A crystal that, once its words are typed, raises its lights and emissive tiles along
/// LightUpCurve, loops on LoopCurve and then fades along LightDownCurve. It stays lit when
/// PermanentUnlock was called. It also tracks enemies in its trigger so their LightCount is raised
/// and lowered in pairs.
/// </summary>
public class INTERACTABLE_SMALL_CRYSTAL : INTERACTABLE_WORLD_TEXT
{

    //Anyone interested in this kind of activator just subscribe and react to the event
    public delegate void LightChangedHandler(bool light_is_on);
    public event LightChangedHandler OnLightChanged;


    private List<float> AffectedTileLightBaseValueArray; //When the light turns on, each tile has a base value for its light. They need to be stored to be properly retrieved when the crystal goes off.
    private List<float> AffectedLightBaseValueArray;     //The same for all the lights
    private List<Material> AffectedTileMaterialArray;
    private float CrystalLightBaseValue;
    private Material CrystalMaterial;
    private List<COMBAT_ENEMY> EnemyInsideArray; //Keep track of the ennemies inside so that we can decrement their LightCount at the appropriate time and don't have to make a sphereCast later to find them.
    private SphereCollider LightSphere;
    private float LightTimer;
    private float LoopTimer;

    public AnimationCurve LightUpCurve; //The curve which goes from 0 to 1 and says how fast the lights heat up and how bright they can get
    public AnimationCurve LoopCurve; //Once the light is all the way up, we loop on the values in this curve. Will probably remain a constant of y=1 for a long time
    public AnimationCurve LightDownCurve; //When the puzzle or the duration times out, the power goes from ON to OFF and the values go from 1 to 0

    public static List<INTERACTABLE_SMALL_CRYSTAL> CrystalArray;
    
    //Provide a list of all the lights we influence, in the inspector.
    public Light[] AffectedLightArray; 

    //Provide the list of tiles who will be influenced. It can be all tiles, some tiles, it doesn't matter.
    public MeshRenderer[] AffectedMeshArray; 
    
    public float FullLightTime = 10;

    public int WordCount = 1;

    protected override void Awake()
    {
        base.Awake();
        if (!Application.isPlaying) { return; } //Don't do the following if we are in editor world

        LightTimer = 0;
        PowerIsUp = false; //Never believed in a state object for just one bool. This might change if we add new states or start to add a variety of Crystal types

        EnemyInsideArray = new List<COMBAT_ENEMY>();
        // These capacities are only hints, because one renderer can add several materials.
        AffectedTileMaterialArray = new List<Material>(AffectedMeshArray.Length);
        AffectedTileLightBaseValueArray = new List<float>(AffectedMeshArray.Length);
        AffectedLightBaseValueArray = new List<float>(AffectedLightArray.Length);

        foreach (var renderer in AffectedMeshArray)
        {
            // sharedMaterials is checked first, so renderer.materials (which creates per-renderer
            // copies) is only read for renderers that have the emissive material.
            foreach (var existing_mat in renderer.sharedMaterials)
            {
                if (existing_mat.name.StartsWith("mine_ground_emissive"))
                {
                    foreach (var mat in renderer.materials)
                    {
                        if (mat.name.StartsWith("mine_ground_emissive"))
                        {
                            AffectedTileMaterialArray.Add(mat);
                            // The base values are kept at the same indexes as the materials.
                            // UpdateAllMaterials depends on the two lists staying parallel.
                            AffectedTileLightBaseValueArray.Add(mat.GetFloat("_Emissivemult")); //This will retrieve the INTENSITY of the admissive effect for each mat.
                        }
                    }
                }
            }
            
        }
        // A child named o_small_light_crystal with a Renderer is required. Its instanced material
        // is changed, not the shared one.
        CrystalMaterial = transform.Find("o_small_light_crystal").GetComponent<Renderer>().material;
        CrystalLightBaseValue = CrystalMaterial.GetFloat("_Emissivemult"); //This will retrieve the INTENSITY of the admissive effect for the crystal mat
        for (int i = 0; i < AffectedLightArray.Length; i++)
        {
            AffectedLightBaseValueArray.Add(AffectedLightArray[i].intensity);
            // Lights start off, and the stored base intensity is the full value used by
            // UpdateLights.
            AffectedLightArray[i].intensity = 0;
        }
        OnCurrentModeChanged += INTERACTABLE_SMALL_CRYSTAL_OnCurrentModeChanged;

        if (CrystalArray == null) { CrystalArray = new List<INTERACTABLE_SMALL_CRYSTAL>(); }
        CrystalArray.Add(this);

        LightSphere = GetComponent<SphereCollider>();
    }


    public bool LightRadiusContainsPosition(Vector3 check_position)
    {
        if (LightSphere != null)
        {
            // This compares squared distances to skip a square root; for example, radius 3 gives a
            // limit of 9.
            return Vector3.SqrMagnitude(check_position - (transform.position + LightSphere.center)) < Mathf.Pow(LightSphere.radius, 2);
        }
        else
        {
            Debug.LogError("Small crytal has no collider",this);
            return false;
        }
    }





    protected override int GetNumberOfWordsRequired()
    {
        return WordCount;
    }





    bool PowerStaysUp = false;

    public void PermanentUnlock()
    {
        PowerStaysUp = true;
        GAMEOBJECT_MANAGER.TypingManager.RemoveWorldText(this);
        GAMEOBJECT_MANAGER.TypingManager.RemoveActiveText(this);
        ChangeRenderer(false);
        // Entering Changing while unpowered starts the light-up. PowerStaysUp then blocks the
        // timed shutdown in Update.
        if (!PowerIsUp && CurrentMode != INTERACTION_MODE.Changing) 
        { 
            SetMode(INTERACTION_MODE.Changing, false);//We want to do it manually for the lights to get properly set up and off
        }
    }


    bool RewardsHaveBeenTriggered;

    public override void ReactivateAfterLoad()
    {
        // This is set first, so a later WaitingForHit does not grant the rewards a second time.
        RewardsHaveBeenTriggered = true;
        UnlockReward(true);
    }

    protected override void TileManagerLayer_OnMapLoaded()
    {
        // A crystal that is permanently lit skips the base map-loaded handling.
        if (!PowerStaysUp) { base.TileManagerLayer_OnMapLoaded(); }
    }





    public bool PowerIsUp { get; private set; }





    protected override void Update()
    {
        if (!Application.isPlaying || GAMEOBJECT_MANAGER.GameController.GameIsPaused) { return; } //Don't do the following if we are in editor world of he game has been paused

        base.Update();

        LightTimer += Time.deltaTime;
        switch (CurrentMode)
        {
            case INTERACTION_MODE.Active:
                if (PowerIsUp)
                {
                    // The time of the last LightUpCurve key is the length of the ramp. For
                    // example, a last key at 2s with LightTimer at 1s gives lights at half
                    // intensity, held at full after 2s.
                    var curve_end_point = LightUpCurve.keys[LightUpCurve.length - 1];
                    LoopTimer += Time.deltaTime;
                    float curve_loop_value = LoopCurve.Evaluate(LoopTimer);

                    UpdateAllMaterials(curve_loop_value, 1);
                    UpdateLights(Mathf.Min(LightTimer / curve_end_point.time, 1), true);

                    // Subtracting the loop length keeps the leftover time, so the loop does not
                    // jump.
                    if (LoopTimer > LoopCurve.keys[LoopCurve.length - 1].time) //-1 is to get the last key
                    { 
                        LoopTimer -= LoopCurve.keys[LoopCurve.length - 1].time;
                    }
                    // LightTimer is reset only when Changing starts, so FullLightTime (10 by
                    // default) includes the light-up ramp.
                    if (LightTimer >= FullLightTime && !PowerStaysUp)
                    {
                        List<COMBAT_ENEMY> enemy_to_remove = new List<COMBAT_ENEMY>();
						// Each tracked enemy is decremented once to undo the increment made when
						// the light came on. Destroyed enemies (Unity null) are collected and
						// dropped instead.
						foreach (var enemy in EnemyInsideArray) { 
							if(enemy != null){enemy.LightCount --;
                            }else{
                                enemy_to_remove.Add(enemy);
                            }}
						EnemyInsideArray.RemoveAll(x => enemy_to_remove.Contains(x));
                        if (OnLightChanged != null) { OnLightChanged(false); }
                        SetMode(INTERACTION_MODE.Changing, false);
                    }
                }
                break;
            
            case INTERACTION_MODE.Changing:
                if (PowerIsUp)
                {
                    var curve_end_point = LightDownCurve.keys[LightDownCurve.length - 1];
                    // At the end of the fade, the curve's final value is applied, the power is
                    // cleared and the crystal goes back to Inactive.
                    if (LightTimer >= curve_end_point.time)
                    {
                        UpdateAllMaterials(curve_end_point.value, 0);
                        PowerIsUp = false;
                        SetMode(INTERACTION_MODE.Inactive, false);
                    }
                    else
                    {
                        float curve_value = LightDownCurve.Evaluate(LightTimer);
                        // The tile weight falls linearly from 1 to 0; for example, a last key at
                        // 4s with LightTimer at 1s gives 0.75.
                        UpdateAllMaterials(curve_value, 1 - (LightTimer / curve_end_point.time));
                    }
                    UpdateLights(Mathf.Max(LightTimer / curve_end_point.time, 0), false);
                }
                else
                {
                    
                    var curve_end_point = LightUpCurve.keys[LightUpCurve.length - 1];
                    if (LightTimer >= curve_end_point.time)
                    {
                        UpdateAllMaterials(curve_end_point.value, 1);
                        PowerIsUp = true;
                        SetMode(INTERACTION_MODE.Active, false);
                    }
                    else
                    {
                        float curve_value = LightUpCurve.Evaluate(LightTimer);
                        UpdateAllMaterials(curve_value, LightTimer / curve_end_point.time);
                    }
                    UpdateLights(Mathf.Min(LightTimer / curve_end_point.time, 1), true);
                }
                break;

            case INTERACTION_MODE.WordComplete:

                break;

            case INTERACTION_MODE.WaitingForHit:

                break;
        }
	}



    void INTERACTABLE_SMALL_CRYSTAL_OnCurrentModeChanged(INTERACTION_MODE new_mode, INTERACTION_MODE previous_mode)
    {
        switch (new_mode)
        {
            case INTERACTION_MODE.Changing:
                // Both the light-up and the fade time from here.
                LightTimer = 0;
                if (PowerIsUp)
                {
                    // When powered, Changing is the shutdown, and the crystal becomes typeable
                    // again. When unpowered, it is lighting up and is removed from typing.
                    HardReset();
                    GAMEOBJECT_MANAGER.TypingManager.AddWorldText(this);
                }
                else
                { 
                    GAMEOBJECT_MANAGER.TypingManager.RemoveWorldText(this);
                }
                break;
            case INTERACTION_MODE.Active:
                LoopTimer = 0;
                break;

            case INTERACTION_MODE.WaitingForHit:
                List<COMBAT_ENEMY>  enemy_to_remove = new List<COMBAT_ENEMY>();
                // Rewards are granted at most once, and are counted as granted after a load as
                // well.
                if (!RewardsHaveBeenTriggered)
                { 
                    RewardsHaveBeenTriggered  =  true; 
                    UnlockReward(false); 
                    GAMEOBJECT_MANAGER.TileManagerLayer.RegisterUsedInteractable(UniqueIdentifier);
                }

                FMOD_StudioSystem.instance.PlayOneShot("event:/Sfx/Assets/LightCrystal", transform.position,
                    GAMEOBJECT_MANAGER.ProfileManager.GetCurrentProfile().EffectVolume);


                foreach (var item in EnemyInsideArray)
                {
					if(item != null) {
						item.LightCount ++;
					} else {
						enemy_to_remove.Add(item);
					}
                }
                EnemyInsideArray.RemoveAll(x => enemy_to_remove.Contains(x));

                if (!PowerIsUp)
                {
                    if (OnLightChanged != null) { OnLightChanged(true); }
                }
                else
                {
                    SetMode(INTERACTION_MODE.Active, false);
                }
                break;
        }
    }

    protected override void OnDestroy() { base.OnDestroy(); CrystalArray = null; }


    void OnTriggerEnter(Collider other)
    {
        COMBAT_ENEMY enemy = other.GetComponent<COMBAT_ENEMY>();
        
        if (enemy != null)
        {
            // Enter and exit use the same lit-state test, so every increment is paired with a
            // decrement. && binds tighter than ||.
            if (PowerIsUp && CurrentMode == INTERACTION_MODE.Active || !PowerIsUp && (CurrentMode == INTERACTION_MODE.Changing || CurrentMode == INTERACTION_MODE.WaitingForHit))
            { enemy.LightCount ++; }
            // Enemies are tracked even in dark states, so later mode changes can adjust their
            // LightCount.
            EnemyInsideArray.Add(enemy);
        }
    }




    void OnTriggerExit(Collider other)
    {
        COMBAT_ENEMY enemy = other.GetComponent<COMBAT_ENEMY>();

        if (enemy != null)
        {
            if ( (PowerIsUp && CurrentMode == INTERACTION_MODE.Active) || (!PowerIsUp && (CurrentMode == INTERACTION_MODE.Changing || CurrentMode == INTERACTION_MODE.WaitingForHit)))
            { enemy.LightCount--; }
            EnemyInsideArray.Remove(enemy); 
        }            
    }



    /// <summary>
    /// tile_weight scales only the tiles; the crystal itself follows the curve value alone.
    /// </summary>
    void UpdateAllMaterials(float curve_value, float tile_weight)
    {
        CrystalMaterial.SetFloat("_Emissivemult", CrystalLightBaseValue * curve_value);
        for (int i = 0; i < AffectedTileMaterialArray.Count; i ++)
        {
            AffectedTileMaterialArray[i].SetFloat("_Emissivemult", AffectedTileLightBaseValueArray[i] * curve_value * tile_weight);
        }
    }
    void UpdateLights(float percentage, bool it_goes_up)
    {
        for (int i = 0; i < AffectedLightArray.Length; i++)
        {
            if (it_goes_up)
            {
                AffectedLightArray[i].intensity = Mathf.Lerp(0, AffectedLightBaseValueArray[i], percentage);
            }
            else
            {
                AffectedLightArray[i].intensity = Mathf.Lerp(AffectedLightBaseValueArray[i], 0, percentage);
            }
        }
    }
}
