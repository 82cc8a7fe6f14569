/*
 * Drives a combat enemy that carries words to type. It reacts to spell hits, elemental magic,
 * knockback and death, and reports kills to its spawner, the typing manager and the statistics.
 * Subclasses do the movement; this class gives them the destination through GetTarget and the
 * ItIsFrozen and ItIsDying flags they check. Lightning chains from enemy to enemy:
 * StartLightningEffect tags this enemy with the effect's Guid and schedules LightningEffectDelayer
 * on the nearest untagged enemy in range, and that enemy's LightningHit starts the next jump. Kill
 * begins the death sequence, after which Update only advances a dissolve shader until the object
 * is destroyed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class COMBAT_ENEMY : INTERACTABLE_WORLD_TEXT
{
    #region PUBLIC

    #region Enumerations


    #endregion // Enumerations
    #region Delegates

    public delegate void VoidHandler();

    #endregion // Delegates
    #region Events

    /// <summary>
    /// Raised at the end of every Kill. Because it is static, subscribers hear about all enemies,
    /// not one instance.
    /// </summary>
    public static event VoidHandler OnEnemyDeath = null;

    #endregion // Events
    #region Members

    /// <summary>
    /// Appended after the scene name and an underscore to form the alternative dictionary category
    /// in GetNewWord.
    /// </summary>
    public int AlternativeDictionaryLength;

    public Transform DEBUG_Target;

    /// <summary>
    /// When set, GetTarget returns DEBUG_Target's position whatever TargetType says.
    /// </summary>
    public bool DEBUG_TestMode;

    #endregion // Members

    #endregion // PUBLIC

    #region PROTECTED

    #region Members

    /// <summary>
    /// Seconds since StartDeathEffects; UpdateDeathEffect compares it with DestructionTime.
    /// </summary>
    protected float DestructionTimer;

    protected Animator EnemyAnimator;

    /// <summary>
    /// Seconds spent frozen; Update clears ItIsFrozen once this reaches the skill manager's
    /// freezing time.
    /// </summary>
    protected float FrozenTimer;

    protected bool ItIsFrozen;

    /// <summary>
    /// Set by StartDeathEffects and never cleared. Afterwards Update only runs the dissolve, player
    /// contact is ignored and the subclasses stop moving.
    /// </summary>
    protected bool ItIsDying;

    /// <summary>
    /// Optional bounds that the subclasses keep the enemy inside; null means the enemy is
    /// unbounded.
    /// </summary>
    protected Collider MovementLimit;

    /// <summary>
    /// Guid of the last lightning effect that struck this enemy. A chain skips enemies already
    /// tagged with its Guid, so each enemy is hit at most once per chain.
    /// </summary>
    protected System.Guid PreviousGuid;

    /// <summary>
    /// Null for enemies not created by a spawner; such enemies neither report their death nor kill
    /// the player on contact.
    /// </summary>
    protected IEnemySpawner Spawner;

    /// <summary>
    /// Destination used only when TargetType is FixedTarget.
    /// </summary>
    protected Vector3 Target;

    protected TARGET_TYPE TargetType;

    #endregion // Members

    #endregion // PROTECTED

    #region PRIVATE

    #region Members

    /// <summary>
    /// NavMeshAgent speed cached on the first knockback. Zero means not cached yet, so a knockback
    /// that starts while another has already set the agent speed to zero still restores the real
    /// speed.
    /// </summary>
    private float AgentSpeed;

    private int _LightCount = 0;

    /// <summary>
    /// Looping movement sound started in Start. StartDeathEffects sets it to null after releasing
    /// it, so OnDestroy does not stop it a second time.
    /// </summary>
    private FMOD.Studio.EventInstance MovingSound;

    /// <summary>
    /// Per-enemy record of which magic types have hit this enemy, used for the all-magic
    /// achievement in CheckMagicUsage.
    /// </summary>
    private bool ReceivedFire;

    private bool ReceivedIce;

    private bool ReceivedLightning;

    private bool ReceivedWind;

    #endregion // Members
    #region SerializeField Members

    /// <summary>
    /// Number of words the player must type to finish this enemy, returned by
    /// GetNumberOfWordsRequired.
    /// </summary>
    [SerializeField]
    public int HealthPoint = 1;

    /// <summary>
    /// Offset added to the model bounds centre where the death effect prefab appears.
    /// </summary>
    [SerializeField]
    public Vector3 DeathEffectSpawnOffset = new Vector3(0f, 0.5f, 0f);

    /// <summary>
    /// When set, each subclass scales its movement speed in Awake by the difficulty manager's enemy
    /// speed scaling.
    /// </summary>
    [SerializeField]
    public bool IsAffectedByDifficulty = true;

    /// <summary>
    /// Seconds for the dissolve value to go from 0 to 1; the object is destroyed two seconds after
    /// that.
    /// </summary>
    [SerializeField]
    public float DestructionTime = 2f;

    [SerializeField]
    public float DeathEffectSpawnTime = 0.01f;

    /// <summary>
    /// Movement speed in units per second, used by COMBAT_NORMAL_ENEMY.
    /// </summary>
    [SerializeField]
    public float Speed = 1f;

    /// <summary>
    /// Probability, rolled for each new word, of drawing from the alternative dictionary category;
    /// 0.05 gives about one word in twenty.
    /// </summary>
    [SerializeField]
    public float AlternativeDictionaryChance = 0.05f;


    /// <summary>
    /// Number of arcs LightningVisualEffect draws one after another for each jump.
    /// </summary>
    [SerializeField]
    private int LightningArcCount = 3;

    /// <summary>
    /// Seconds between this enemy being struck and the lightning reaching the next enemy in the
    /// chain.
    /// </summary>
    [SerializeField]
    private float LightningDelay = 0.15f;

    #endregion // SerializeField Members

    #endregion // PRIVATE

    /// <summary>
    /// Public entry point for a wind push. The coroutine does nothing while the enemy is frozen.
    /// Note that the parameter order differs from the coroutine overload.
    /// </summary>
    public void KnockBackAfterWind(Vector3 hit_direction, float knockback_time, float knockback_strengh)
    {
        StartCoroutine(KnockBackAfterWind(knockback_time, hit_direction, knockback_strengh));
    } // KnockBackAfterWind ()

    /// <summary>
    /// Overridden with an empty body, so the base reactivation never runs for enemies.
    /// </summary>
    public override void ReactivateAfterLoad()
    {
        return;
    } // ReactivateAfterLoad ()

    public void SetBounds(Collider new_bounds)
    {
        MovementLimit = new_bounds;
    } // SetBounds ()

    public void SetSpawner(IEnemySpawner spawner)
    {
        Spawner = spawner;
    } // SetSpawner ()

    public void SetTarget(Vector3 target_position)
    {
        Target = target_position;
    } // SetTarget ()

    public void SetTargetType(TARGET_TYPE new_target_type)
    {
        TargetType = new_target_type;
    } // SetTargetType ()

    /// <summary>
    /// After the base hit handling, records the selected magic for the achievement and shakes the
    /// camera. If the knockback skill is owned, it also pushes the enemy away: the direction points
    /// towards the player, and KnockBackAfterHit moves against it.
    /// </summary>
    public override void SpellHit()
    {
        base.SpellHit();

        CheckMagicUsage();
        Camera.main.GetComponent<Camera_Shaking>().CameraShake(0.15f, 0.25f);

        if (GAMEOBJECT_MANAGER.SkillManager.HasKnockback())
        {
            Vector3 direction = GAMEOBJECT_MANAGER.Player.transform.position - transform.position;
            direction.Normalize();
            StartCoroutine(KnockBackAfterHit(GAMEOBJECT_MANAGER.SkillManager.EnemyKnockBackTravelTime, direction));
        }
    } // SpellHit ()

    /// <summary>
    /// Removes the text from the typing manager's world and active lists, then lets the spawner
    /// drop the enemy from its lists, then starts the death sequence. Fire emission and the ice
    /// effect are stopped here because the object stays alive until the dissolve ends. The Steam
    /// stat is written only when Steam is initialized and the stats have been received.
    /// </summary>
    internal void Kill()
    {
        GAMEOBJECT_MANAGER.TypingManager.RemoveWorldText(this);
        GAMEOBJECT_MANAGER.TypingManager.RemoveActiveText(this);
        if (Spawner != null)
        {
            Spawner.EnemyDied(this);
        }

        StartDeathEffects();

        if (FireParticleEffect != null)
        {
            FireParticleEffect.enableEmission = false;
        }
        Destroy(IceEffect);

        GAMEOBJECT_MANAGER.StatisticsManager.EnemyKilledCount++;
        if (SteamManager.Initialized && GAMEOBJECT_MANAGER.GameController.StatsReceived)
        {
            Steamworks.SteamUserStats.SetStat("total_kills", GAMEOBJECT_MANAGER.StatisticsManager.EnemyKilledCount);
        }

        if (OnEnemyDeath != null)
        {
            OnEnemyDeath();
        } // if ()
    } // Kill ()

    /// <summary>
    /// Number of lights currently on this enemy, clamped at zero. The count drives ItIsRevealed
    /// only when the small crystal mechanic exists. For example, setting -1 stores 0 and hides the
    /// enemy.
    /// </summary>
    internal int LightCount
    {
        get
        {
            return _LightCount;
        }
        set
        {
            _LightCount = Mathf.Max(value, 0);
            if (INTERACTABLE_SMALL_CRYSTAL.CrystalArray != null)
            {
                ItIsRevealed = _LightCount > 0;
            }
        } // LightCount
    } // LightCount

    #region PROTECTED

    #region Methods

    /// <summary>
    /// Caches the first Animator among the children and listens to this object's own mode changes.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        EnemyAnimator = GetComponentInChildren<Animator>();
        OnCurrentModeChanged += COMBAT_ENEMY_OnCurrentModeChanged;
    } // Awake ()

    /// <summary>
    /// WordComplete needs no action here; Changing triggers Kill; any other mode is ignored.
    /// </summary>
    protected void COMBAT_ENEMY_OnCurrentModeChanged(INTERACTABLE_OBJECT.INTERACTION_MODE new_mode, INTERACTABLE_OBJECT.INTERACTION_MODE previous_mode)
    {
        switch (new_mode)
        {
            case INTERACTION_MODE.WordComplete:
                break;
            case INTERACTION_MODE.Changing:
                {
                    Kill();
                    break;
                }
        } // switch ()

    } // COMBAT_ENEMY_OnCurrentModeChanged ()

    /// <summary>
    /// Builds a jagged line from source to destination, parented to this enemy. It uses 0.75
    /// vertices per unit of distance, with a minimum of 2. A distance of 10 gives 7 vertices: the
    /// two ends are pinned exactly, and the five inner ones are spaced every 10/6 units, each
    /// pushed 0.66 units sideways at a random angle over half a circle. A distance under about 2.67
    /// gives two vertices, which is a straight line. One of two bolt materials is loaded and picked
    /// at random.
    /// </summary>
    protected GameObject CreateLightningArc (Vector3 source, Vector3 destination)
    {
        List<Material> materials = new List<Material>(2);
        GameObject lightning_strike = new GameObject("lighting arc");
        float distance;
        int vertex_count;
        int midpoint;
        Vector3 direction;
        Vector3 centre;

        materials.Add(Resources.Load<Material>("Materials/lightning_bolt_1"));
        materials.Add(Resources.Load<Material>("Materials/lightning_bolt_2"));

        lightning_strike.transform.SetParent(this.transform);

        LineRenderer line_renderer = lightning_strike.AddComponent<LineRenderer>();
        line_renderer.GetComponent<Renderer>().material = materials[Random.Range(0, materials.Count)];

        line_renderer.SetWidth(0.75f, 0.5f);

        distance = Vector3.Distance(source, destination);
        vertex_count = Mathf.Max((int)(distance * 0.75f), 2);
        line_renderer.SetVertexCount(vertex_count);
        line_renderer.SetPosition(0, source);

        midpoint = vertex_count / 2 + 1;
        direction = (destination - source).normalized;
        centre = source + direction * (distance / 2f);
        for (int i = 1; i < vertex_count-1; i++)
        {
            Vector3 milestone = source + direction * (distance / (vertex_count - 1)) * i;

            line_renderer.SetPosition(i, milestone + GetPointOnNormalCircle(source, destination, Random.Range(0f, Mathf.PI), 0.66f));
        } // for ()

        line_renderer.SetPosition(vertex_count - 1, destination);

        return lightning_strike;
    } // CreateLightningArc ()

    /// <summary>
    /// Rolls against AlternativeDictionaryChance. On success it tries the category named after the
    /// current scene plus "_" plus AlternativeDictionaryLength; a length of 6 gives the scene name
    /// followed by _6. If the roll fails or that category does not exist, the word comes from
    /// DictionaryCategory.
    /// </summary>
    protected override string GetNewWord()
    {
        if (Random.Range(0f, 1f) <= AlternativeDictionaryChance)
        {
            string AlternativeCategory = GAMEOBJECT_MANAGER.GameController.CurrentScene + "_" + AlternativeDictionaryLength;
            if (DictionaryList.HasCategory(AlternativeCategory))
            {
                return DictionaryList.GetRandomizedWord(AlternativeCategory);
            } // if ()
        } // if ()

        return DictionaryList.GetRandomizedWord(DictionaryCategory);
    } // GetNewWord ()

    /// <summary>
    /// Each health point costs one typed word.
    /// </summary>
    protected override int GetNumberOfWordsRequired()
    {
        return HealthPoint;
    } // GetNumberOfWordsRequired ()

    /// <summary>
    /// Returns an offset of length radius at right angles to the line between the two points. up is
    /// horizontal and perpendicular to the line, and normal is perpendicular to both. For a
    /// horizontal line normal points upward, so angles from 0 to π keep the offset level with or
    /// above the line. If the points are vertically aligned, both axes collapse to zero and so does
    /// the offset.
    /// </summary>
    protected Vector3 GetPointOnNormalCircle(Vector3 first, Vector3 second, float angle, float radius)
    {
        Vector3 middle, up, normal;
        Vector3 result;
        middle = (second - first).normalized;
        up = Vector3.Cross(Vector3.up, middle).normalized;
        normal = Vector3.Cross(middle, up).normalized;
        result = Mathf.Cos(angle) * up + Mathf.Sin(angle) * normal;
        return result * radius;
    } // GetPointOnNormalCircle ()


    /// <summary>
    /// Checks the debug target first, then TargetType. Any other target type yields Vector3.zero,
    /// which COMBAT_NORMAL_ENEMY treats as having no target.
    /// </summary>
    protected Vector3 GetTarget()
    {
        if (DEBUG_TestMode)
        {
            return DEBUG_Target.position;
        }
        switch (TargetType)
        {
            case TARGET_TYPE.FixedTarget:
                {
                    return Target;
                }
            case TARGET_TYPE.Player:
                {
                    return GAMEOBJECT_MANAGER.Player.transform.position;
                }
        } // switch ()

        return Vector3.zero;
    } // GetTarget ()

    /// <summary>
    /// Runs on the enemy being struck. The delay counts down by Time.deltaTime, so a zero time
    /// scale holds it. It then applies the hit and draws arcs from the previous enemy's model
    /// centre to this enemy.
    /// </summary>
    protected IEnumerator LightningEffectDelayer(Vector3 source, int jump_count, System.Guid effect_guid, float delay)
    {
        while (delay > 0f)
        {
            delay -= Time.deltaTime;
            yield return null;
        }

        LightningHit(jump_count, effect_guid);
        StartCoroutine(LightningVisualEffect(source, ModelBounds.center));
    }

    /// <summary>
    /// jump_count counts the hits still to come, including this one. A StartLightningEffect with 3
    /// reaches up to three further enemies: each LightningHit decrements 3→2→1→0 and passes the
    /// chain on only while the count is positive.
    /// </summary>
    protected void LightningHit(int jump_count, System.Guid effect_guid)
    {
        WordCompleted(false, true);

        jump_count--;
        if (jump_count > 0)
        {
            StartLightningEffect(jump_count, effect_guid);
        }
    } // LightningHit ()

    /// <summary>
    /// Each arc appears 0.05 s after the previous one and is removed 0.12 s after that wait, so
    /// consecutive arcs overlap. With three arcs the flicker lasts about 0.27 s.
    /// </summary>
    protected IEnumerator LightningVisualEffect(Vector3 source, Vector3 destination)
    {
        for (int i = 0; i < LightningArcCount; i++)
        {
            GameObject lightning_strike = CreateLightningArc(source, destination);

            //Delay the destruction of the lightning arc
            yield return new WaitForSeconds(0.05f);
            Destroy(lightning_strike, 0.12f);

        } // for ()
    }

    /// <summary>
    /// Stops the movement sound immediately if the death effects never released it. While the
    /// typing manager still exists, it also removes the active text and hides the renderer and the
    /// elemental effects.
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();

        if (MovingSound != null)
        {
            MovingSound.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
            MovingSound.release();
        } // if ()

        if (GAMEOBJECT_MANAGER.TypingManager != null)
        {
            GAMEOBJECT_MANAGER.TypingManager.RemoveActiveText(this);
            ChangeRenderer(false);
            if (FireParticleEffect != null)
            {
                FireParticleEffect.enableEmission = false;
            }
            Destroy(IceEffect);
        } // if ()
    } // OnDestroy ()

    /// <summary>
    /// Touching the player's collider starts the player's death through the spawner. This is
    /// skipped for dying enemies and for enemies with no spawner.
    /// </summary>
    protected void OnTriggerEnter(Collider other)
    {
        if (Spawner != null && !ItIsDying)
        {
            if (GAMEOBJECT_MANAGER.Player.GetComponent<Collider>() == other)
            {
                Spawner.StartPlayerDying();
            } // if ()
        } // if ()
    } // OnTriggerEnter ()

    protected override void Start()
    {
        // Without a typing manager the enemy skips all setup, including the base Start.
        if (GAMEOBJECT_MANAGER.TypingManager == null) { return; }

        base.Start();

        //By default, enemies are visible unless the INTERACTABLE_SMALL_CRYSTAL mechanic is active
        ItIsRevealed = (INTERACTABLE_SMALL_CRYSTAL.CrystalArray == null);

        //Manage the moving SFX -------------------------------------------
        if (ItIsFlying)
        {
            // Flying enemies use the flyer event, objects whose names contain crawl_A or crawl_C
            // use the snake event, and every other enemy uses the crawling event.
            MovingSound = FMOD_StudioSystem.instance.GetEvent("event:/Sfx/Ennemies/FlyerSmall");
        }
        else if (gameObject.name.Contains("crawl_A") || gameObject.name.Contains("crawl_C"))
        {
            MovingSound = FMOD_StudioSystem.instance.GetEvent("event:/Sfx/Ennemies/Snakes");
        }
        else
        {
            MovingSound = FMOD_StudioSystem.instance.GetEvent("event:/Sfx/Ennemies/Crawlings");
        } // if ()

        if (MovingSound != null)
        {
            MovingSound.start();
            MovingSound.setVolume(GAMEOBJECT_MANAGER.ProfileManager.GetCurrentProfile().EffectVolume);
        } // if ()
        // Faces the target from the first frame.
        transform.LookAt(GetTarget());
    } // Start ()

    /// <summary>
    /// The collider is disabled before the ItIsDying check, so that step repeats on every call; the
    /// rest runs once. It fades out and releases the movement sound, restarts the dissolve value at
    /// 0, and spawns the death effect above the model centre, parented so it follows the enemy.
    /// </summary>
    protected void StartDeathEffects()
    {
        //Disable the trigger to avoid Update bug
        if (GetComponent<Collider>() != null)
        {
            GetComponent<Collider>().enabled = false;
        }

        if (ItIsDying)
        {
            return;
        }
        if (MovingSound != null)
        {
            MovingSound.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            MovingSound.release();
            MovingSound = null;
        }

        ItIsDying = true;
        GetComponentInChildren<Renderer>().material.SetFloat("_destruction", 0f);
        DestructionTimer = 0f;

        GameObject Prefab = Instantiate(Resources.Load("Effects/monsters_death"), ModelBounds.center + DeathEffectSpawnOffset, Quaternion.identity) as GameObject;
        Prefab.transform.Rotate(new Vector3(-90f, 0f, 0f));
        Prefab.transform.parent = transform;
    } // StartDeathEffects ()

    /// <summary>
    /// Places the ice strike at the bottom centre of the model bounds, using the flying variant for
    /// flying enemies. The freeze timer restarts, so a second freeze lasts the full time from now.
    /// </summary>
    protected override void StartIceEffect()
    {
        Vector3 spawn_position = ModelBounds.center;
        spawn_position.y -= ModelBounds.extents.y;

        if (ItIsFlying)
        {
            IceEffect.transform.Find("fx_ice_strike_fly").position = spawn_position;
            IceEffect.transform.Find("fx_ice_strike_fly").gameObject.SetActive(true);
            IceEffect.transform.Find("fx_ice_strike_fly").GetComponent<Animation>().Play();
        }
        else
        {
            IceEffect.transform.Find("fx_ice_strike").position = spawn_position;
            IceEffect.transform.Find("fx_ice_strike").gameObject.SetActive(true);
            IceEffect.transform.Find("fx_ice_strike").GetComponent<Animation>().Play();
        }

        ItIsFrozen = true;
        FrozenTimer = 0f;
    } // StartIceEffect ()

    /// <summary>
    /// Tags this enemy with the effect Guid, counts the zap, then searches every COMBAT_ENEMY in
    /// the scene for the nearest one that is untagged, has no magic type or Lightning, and has
    /// WordIndex + 1 no greater than WordArray.Count. The strike passes on only if that enemy is
    /// closer than the skill's LightningRange. The coroutine runs on the target enemy, so
    /// destroying that enemy's object ends it.
    /// </summary>
    protected override void StartLightningEffect(int jump_count, System.Guid effect_guid)
    {
        COMBAT_ENEMY closest_enemy = null;
        float closest_distance = float.MaxValue;
        COMBAT_ENEMY[] enemy_array = FindObjectsOfType<COMBAT_ENEMY>();

        PreviousGuid = effect_guid;
        GAMEOBJECT_MANAGER.StatisticsManager.EnemyZappedCount++;
        if (SteamManager.Initialized && GAMEOBJECT_MANAGER.GameController.StatsReceived)
        {
            Steamworks.SteamUserStats.SetStat("enemies_zapped", GAMEOBJECT_MANAGER.StatisticsManager.EnemyZappedCount);
        }

        base.StartLightningEffect(jump_count, effect_guid);

        foreach (COMBAT_ENEMY enemy in enemy_array)
        {
            //If this is a new enemy, to make sure the lightning can only strike one time per enemy
            if (enemy.PreviousGuid != effect_guid)
            {
                if (enemy.MagicType == MAGIC_TYPE.None || enemy.MagicType == MAGIC_TYPE.Lightning)
                {
                    float distance = Vector3.Distance(transform.position, enemy.transform.position);
                    if (enemy != this && distance < closest_distance && (enemy.WordArray.Count - (enemy.WordIndex+1)) >= 0)
                    {
                        closest_distance = distance;
                        closest_enemy = enemy;
                    } // if ()
                } // if ()
            } // if ()
        } // foreach ()

        if (closest_enemy != null && closest_distance < GAMEOBJECT_MANAGER.SkillManager.LightningRange)
        {
            closest_enemy.StartCoroutine(closest_enemy.LightningEffectDelayer(ModelBounds.center, jump_count, effect_guid, LightningDelay));
        } // if ()
    }

    /// <summary>
    /// Spawns the wind cone on the line from the player to the enemy, flattened to horizontal, one
    /// fifth of the full 3D distance out from the player. An enemy 10 units away gives a cone 2
    /// units from the player. EFFECT_WIND_REPULSION receives the same direction.
    /// </summary>
    protected override void StartWindEffect()
    {
        //Find its location
        Vector3 wind_direction = transform.position - GAMEOBJECT_MANAGER.Player.transform.position;
        Vector3 source;
        float distance = wind_direction.magnitude;

        wind_direction.y = 0f;
        wind_direction.Normalize();
        source = GAMEOBJECT_MANAGER.Player.transform.position + wind_direction * (distance / 5f);

        GameObject prefab = Instantiate(Resources.Load<GameObject>("Effects/fx_wind_cone"));
        prefab.transform.position = source;
        prefab.GetComponentInChildren<EFFECT_WIND_REPULSION>().Activate(wind_direction);
    } // StartWindEffect ()

    /// <summary>
    /// Pause and camera animation halt everything here, including the dissolve and the freeze
    /// timer. A dying enemy only advances its dissolve and skips the base update. Otherwise the
    /// freeze expires after the skill's freezing time, and the movement sound follows the enemy's
    /// position and the profile volume.
    /// </summary>
    protected override void Update()
    {
        if (GAMEOBJECT_MANAGER.GameController != null && GAMEOBJECT_MANAGER.GameController.GameIsPaused)
        {
            return;
        } // if ()
        if (GAMEOBJECT_MANAGER.MainCamera != null && GAMEOBJECT_MANAGER.MainCamera.ItIsAnimated)
        {
            return;
        } // if ()

        if (ItIsDying)
        {
            UpdateDeathEffect();
            return;
        }
        base.Update();

        if (ItIsFrozen)
        {
            FrozenTimer += Time.deltaTime;
            if (FrozenTimer >= GAMEOBJECT_MANAGER.SkillManager.GetIceFreezingTime())
            {
                ItIsFrozen = false;
            } // if ()
        } // if ()


        if (MovingSound != null)
        {
            FMOD.Studio.ATTRIBUTES_3D attributes;
            attributes = new FMOD.Studio.ATTRIBUTES_3D();
            attributes.position.x = transform.position.x;
            attributes.position.y = transform.position.y;
            attributes.position.z = transform.position.z;
            MovingSound.set3DAttributes(attributes);
            MovingSound.setVolume(GAMEOBJECT_MANAGER.ProfileManager.GetCurrentProfile().EffectVolume);
        } // if ()
    } // Update ()

    /// <summary>
    /// Lerps the dissolve from 0 to 1 over DestructionTime; with a DestructionTime of 2 s, one
    /// second in gives 0.5. Once that time has passed, destruction is scheduled two seconds later.
    /// </summary>
    protected void UpdateDeathEffect()
    {
        DestructionTimer += Time.deltaTime;
        GetComponentInChildren<Renderer>().material.SetFloat("_destruction", Mathf.Lerp(0f, 1f, DestructionTimer / DestructionTime));

        if (DestructionTimer > DestructionTime)
        {
            Destroy(gameObject, 2f);
        } // if ()
    }

    #endregion // Methods

    #endregion // PROTECTED

    #region PRIVATE

    /// <summary>
    /// The flags belong to this enemy and are never cleared. The achievement therefore needs all
    /// four magic types to hit the same enemy, in any order; any other magic type sets nothing.
    /// </summary>
    private void CheckMagicUsage()
    {
        switch (GAMEOBJECT_MANAGER.MagicManager.CurrentSelectedMagic)
        {
            case (MAGIC_TYPE.Fire):
                ReceivedFire = true;
                break;

            case (MAGIC_TYPE.Ice):
                ReceivedIce = true;
                break;

            case (MAGIC_TYPE.Lightning):
                ReceivedLightning = true;
                break;

            case (MAGIC_TYPE.Wind):
                ReceivedWind = true;
                break;
        } // switch ()

        if (ReceivedFire && ReceivedIce && ReceivedLightning && ReceivedWind)
        {
            GAMEOBJECT_MANAGER.StatisticsManager.AddAchievement("all_magic_enemy");
        } // if ()
    } // CheckMagicUsage ()

    /// <summary>
    /// Disables the NavMeshAgent and freezes the animation, then slides the enemy against
    /// hit_direction. The speed starts at the skill's knockback speed and drops by 150 per second,
    /// floored at 0; a speed of 20 reaches 0 after about 0.13 s, while the loop runs until
    /// travel_time ends. After a 0.1 s stun and any remaining freeze, the agent is re-enabled and
    /// its speed rises by 2 per second back to the cached speed. A speed of 3.5 takes about 1.75 s,
    /// with the animation scaled by the real velocity.
    /// </summary>
    private IEnumerator KnockBackAfterHit(float travel_time, Vector3 hit_direction)
    {
        NavMeshAgent NavAgent = GetComponentInChildren<NavMeshAgent>();
        float previous_speed = 0f;
        float acceleration = 2f;
        float knockback_speed = GAMEOBJECT_MANAGER.SkillManager.EnemyKnockBackSpeed;
        float knockback_deceleration = 150f;

        if (NavAgent != null)
        {
            if (AgentSpeed == 0f)
            {
                AgentSpeed = NavAgent.speed;
            } // if ()
            previous_speed = AgentSpeed;
            NavAgent.enabled = false;
            NavAgent.speed = 0f;
            EnemyAnimator.speed = 0f;
        } // if ()

        while (travel_time > 0f)
        {
            transform.position -= hit_direction * knockback_speed * Time.deltaTime;
            knockback_speed -= knockback_deceleration * Time.deltaTime;
            knockback_speed = Mathf.Max(knockback_speed, 0f);
            travel_time -= Time.deltaTime;
            yield return null;
        } // while ()

        float stun_time = 0f;
        while (stun_time < 0.1f)
        {
            stun_time += Time.deltaTime;
            yield return null;
        } // while ()

        while (ItIsFrozen)
        {
            yield return null;
        } // while ()

        if (NavAgent != null)
        {
            NavAgent.enabled = true;
            while (NavAgent.speed < previous_speed)
            {
                NavAgent.speed += acceleration * Time.deltaTime;
                EnemyAnimator.speed = Mathf.Min(NavAgent.velocity.magnitude / previous_speed, 1f);
                yield return null;
            } // while ()
            NavAgent.speed = previous_speed;
            EnemyAnimator.speed = 1f;
        } // if ()
    } // KnockBackAfterHit ()

    /// <summary>
    /// Slides the enemy against hit_direction. The speed falls linearly from knockback_strengh to 0
    /// over travel_time, and the first frame moves at full strength. A frozen enemy is not pushed
    /// at all, and the NavMeshAgent is left untouched.
    /// </summary>
    private IEnumerator KnockBackAfterWind(float travel_time, Vector3 hit_direction, float knockback_strengh)
    {
        float knockback_speed = knockback_strengh;
        float knockback_duration = travel_time;

        //If we are frozen, we can not be pushed back
        if (ItIsFrozen)
        {
            yield break;
        }

        while (travel_time > 0f)
        {
            transform.position -= hit_direction * knockback_speed * Time.deltaTime;
            knockback_speed = Mathf.Lerp(0f, knockback_strengh, travel_time/knockback_duration);
            travel_time -= Time.deltaTime;
            yield return null;
        } // while ()
    } // KnockBackAfterWind ()

    #endregion // PRIVATE
}
