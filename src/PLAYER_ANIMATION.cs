/// <summary>
/// Drives the player's Animator and the spell-charging visuals from game events. Awake fetches the
/// Animator, subscribes to the typing, combo and death events, and builds the bone table and effect
/// queue, so it must run before any public method is called. While a word is typed, a "preparing"
/// effect is spawned and held at the midpoint of the two hand bones. A completed word that must be
/// hit moves that effect into a queue, and LaunchSpell fires the queued effects oldest first. The
/// queue's length sets the cast parameters and the cast animation speed. Update also times out half
/// turns and keeps the slide sound at the player's position, and entering writing mode with the
/// instinct skill draws a trail to the nearest eligible interest.
/// </summary>
public class PLAYER_ANIMATION : UnityEngine.MonoBehaviour {
    /// <summary>
    /// The name PawHit receives must be one of the four foot keys or the two hand keys, otherwise
    /// the dictionary lookup throws.
    /// </summary>
    private System.Collections.Generic.Dictionary<string, UnityEngine.Transform> BoneTable;
    /// <summary>
    /// Seconds since the last TriggerHalfTurn; Update compares it with HalfTurnTime.
    /// </summary>
    private float HalfTurnTimer;
    /// <summary>
    /// While true, CanChangeDirection returns false; it is cleared by HalfTurnDone or by Update's
    /// timer, whichever comes first.
    /// </summary>
    private bool ItIsDoingHalfTurn;
    /// <summary>
    /// Lets the death trigger be set only once until Respawn clears it.
    /// </summary>
    private bool ItIsDying;
    /// <summary>
    /// Kept so that an effect spawned later starts at the latest combo-derived intensity.
    /// </summary>
    private float NextLightIntensity;
    private UnityEngine.Animator PlayerAnimator;
    private FMOD.Studio.EventInstance PreparingSound;
    /// <summary>
    /// Effects for completed words waiting to be launched, oldest first; its Count drives the cast
    /// parameters and the cast animation speed.
    /// </summary>
    private System.Collections.Generic.Queue<EFFECT_SPELL> PreviousSpawnedEffectArray;
    private FMOD.Studio.EventInstance SlidingSound;
    /// <summary>
    /// The effect currently charging while a word is typed, or null when none is.
    /// </summary>
    private EFFECT_SPELL SpawnedEffect;
    /// <summary>
    /// A half turn counts as finished after this many seconds even if HalfTurnDone is never called.
    /// </summary>
    public float HalfTurnTime = 1f;
    /// <summary>
    /// Scales the combo value into light intensity: a combo of 4 with the default 0.5 gives
    /// intensity 2.
    /// </summary>
    public float LightIntensityComboInfluence = 0.5f;
    public bool CanChangeDirection() {
        return !ItIsDoingHalfTurn;
    }
    /// <summary>
    /// Reads back the value last written by SetSpeed.
    /// </summary>
    public float GetSpeed() {
        return PlayerAnimator.GetFloat("run_speed");
    }
    public void PlayReceivePower() {
        PlayerAnimator.SetTrigger("trigger_power_gain");
    }
    public void SetBoolIdle(bool idle_is_Active) {
        PlayerAnimator.SetBool("idle", idle_is_Active);
    }
    /// <summary>
    /// Acts only when the state actually changes, so repeated calls with the same value neither
    /// restart nor stop the slide sound again.
    /// </summary>
    public void SetSliding(bool it_is_sliding) {
        if (PlayerAnimator.GetBool("is_sliding") && !it_is_sliding) {
            if (SlidingSound != null) {
                SlidingSound.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            }
            PlayerAnimator.SetBool("is_sliding", it_is_sliding);
        } else if (!PlayerAnimator.GetBool("is_sliding") && it_is_sliding) {
            if (SlidingSound != null) {
                SlidingSound.start();
            }
            PlayerAnimator.SetBool("is_sliding", it_is_sliding);
        }
    }
    /// <summary>
    /// is_running is derived from the speed: any positive value counts as running, while zero or a
    /// negative value does not.
    /// </summary>
    public void SetSpeed(float current_speed) {
        PlayerAnimator.SetFloat("run_speed", current_speed);
        PlayerAnimator.SetBool("is_running", current_speed > 0f);
    }
    public void SwitchCombat(bool it_can_write) {
        PlayerAnimator.SetBool("is_in_combat", it_can_write);
    }
    /// <summary>
    /// At most one of the three typing flags ends up true. With no target, or one that must be hit,
    /// a spell flag is used, the lightning one for Lightning or Wind. Otherwise the telekinesis
    /// flag is used. A false new_value clears all three.
    /// </summary>
    public void SwitchTyping(bool new_value, INTERACTABLE_TEXT target) {
        if (target == null || target.ItMustReceiveHit) {
            PlayerAnimator.SetBool("telekinesis_is_typing", false);
            if (GAMEOBJECT_MANAGER.MagicManager.CurrentSelectedMagic == MAGIC_TYPE.Lightning || GAMEOBJECT_MANAGER.MagicManager.CurrentSelectedMagic == MAGIC_TYPE.Wind) {
                PlayerAnimator.SetBool("lightning_spell_is_typing", new_value);
                PlayerAnimator.SetBool("spell_is_typing", false);
            } else {
                PlayerAnimator.SetBool("spell_is_typing", new_value);
                PlayerAnimator.SetBool("lightning_spell_is_typing", false);
            }
        } else {
            PlayerAnimator.SetBool("spell_is_typing", false);
            PlayerAnimator.SetBool("lightning_spell_is_typing", false);
            PlayerAnimator.SetBool("telekinesis_is_typing", new_value);
        }
    }
    public void TriggerAvatarDeath() {
        if (!ItIsDying) {
            ItIsDying = true;
            PlayerAnimator.SetTrigger("trigger_death");
        }
    }
    public void TriggerCombatRotation() {
        PlayerAnimator.SetTrigger("perform_combat_turn");
    }
    /// <summary>
    /// Resets the timer, so a new half turn gets a full HalfTurnTime even if the previous one was
    /// still running.
    /// </summary>
    public void TriggerHalfTurn(bool it_turns_left) {
        ItIsDoingHalfTurn = true;
        HalfTurnTimer = 0f;
        if (it_turns_left) {
            PlayerAnimator.SetTrigger("perform_left_180");
        } else {
            PlayerAnimator.SetTrigger("perform_right_180");
        }
    }
    /// <summary>
    /// Writes the queue length to the parameter for the selected spell family and zeroes the other.
    /// For example, three queued effects with Wind selected give cast_lightning_spell 3 and
    /// cast_spell 0.
    /// </summary>
    public void UpdateCastSpell() {
        if (GAMEOBJECT_MANAGER.MagicManager.CurrentSelectedMagic == MAGIC_TYPE.Lightning || GAMEOBJECT_MANAGER.MagicManager.CurrentSelectedMagic == MAGIC_TYPE.Wind) {
            PlayerAnimator.SetInteger("cast_lightning_spell", PreviousSpawnedEffectArray.Count);
            PlayerAnimator.SetInteger("cast_spell", 0);
        } else {
            PlayerAnimator.SetInteger("cast_lightning_spell", 0);
            PlayerAnimator.SetInteger("cast_spell", PreviousSpawnedEffectArray.Count);
        }
    }
    /// <summary>
    /// Jumps the base layer straight to the state named "Dummy" and clears the death guard, so
    /// TriggerAvatarDeath works again.
    /// </summary>
    public void Respawn() {
        PlayerAnimator.Play("Dummy");
        ItIsDying = false;
    }
    /// <summary>
    /// Sets the end trigger only while layer 0 is in jump_loop, so no trigger is left pending when
    /// the jump is not looping.
    /// </summary>
    internal void EndJump() {
        if (PlayerAnimator.GetCurrentAnimatorStateInfo(0).IsName("jump_loop")) {
            PlayerAnimator.SetTrigger("trigger_end_jump");
        }
    }
    internal void StartJump() {
        PlayerAnimator.SetTrigger("trigger_start_jump");
    }
    void Awake() {
        PlayerAnimator = transform.GetComponent<UnityEngine.Animator>();
        // The handlers below react to these events: writing mode toggles combat and the instinct
        // trail, completed words queue effects, and typed text spawns or removes the charging
        // effect.
        GAMEOBJECT_MANAGER.TypingManager.OnWritingModeChanged += TypingManager_OnWritingModeChanged;
        GAMEOBJECT_MANAGER.TypingManager.OnWordCompleted += TypingManager_OnWordCompleted;
        GAMEOBJECT_MANAGER.TypingManager.OnWrittenWordChanged += TypingManager_OnWrittenWordChanged;
        GAMEOBJECT_MANAGER.Player.GetComponent<PLAYER_MOVEMENT>().OnPlayerDeath += PLAYER_ANIMATION_OnPlayerDeath;
        GAMEOBJECT_MANAGER.ComboManager.OnComboChange += ComboManager_OnComboChange;
        BoneTable = new System.Collections.Generic.Dictionary<string, UnityEngine.Transform>();
        // GameObject.Find returns null for missing or inactive objects, so each of these bones
        // must exist and be active here or the .transform access throws.
        BoneTable.Add("l_b_foot_bone", UnityEngine.GameObject.Find("l_b_foot_bone").transform);
        BoneTable.Add("r_b_foot_bone", UnityEngine.GameObject.Find("r_b_foot_bone").transform);
        BoneTable.Add("l_f_foot_bone", UnityEngine.GameObject.Find("l_f_foot_bone").transform);
        BoneTable.Add("r_f_foot_bone", UnityEngine.GameObject.Find("r_f_foot_bone").transform);
        BoneTable.Add("left_hand", UnityEngine.GameObject.Find("l_props_girl_bone").transform);
        BoneTable.Add("right_hand", UnityEngine.GameObject.Find("r_props_girl_bone").transform);
        // Created here so that LaunchSpell, UpdateCastSpell and Update can read Count before any
        // word is completed.
        PreviousSpawnedEffectArray = new System.Collections.Generic.Queue<EFFECT_SPELL>();
    }
    /// <summary>
    /// The intensity is stored even when nothing is charging, so the next spawn picks it up;
    /// effects that are already queued are not updated.
    /// </summary>
    void ComboManager_OnComboChange(float new_value) {
        NextLightIntensity = new_value * LightIntensityComboInfluence;
        if (SpawnedEffect != null) {
            UnityEngine.Light effect_light = SpawnedEffect.GetComponentInChildren<UnityEngine.Light>();
            if (effect_light != null) {
                effect_light.intensity = NextLightIntensity;
            }
        }
    }
    /// <summary>
    /// Clears the half-turn flag ahead of Update's timer.
    /// </summary>
    void HalfTurnDone() {
        ItIsDoingHalfTurn = false;
    }
    /// <summary>
    /// Fires the oldest queued effect, then refreshes the cast parameter so the Animator sees one
    /// fewer pending cast; does nothing on an empty queue.
    /// </summary>
    void LaunchSpell() {
        if (PreviousSpawnedEffectArray.Count > 0) {
            EFFECT_SPELL effect_spell = PreviousSpawnedEffectArray.Dequeue();
            effect_spell.Fire();
            UpdateCastSpell();
        }
    }
    /// <summary>
    /// Spawns a paw-hit effect, removed after 1.5 s, and a footstep sound at the named bone, then
    /// counts the step. The count is pushed to the steps_taken stat only when Steam is initialized
    /// and stats have been received.
    /// </summary>
    void PawHit(string bone_name) {
        UnityEngine.GameObject paw_hit_effect = UnityEngine.Object.Instantiate(UnityEngine.Resources.Load("Effects/fx_paw_hit"), BoneTable[bone_name].transform.position, UnityEngine.Quaternion.identity) as UnityEngine.GameObject;
        UnityEngine.Object.Destroy(paw_hit_effect, 1.5f);
        FMOD_StudioSystem.instance.PlayOneShot("event:/Sfx/Footsteps", BoneTable[bone_name].transform.position, GAMEOBJECT_MANAGER.ProfileManager.GetCurrentProfile().EffectVolume);
        GAMEOBJECT_MANAGER.StatisticsManager.StepCount++;
        if (SteamManager.Initialized && GAMEOBJECT_MANAGER.GameController.StatsReceived) {
            Steamworks.SteamUserStats.SetStat("steps_taken", GAMEOBJECT_MANAGER.StatisticsManager.StepCount);
        }
    }
    /// <summary>
    /// Destroys the charging effect and every queued effect, empties the queue and zeroes the cast
    /// parameters, so no pending cast carries past death.
    /// </summary>
    void PLAYER_ANIMATION_OnPlayerDeath() {
        if (SpawnedEffect != null) {
            if (PreparingSound != null) {
                PreparingSound.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            }
            UnityEngine.Object.Destroy(SpawnedEffect.gameObject);
        }
        foreach (EFFECT_SPELL effect_spell in PreviousSpawnedEffectArray) {
            UnityEngine.Object.Destroy(effect_spell.gameObject);
        }
        SpawnedEffect = null;
        PreviousSpawnedEffectArray.Clear();
        UpdateCastSpell();
    }
    void PlayerIsDead() {
        // The death sequence itself runs in PLAYER_MOVEMENT on the parent object.
        transform.parent.GetComponent<PLAYER_MOVEMENT>().StartDeathSequence();
    }
    void Start() {
        // Each sound instance is created once and reused; the typing, sliding and death handlers
        // start and stop it.
        PreparingSound = FMOD_StudioSystem.instance.GetEvent("event:/Sfx/Shots/ShotWait");
        SlidingSound = FMOD_StudioSystem.instance.GetEvent("event:/Sfx/PJ/Slide");
    }
    /// <summary>
    /// The charging effect either fades out, when the owner needs no hit (particles stop and the
    /// object is destroyed after 1 s), or is aimed at the owner and queued for LaunchSpell. In both
    /// cases the charge sound stops and SpawnedEffect is cleared, so the next word spawns a fresh
    /// effect.
    /// </summary>
    void TypingManager_OnWordCompleted(INTERACTABLE_TEXT owner) {
        if (SpawnedEffect != null) {
            if (!owner.ItMustReceiveHit) {
                SpawnedEffect.GetComponent<UnityEngine.ParticleSystem>().Stop(true);
                UnityEngine.Object.Destroy(SpawnedEffect.gameObject, 1f);
            } else {
                SpawnedEffect.Target = owner;
                PreviousSpawnedEffectArray.Enqueue(SpawnedEffect);
            }
        }
        if (PreparingSound != null) {
            PreparingSound.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        }
        SpawnedEffect = null;
        UpdateCastSpell();
    }
    void TypingManager_OnWritingModeChanged(bool it_can_write) {
        SwitchCombat(it_can_write);
        // Only entering writing mode with the instinct skill and a non-null interest list draws a
        // trail.
        if (it_can_write && GAMEOBJECT_MANAGER.SkillManager.HasInstinct() && PLAYER_INTEREST.PlayerInterestArray != null) {
            bool found_interest = false;
            int i = 0;
            // Sorts nearest first; the distance difference is cast to int, so 3.7 versus 3.2 gives
            // 0 and such interests compare equal.
            PLAYER_INTEREST.PlayerInterestArray.Sort((first, second) => {
                return (int)(UnityEngine.Vector3.Distance(first.transform.position, transform.position) - UnityEngine.Vector3.Distance(second.transform.position, transform.position));
            });
            // Walks the interests nearest first and stops after the first one that gets a trail.
            // Interests are skipped when they are locked behind an uncompleted dungeon,
            // unrevealed, inactive, or have no nav mesh point or path.
            while (i < PLAYER_INTEREST.PlayerInterestArray.Count && !found_interest) {
                if (PLAYER_INTEREST.PlayerInterestArray[i].RequiredDungeonCompletion != COMPLETABLE_DUNGEON.None && !GAMEOBJECT_MANAGER.ProfileManager.GetDungeonIsCompleted(PLAYER_INTEREST.PlayerInterestArray[i].RequiredDungeonCompletion)) {
                    i++;
                    continue;
                }
                UnityEngine.NavMeshPath path = new UnityEngine.NavMeshPath();
                UnityEngine.Color tint_color = new UnityEngine.Color(UnityEngine.Random.Range(0f, 1f), UnityEngine.Random.Range(0f, 1f), UnityEngine.Random.Range(0f, 1f), 1f);
                UnityEngine.NavMeshHit sample;
                INTERACTABLE_OBJECT interactable_object = PLAYER_INTEREST.PlayerInterestArray[i].GetComponent<INTERACTABLE_OBJECT>();
                if (interactable_object == null) {
                    UnityEngine.Debug.LogError("Player interest has no interactable object: " + PLAYER_INTEREST.PlayerInterestArray[i].name, interactable_object);
                } else if (interactable_object.ItIsRevealed && PLAYER_INTEREST.PlayerInterestArray[i].ItIsActive) {
                    // Snaps the interest's position onto the nav mesh within 10 units, using area
                    // mask 1.
                    if (UnityEngine.NavMesh.SamplePosition(PLAYER_INTEREST.PlayerInterestArray[i].transform.position, out sample, 10f, 1)) {
                        if (GAMEOBJECT_MANAGER.Player.GetComponent<UnityEngine.NavMeshAgent>().CalculatePath(sample.position, path)) {
                            UnityEngine.GameObject instinct_trail_object = (UnityEngine.GameObject) UnityEngine.Object.Instantiate(UnityEngine.Resources.Load("Prefabs/Text/WorldDirection"));
                            // The trail points are the player position, then the path corners,
                            // then the interest's own position rather than the sampled nav mesh
                            // point.
                            System.Collections.Generic.List<UnityEngine.Vector3> points_list = new System.Collections.Generic.List<UnityEngine.Vector3>(path.corners.Length);
                            instinct_trail_object.SetActive(true);
                            instinct_trail_object.transform.SetParent(GAMEOBJECT_MANAGER.RootObject.transform);
                            instinct_trail_object.transform.position = transform.position;
                            instinct_trail_object.transform.localRotation = UnityEngine.Quaternion.Euler(UnityEngine.Random.Range(0, 360), 0f, 0f);
                            points_list.Add(transform.position);
                            points_list.AddRange(path.corners);
                            points_list.Add(PLAYER_INTEREST.PlayerInterestArray[i].transform.position);
                            instinct_trail_object.GetComponent<PLAYER_INSTINCT_TRAIL>().Activate(points_list);
                            found_interest = true;
                        }
                    } else {
                        UnityEngine.Debug.Log("Could not find navmesh");
                    }
                }
                i++;
            }
        }
    }
    /// <summary>
    /// Keeps the charging effect in step with the typed text; nothing happens in menu mode.
    /// </summary>
    void TypingManager_OnWrittenWordChanged(string current_typing, int previous_length, INTERACTABLE_TEXT current_target) {
        if (GAMEOBJECT_MANAGER.GameController.GameIsInMenuMode) {
            return;
        }
        SwitchTyping(current_typing.Length > 0, current_target);
        // When no potential match is world text, any charging effect and its sound are stopped and
        // nothing new is spawned.
        if (!GAMEOBJECT_MANAGER.TypingManager.PotentialMatchContainsWorldText()) {
            if (SpawnedEffect != null) {
                if (PreparingSound != null) {
                    PreparingSound.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                }
                UnityEngine.Object.Destroy(SpawnedEffect.gameObject);
            }
            return;
        }
        // Typing the first character while an old effect still exists destroys that effect.
        if (current_typing.Length > 0 && previous_length == 0 && SpawnedEffect != null) {
            if (PreparingSound != null) {
                PreparingSound.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            }
            UnityEngine.Object.Destroy(SpawnedEffect.gameObject);
        }
        // Spawns an effect when text is present and nothing is charging. A null target, or one
        // that must be hit, loads a prepare effect whose resource name comes from GetMagicName;
        // any other target loads fx_prepare_none.
        if (current_typing.Length > 0 && SpawnedEffect == null) {
            FMOD.Studio.ATTRIBUTES_3D distance_attributes = new FMOD.Studio.ATTRIBUTES_3D();
            UnityEngine.GameObject preparing_effect;
            if (current_target == null || current_target.ItMustReceiveHit) {
                preparing_effect = UnityEngine.Object.Instantiate(UnityEngine.Resources.Load("Effects/fx_prepare_" + GAMEOBJECT_MANAGER.MagicManager.GetMagicName(MAGIC_TYPE.None))) as UnityEngine.GameObject;
            } else {
                preparing_effect = UnityEngine.Object.Instantiate(UnityEngine.Resources.Load("Effects/fx_prepare_none")) as UnityEngine.GameObject;
            }
            // Places the charge sound at the player, applies the profile's effect volume, then
            // starts it.
            if (PreparingSound != null) {
                distance_attributes.position.x = transform.position.x;
                distance_attributes.position.y = transform.position.y;
                distance_attributes.position.z = transform.position.z;
                PreparingSound.set3DAttributes(distance_attributes);
                PreparingSound.setVolume(GAMEOBJECT_MANAGER.ProfileManager.GetCurrentProfile().EffectVolume);
                PreparingSound.start();
            }
            SpawnedEffect = preparing_effect.GetComponent<EFFECT_SPELL>();
            // Parented to the player's parent with a fixed local offset; Update then moves it to
            // the hand midpoint every frame.
            SpawnedEffect.transform.parent = transform.parent;
            SpawnedEffect.transform.localPosition = new UnityEngine.Vector3(0.16f, 0.8f, 0.14f);
            UnityEngine.Light effect_light = SpawnedEffect.GetComponentInChildren<UnityEngine.Light>();
            if (effect_light != null) {
                effect_light.intensity = NextLightIntensity;
            }
        } else if (current_typing.Length == 0 && previous_length > 0 && SpawnedEffect != null) {
            if (PreparingSound != null) {
                PreparingSound.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            }
            UnityEngine.Object.Destroy(SpawnedEffect.gameObject);
        }
    }
    void Update() {
        UnityEngine.Vector3 hand_position = (BoneTable["left_hand"].position + BoneTable["right_hand"].position) / 2f;
        // While paused, each frame forces idle with zero speed and skips the rest, so the
        // half-turn timer does not advance.
        if (GAMEOBJECT_MANAGER.GameController != null && GAMEOBJECT_MANAGER.GameController.GameIsPaused) {
            SetBoolIdle(true);
            SetSpeed(0f);
            return;
        }
        UnityEngine.AnimatorStateInfo animation_status = PlayerAnimator.GetCurrentAnimatorStateInfo(0);
        UnityEngine.AnimatorStateInfo spell_animation_status = PlayerAnimator.GetCurrentAnimatorStateInfo(1);
        UnityEngine.AnimatorStateInfo lightning_animation_status = PlayerAnimator.GetCurrentAnimatorStateInfo(2);
        // Picks a new idle_index from 0 to 99 every frame, since the integer Range excludes its
        // maximum.
        PlayerAnimator.SetInteger("idle_index", UnityEngine.Random.Range(0, 100));
        if (GAMEOBJECT_MANAGER.GameController.GameIsInMenuMode) {
            return;
        }
        if (spell_animation_status.IsName("spell_lightning_cast") || spell_animation_status.IsName("spell_cast_anim")) {
            // Speeds up the layer 1 cast animations by 10% per queued effect: three queued effects
            // give speed 1.3.
            PlayerAnimator.speed = 1f + PreviousSpawnedEffectArray.Count / 10f;
        } else {
            PlayerAnimator.speed = 1f;
        }
        if (SpawnedEffect != null) {
            SpawnedEffect.transform.position = hand_position;
        }
        // Queued effects stay on the hands until LaunchSpell fires them.
        foreach (EFFECT_SPELL spawned_effect in PreviousSpawnedEffectArray) {
            if (spawned_effect != null) {
                spawned_effect.transform.position = hand_position;
            }
        }
        if (ItIsDoingHalfTurn) {
            HalfTurnTimer += UnityEngine.Time.deltaTime;
            if (HalfTurnTimer >= HalfTurnTime) {
                ItIsDoingHalfTurn = false;
            }
        }
        // Keeps the slide sound at the player's position and at the current effect volume while
        // sliding.
        if (SlidingSound != null && PlayerAnimator.GetBool("is_sliding")) {
            FMOD.Studio.ATTRIBUTES_3D distance_attributes = new FMOD.Studio.ATTRIBUTES_3D();
            distance_attributes.position.x = transform.position.x;
            distance_attributes.position.y = transform.position.y;
            distance_attributes.position.z = transform.position.z;
            SlidingSound.set3DAttributes(distance_attributes);
            SlidingSound.setVolume(GAMEOBJECT_MANAGER.ProfileManager.GetCurrentProfile().EffectVolume);
        }
    }
}
