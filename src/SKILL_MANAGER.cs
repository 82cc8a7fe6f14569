/*
 * Keeps the hero's skill levels, skill lock levels and unassigned skill points, reads per-level
 * skill values from an XML text resource, and stores its state through ES2. Awake allocates the
 * arrays and parses the XML, which fills the value tables, lock levels and localization strings,
 * then loads the save file or resets it. The getters index a value table by the current level,
 * clamp it to the last entry, and in arena mode most of them return the last entry. Update blends
 * the maximum speed toward a temporary limit or back from it. Level-ups spend points, raise
 * OnSkillLevelChanged, save, and check achievements.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class SKILL_MANAGER : MonoBehaviour, ISaveable
{
    public delegate void SkillLevelChangedHandler(LEVELABLE_ATTRIBUTE attribute, int new_value);

    /// <summary>
    /// Raised by LevelSkillUp and SetSkillLevel after the level array has been updated, so handlers
    /// read the new value through GetSkillLevel too.
    /// </summary>
    public event SkillLevelChangedHandler OnSkillLevelChanged;

    public delegate void SkillUnlockedHandler(LEVELABLE_ATTRIBUTE attribute);

    /// <summary>
    /// Raised by UnlockSkill only when the lock value actually changed to 0.
    /// </summary>
    public event SkillUnlockedHandler OnSkillUnlocked;

    /// <summary>
    /// Per attribute, the hero level the skill needs before it unlocks. A negative value keeps it
    /// locked at any hero level (see IsSkillLocked). Filled from "lock_level" XML nodes or from the
    /// save file.
    /// </summary>
    private int[] SkillLockLevelArray;
    /// <summary>
    /// Current level per attribute, indexed by (int)LEVELABLE_ATTRIBUTE. LEVELABLE_ATTRIBUTE.None
    /// is used as the attribute count when allocating.
    /// </summary>
    private int[] SkillLevelArray;

    /// <summary>
    /// Integer per-level tables. Each holds one entry per level node in its XML section, indexed by
    /// skill level.
    /// </summary>
    private int[] WindScaleLevelArray;
    private int[] LightningEnemyLimitLevelArray;
    private int[] KnowledgeLevelArray;
    private int[] InstinctLevelArray;
    private int[] KnockbackLevelArray;
    private int[] TeleportLevelArray;

    public string SaveFileName { get; private set; }

    public float LightningRange = 50f;

    public int SkillPointsGainedPerLevelCount = 2;

    public float SpeedLimitationTransitionTime = .5f;

    /// <summary>
    /// The limit in force before the most recent change. Update blends from it back to base speed
    /// once the limit is cleared to 0.
    /// </summary>
    private float PreviousTemporarySpeedLimitation;
    private float _TemporarySpeedLimitation;

    /// <summary>
    /// Recomputed on every unpaused frame in Update and read by GetMaximumSpeed.
    /// </summary>
    private float CurrentMaximumSpeed;

    /// <summary>
    /// Seconds since the temporary limit last changed. It drives the blend factor in Update.
    /// </summary>
    private float SpeedLimitationTimer;

    /// <summary>
    /// Per attribute, one localization string per level. ParseSkillLevel allocates each inner array
    /// on first use, sized to the full child count of the skill's XML node. The array is allocated
    /// only in Awake and is not reset on reload.
    /// </summary>
    private string[][] SkillLevelLocaArray;

    internal float EnemyKnockBackSpeed = 17f;
    internal float EnemyKnockBackTravelTime = .08f;

    /// <summary>
    /// A value of 0 or less means no limit is active.
    /// </summary>
    public float TemporarySpeedLimitation
    {
        get
        {
            return _TemporarySpeedLimitation;
        }
        set
        {
            // Only a real change records the old value and restarts the blend. Assigning the same
            // value again leaves an ongoing transition untouched.
            if (_TemporarySpeedLimitation != value)
            {
                PreviousTemporarySpeedLimitation = _TemporarySpeedLimitation;
                _TemporarySpeedLimitation = value;
                SpeedLimitationTimer = 0;
            }
        }
    }

    /// <summary>
    /// The level and lock arrays must exist before ParseSkillLevelInformationFile writes into them.
    /// The parse reads GameController.HeroLevelInformationFile, so GameController must already be
    /// reachable here.
    /// </summary>
    void Awake()
    {
        SkillLevelArray = new int[(int)LEVELABLE_ATTRIBUTE.None];
        SkillLockLevelArray = new int[(int)LEVELABLE_ATTRIBUTE.None];

        SkillLevelLocaArray = new string[(int)LEVELABLE_ATTRIBUTE.None][];

        ParseSkillLevelInformationFile();

        // When the profile changes, InitializeSave reloads this manager's state.
        GAMEOBJECT_MANAGER.ProfileManager.OnSaveProfileChanged += ProfileManager_OnSaveProfileChanged;
        InitializeSave();
    }

    public void InitializeSave()
    {
        SaveFileName = "skill_manager.bin";

        // If the file exists, Load replaces the level and lock arrays, while the value tables from
        // the earlier parse stay in place.
        if (ES2.Exists(SaveFileName))
        {
            this.Load();
        }
        else
        {
            // With no file, the state starts fresh: no points, all levels 0, and lock levels
            // re-read from the XML.
            UnassignedSkillPointCount = 0;

            SkillLevelArray = new int[(int)LEVELABLE_ATTRIBUTE.None];
            SkillLockLevelArray = new int[(int)LEVELABLE_ATTRIBUTE.None];
            ParseSkillLevelInformationFile();
        }
    }

    // Update is called once per frame
    void Update()
    {
        // While paused, the timer does not advance, so the speed blend freezes where it is.
        if (GAMEOBJECT_MANAGER.GameController != null && GAMEOBJECT_MANAGER.GameController.GameIsPaused == true)
            return;

        // At startup both limits are 0, so the else branch ramps the speed up from 0 to base speed
        // over SpeedLimitationTransitionTime.
        SpeedLimitationTimer += Time.deltaTime;

        if (TemporarySpeedLimitation > 0)
        {
            // Blends from base speed toward the limit. Example: transition 0.5, timer 0.25 gives t
            // = 0.5; with base 10 and limit 4 the result is 7. Once the timer passes the
            // transition time, t stays at 1.
            CurrentMaximumSpeed = Mathf.Lerp(GetUnchangedSpeed(), TemporarySpeedLimitation, Mathf.Min(1, SpeedLimitationTimer / SpeedLimitationTransitionTime));

            // The clamp stops a limit above base speed from raising the speed, and stops the speed
            // from reaching 0.
            CurrentMaximumSpeed = Mathf.Clamp(CurrentMaximumSpeed, .01f, GetUnchangedSpeed());
        }
        else
        {
            // Once the limit is cleared, blends from the previous limit back up to base speed over
            // the same transition time.
            CurrentMaximumSpeed = Mathf.Lerp(PreviousTemporarySpeedLimitation, GetUnchangedSpeed(), Mathf.Min(1, SpeedLimitationTimer / SpeedLimitationTransitionTime));
        }
    }

    /// <summary>
    /// A skill counts as maxed when its level equals GetMaximumLevel, which is its highest table
    /// index. The fight and speed checks cover fixed subsets. "all_upgrades" requires every
    /// attribute below None to be maxed.
    /// </summary>
    void CheckSkillAchievements()
    {
        bool all_upgrades = true;

        if (GetSkillLevel(LEVELABLE_ATTRIBUTE.Fire) == GetMaximumLevel(LEVELABLE_ATTRIBUTE.Fire)
            && GetSkillLevel(LEVELABLE_ATTRIBUTE.Ice) == GetMaximumLevel(LEVELABLE_ATTRIBUTE.Ice)
            && GetSkillLevel(LEVELABLE_ATTRIBUTE.Lightning) == GetMaximumLevel(LEVELABLE_ATTRIBUTE.Lightning)
            && GetSkillLevel(LEVELABLE_ATTRIBUTE.Wind) == GetMaximumLevel(LEVELABLE_ATTRIBUTE.Wind)
            && GetSkillLevel(LEVELABLE_ATTRIBUTE.Knockback) == GetMaximumLevel(LEVELABLE_ATTRIBUTE.Knockback)
            )
        {
            GAMEOBJECT_MANAGER.StatisticsManager.AddAchievement("all_fight_upgrades");
        }

        if (GetSkillLevel(LEVELABLE_ATTRIBUTE.Velocity) == GetMaximumLevel(LEVELABLE_ATTRIBUTE.Velocity) && GetSkillLevel(LEVELABLE_ATTRIBUTE.Agility) == GetMaximumLevel(LEVELABLE_ATTRIBUTE.Agility))
        {
            GAMEOBJECT_MANAGER.StatisticsManager.AddAchievement("all_speed_upgrades");
        }

        for(int skill = 0; skill < (int)LEVELABLE_ATTRIBUTE.None; skill++)
        {
            if(GetSkillLevel((LEVELABLE_ATTRIBUTE)skill) < GetMaximumLevel((LEVELABLE_ATTRIBUTE)skill))
            {
                all_upgrades = false;
                break;
            }
        }

        if(all_upgrades)
        {
            GAMEOBJECT_MANAGER.StatisticsManager.AddAchievement("all_upgrades");
        }
    }

    /// <summary>
    /// Subscribes to GameController events, so GameController must exist by Start.
    /// </summary>
    private void Start()
    {
        GAMEOBJECT_MANAGER.GameController.OnHeroLevelChanged += GameController_OnHeroLevelChanged;
        GAMEOBJECT_MANAGER.GameController.OnSceneLoaded += GameController_OnSceneLoaded;
    }

    /// <summary>
    /// A scene load clears any limit. If one was active, Update then blends back from it to base
    /// speed.
    /// </summary>
    private void GameController_OnSceneLoaded()
    {
        TemporarySpeedLimitation = 0;
    }

    /// <summary>
    /// Grants SkillPointsGainedPerLevelCount points per event, whatever new_level is, and saves
    /// right away.
    /// </summary>
    private void GameController_OnHeroLevelChanged(int new_level)
    {
        UnassignedSkillPointCount += SkillPointsGainedPerLevelCount;
        Save();
    }

    private void ProfileManager_OnSaveProfileChanged()
    {
        InitializeSave();
    }

    /// <summary>
    /// Base speed taken from the velocity table at the current level, clamped to the last entry.
    /// Unlike the other getters, it has no arena-mode override.
    /// </summary>
    private float GetUnchangedSpeed()
    {
        return VelocityLevelArray[Mathf.Min(SkillLevelArray[(int)LEVELABLE_ATTRIBUTE.Velocity], VelocityLevelArray.Length - 1)];
    }

    /// <summary>
    /// In arena mode the top entry is returned whatever the hero's level. Otherwise the level is
    /// clamped to the table's last index.
    /// </summary>
    public float GetAgility()
    {
        int cur_level = SkillLevelArray[(int)LEVELABLE_ATTRIBUTE.Agility];

        if (GAMEOBJECT_MANAGER.GameController.GameIsInArenaMode == true)
        {
            return AgilityLevelArray[AgilityLevelArray.Length - 1];
        }
        return AgilityLevelArray[Mathf.Min(cur_level, this.AgilityLevelArray.Length - 1)];
    }

    public float GetFireBurnTime()
    {
        if (GAMEOBJECT_MANAGER.GameController.GameIsInArenaMode == true)
        {
            return FireBurnTimeLevelArray[FireBurnTimeLevelArray.Length - 1];
        }
        return FireBurnTimeLevelArray[Mathf.Min(SkillLevelArray[(int)LEVELABLE_ATTRIBUTE.Fire], this.FireBurnTimeLevelArray.Length - 1)];
    }

    public float GetIceFreezingTime()
    {
        if (GAMEOBJECT_MANAGER.GameController.GameIsInArenaMode == true)
        {
            return IceStopingTimeLevelArray[IceStopingTimeLevelArray.Length - 1];
        }
        return IceStopingTimeLevelArray[Mathf.Min(SkillLevelArray[(int)LEVELABLE_ATTRIBUTE.Ice], this.IceStopingTimeLevelArray.Length - 1)];
    }

    public float GetIntensity()
    {
        int cur_level = SkillLevelArray[(int)LEVELABLE_ATTRIBUTE.Intensity];

        if (GAMEOBJECT_MANAGER.GameController.GameIsInArenaMode == true)
        {
            return IntensityLevelArray[IntensityLevelArray.Length - 1];
        }

        return IntensityLevelArray[Mathf.Min(cur_level, IntensityLevelArray.Length - 1)];
    }

    public int GetKnowledgeLevel()
    {
        if (GAMEOBJECT_MANAGER.GameController.GameIsInArenaMode == true)
        {
            return KnowledgeLevelArray[KnowledgeLevelArray.Length - 1];
        }
        return KnowledgeLevelArray[Mathf.Min(SkillLevelArray[(int)LEVELABLE_ATTRIBUTE.Knowledge], this.KnowledgeLevelArray.Length - 1)];
    }

    public int GetLightningJumpCount()
    {
        if (GAMEOBJECT_MANAGER.GameController.GameIsInArenaMode == true)
        {
            return LightningEnemyLimitLevelArray[LightningEnemyLimitLevelArray.Length - 1];
        }

        return LightningEnemyLimitLevelArray[Mathf.Min(SkillLevelArray[(int)LEVELABLE_ATTRIBUTE.Lightning], this.LightningEnemyLimitLevelArray.Length - 1)];
    }

    /// <summary>
    /// Returns the highest valid level index, which is table length minus one. Example: four level
    /// nodes give a table of length 4, so levels run 0 to 3 and the maximum is 3. A null table or
    /// an unknown attribute gives -1.
    /// </summary>
    public int GetMaximumLevel(LEVELABLE_ATTRIBUTE attribute)
    {
        int maximum = 0;

        switch (attribute)
        {
            case LEVELABLE_ATTRIBUTE.Velocity:
                if (this.VelocityLevelArray == null)
                {
                    maximum = 0;
                }
                else
                {
                    maximum = VelocityLevelArray.Length;
                }

                break;

            case LEVELABLE_ATTRIBUTE.Agility:
                if (this.AgilityLevelArray == null)
                {
                    maximum = 0;
                }
                else
                {
                    maximum = AgilityLevelArray.Length;
                }
                break;

            case LEVELABLE_ATTRIBUTE.Intensity:
                if (this.IntensityLevelArray == null)
                {
                    maximum = 0;
                }
                else
                {
                    maximum = IntensityLevelArray.Length;
                }
                break;

            case LEVELABLE_ATTRIBUTE.Precision:
                if (this.PrecisionLevelArray == null)
                {
                    maximum = 0;
                }
                else
                {
                    maximum = PrecisionLevelArray.Length;
                }
                break;

            case LEVELABLE_ATTRIBUTE.Fire:
                if (this.FireBurnTimeLevelArray == null)
                {
                    maximum = 0;
                }
                else
                {
                    maximum = FireBurnTimeLevelArray.Length;
                }
                break;

            case LEVELABLE_ATTRIBUTE.Ice:
                if (this.IceStopingTimeLevelArray == null)
                {
                    maximum = 0;
                }
                else
                {
                    maximum = IceStopingTimeLevelArray.Length;
                }
                break;

            case LEVELABLE_ATTRIBUTE.Lightning:
                if (this.LightningEnemyLimitLevelArray == null)
                {
                    maximum = 0;
                }
                else
                {
                    maximum = LightningEnemyLimitLevelArray.Length;
                }
                break;

            case LEVELABLE_ATTRIBUTE.Wind:
                if (this.WindScaleLevelArray == null)
                {
                    maximum = 0;
                }
                else
                {
                    maximum = WindScaleLevelArray.Length;
                }
                break;

            case LEVELABLE_ATTRIBUTE.Knowledge:
                if (this.KnowledgeLevelArray == null)
                {
                    maximum = 0;
                }
                else
                {
                    maximum = KnowledgeLevelArray.Length;
                }
                break;

            case LEVELABLE_ATTRIBUTE.Instinct:
                if (this.InstinctLevelArray == null)
                {
                    maximum = 0;
                }
                else
                {
                    maximum = InstinctLevelArray.Length;
                }
                break;

            case LEVELABLE_ATTRIBUTE.Knockback:
                if (this.KnockbackLevelArray == null)
                {
                    maximum = 0;
                }
                else
                {
                    maximum = KnockbackLevelArray.Length;
                }
                break;

            case LEVELABLE_ATTRIBUTE.Teleport:
                if (this.TeleportLevelArray == null)
                {
                    maximum = 0;
                }
                else
                {
                    maximum = TeleportLevelArray.Length;
                }
                break;

            default:
                Debug.LogWarning("Maximum level for " + attribute + " could not be calculated");
                maximum = 0;
                break;
        }

        return maximum - 1;
    }

    /// <summary>
    /// Sprinting multiplies the blended speed by the agility factor, then caps it at any active
    /// limit. Example: current 6 and agility 1.5 give 9, and a limit of 7 lowers that to 7. Walking
    /// returns the blended speed unchanged, since Update already applied the limit.
    /// </summary>
    public float GetMaximumSpeed(bool it_is_sprinting)
    {
        if (it_is_sprinting == true)
        {
            float return_speed = CurrentMaximumSpeed;

            return_speed *= GetAgility();

            if (TemporarySpeedLimitation > 0)
            {
                return_speed = Mathf.Min(return_speed, TemporarySpeedLimitation);
            }

            return return_speed;
        }

        return CurrentMaximumSpeed;
    }

    public float GetPrecision()
    {
        // The only value getter that checks for a missing table. It returns 0 when the precision
        // table was never parsed.
        if (this.PrecisionLevelArray == null)
        {
            return 0;
        }

        if (GAMEOBJECT_MANAGER.GameController.GameIsInArenaMode == true)
        {
            return PrecisionLevelArray[PrecisionLevelArray.Length - 1];
        }

        return PrecisionLevelArray[Mathf.Min(SkillLevelArray[(int)LEVELABLE_ATTRIBUTE.Precision], this.PrecisionLevelArray.Length - 1)];
    }

    /// <summary>
    /// Returns the localization string for the skill's current level, or null when its XML section
    /// had no "loca" nodes. Loca and value indices match because ParseSkillLevel fills both with
    /// the same index.
    /// </summary>
    public string GetSkillDescriptionLocalization(LEVELABLE_ATTRIBUTE skill)
    {
        if (SkillLevelLocaArray[(int)skill] == null)
            return null;

        return SkillLevelLocaArray[(int)skill][SkillLevelArray[(int)skill]];
    }

    public int GetSkillLevel(LEVELABLE_ATTRIBUTE attribute)
    {
        return SkillLevelArray[(int)attribute];
    }

    public int GetUnassignedSkillPointCount()
    {
        return UnassignedSkillPointCount;
    }

    public float GetWindScale()
    {
        if (GAMEOBJECT_MANAGER.GameController.GameIsInArenaMode == true)
        {
            return WindScaleLevelArray[WindScaleLevelArray.Length - 1];
        }

        return WindScaleLevelArray[Mathf.Min(SkillLevelArray[(int)LEVELABLE_ATTRIBUTE.Wind], this.WindScaleLevelArray.Length - 1)];
    }

    /// <summary>
    /// No arena-mode override here. The skill counts as present when the table entry at the clamped
    /// level is above 0.
    /// </summary>
    public bool HasInstinct()
    {
        int cur_level = SkillLevelArray[(int)LEVELABLE_ATTRIBUTE.Instinct];

        int result = InstinctLevelArray[Mathf.Min(cur_level, InstinctLevelArray.Length - 1)];
        return result > 0;
    }

    public bool HasKnockback()
    {
        int cur_level = SkillLevelArray[(int)LEVELABLE_ATTRIBUTE.Knockback];

        // In arena mode the top table entry decides, whatever the current level.
        if (GAMEOBJECT_MANAGER.GameController.GameIsInArenaMode == true)
        {

            return KnockbackLevelArray[KnockbackLevelArray.Length - 1] > 0;

        }

        int result = KnockbackLevelArray[Mathf.Min(cur_level, KnockbackLevelArray.Length - 1)];
        return result > 0;
    }

    /// <summary>
    /// Like HasInstinct, this ignores arena mode and tests the clamped table entry for a value
    /// above 0.
    /// </summary>
    public bool HasTeleport()
    {
        int cur_level = SkillLevelArray[(int)LEVELABLE_ATTRIBUTE.Teleport];

        int result = TeleportLevelArray[Mathf.Min(cur_level, TeleportLevelArray.Length - 1)];
        return result > 0;
    }

    public bool IsSkillLocked(LEVELABLE_ATTRIBUTE attribute)
    {
        return IsSkillLocked((int)attribute);
    }

    /// <summary>
    /// A negative lock value is permanent until UnlockSkill runs. Otherwise the skill stays locked
    /// while its lock level is above the hero level. Example: lock 5 with hero level 3 is locked;
    /// at level 5 it is not.
    /// </summary>
    public bool IsSkillLocked(int attribute)
    {
        if (SkillLockLevelArray[attribute] < 0)
            return true;

        return SkillLockLevelArray[attribute] > GAMEOBJECT_MANAGER.GameController.GetHeroLevel();
    }

    public void LevelSkillUp(int attribute_leveled, bool bypass_skill_check = false)
    {
        LevelSkillUp((LEVELABLE_ATTRIBUTE)attribute_leveled, bypass_skill_check);
    }

    /// <summary>
    /// The cap is checked before any point is spent, so a maxed skill costs nothing. With
    /// bypass_skill_check set, no point is needed or spent. Lock state is not checked here.
    /// Example: level 2, maximum 3 and 1 point give level 3 with 0 points left.
    /// </summary>
    public void LevelSkillUp(LEVELABLE_ATTRIBUTE attribute_leveled, bool bypass_skill_check = false)
    {
        if (SkillLevelArray[(int)attribute_leveled] >= GetMaximumLevel(attribute_leveled))
            return;

        if (bypass_skill_check == false)
        {
            if (GetUnassignedSkillPointCount() <= 0)
                return;

            UnassignedSkillPointCount--;
        }

        SkillLevelArray[(int)attribute_leveled]++;

        if (OnSkillLevelChanged != null)
            OnSkillLevelChanged(attribute_leveled, SkillLevelArray[(int)attribute_leveled]);

        Save();

        CheckSkillAchievements();
    }

    /// <summary>
    /// Handles a save file that has no "version" tag. Points are rebuilt as hero level times 2,
    /// levels restart at 0, and lock levels come from the XML. Then the saved booleans override the
    /// four elemental skills: locked becomes -1 and unlocked becomes 0. The closing Save writes the
    /// version tag, so later loads of that file take the normal path.
    /// </summary>
    private void LoadPreviousVersion()
    {
        UnassignedSkillPointCount = GAMEOBJECT_MANAGER.GameController.GetHeroLevel() * 2;

        SkillLevelArray = new int[(int)LEVELABLE_ATTRIBUTE.None];
        SkillLockLevelArray = new int[(int)LEVELABLE_ATTRIBUTE.None];
        this.ParseSkillLevelInformationFile();

        bool[] skill_is_locked_array = ES2.LoadArray<bool>(SaveFileName + "?tag=SkillIsLockedArray");

        SkillLockLevelArray[(int)LEVELABLE_ATTRIBUTE.Fire] = skill_is_locked_array[(int)LEVELABLE_ATTRIBUTE.Fire] ? -1 : 0;
        SkillLockLevelArray[(int)LEVELABLE_ATTRIBUTE.Ice] = skill_is_locked_array[(int)LEVELABLE_ATTRIBUTE.Ice] ? -1 : 0;
        SkillLockLevelArray[(int)LEVELABLE_ATTRIBUTE.Lightning] = skill_is_locked_array[(int)LEVELABLE_ATTRIBUTE.Lightning] ? -1 : 0;
        SkillLockLevelArray[(int)LEVELABLE_ATTRIBUTE.Wind] = skill_is_locked_array[(int)LEVELABLE_ATTRIBUTE.Wind] ? -1 : 0;

        Save();
    }

    /// <summary>
    /// The tag list decides which loader runs. In the normal path the loaded arrays replace the
    /// current ones, so their lengths are whatever was saved.
    /// </summary>
    public void Load()
    {
        List<string> tags = new List<string>();
        tags.AddRange(ES2.GetTags(this.SaveFileName));

        if (tags.Contains("version") == false)
        {
            LoadPreviousVersion();
            return;
        }

        SkillLevelArray = ES2.LoadArray<int>(SaveFileName + "?tag=SkillLevelArray"); ;
        SkillLockLevelArray = ES2.LoadArray<int>(SaveFileName + "?tag=SkillLockLevelArray");
        UnassignedSkillPointCount = ES2.Load<int>(SaveFileName + "?tag=UnassignedSkillPointCount");
    }

    /// <summary>
    /// Levels and locks go to 0, then the reparse restores lock levels from the XML. The unassigned
    /// point count is left as it is.
    /// </summary>
    public void ResetSkills()
    {
        SkillLevelArray = new int[(int)LEVELABLE_ATTRIBUTE.None];
        SkillLockLevelArray = new int[(int)LEVELABLE_ATTRIBUTE.None];

        for (int i = 0; i < (int)LEVELABLE_ATTRIBUTE.None; i++)
        {
            SkillLevelArray[i] = 0;
            SkillLockLevelArray[i] = 0;
        }

        ParseSkillLevelInformationFile();
        Save();
    }

    /// <summary>
    /// Writes the point count, both arrays and a version tag to the same file. It then also calls
    /// GameController.Save, so every skill change saves the game state as well.
    /// </summary>
    public void Save()
    {
        ES2Writer writer = ES2Writer.Create(this.SaveFileName);
        writer.Write(UnassignedSkillPointCount, "UnassignedSkillPointCount");
        writer.Write(SkillLevelArray, "SkillLevelArray");
        writer.Write(SkillLockLevelArray, "SkillLockLevelArray");

        writer.Write("0.4.0", "version");

        writer.Save();
        GAMEOBJECT_MANAGER.GameController.Save();
    }

    /// <summary>
    /// new_level is stored as given, with no range check. One point is spent however many levels it
    /// moves. Unlike LevelSkillUp, no achievement check follows.
    /// </summary>
    public void SetSkillLevel(LEVELABLE_ATTRIBUTE attribute_leveled, int new_level, bool bypass_skill_check = false)
    {
        if (bypass_skill_check == false)
        {
            if (GetUnassignedSkillPointCount() <= 0)
                return;

            UnassignedSkillPointCount--;
        }

        SkillLevelArray[(int)attribute_leveled] = new_level;

        if (OnSkillLevelChanged != null)
            OnSkillLevelChanged(attribute_leveled, SkillLevelArray[(int)attribute_leveled]);

        Save();
    }

    /// <summary>
    /// Setting the lock to 0 makes IsSkillLocked false at any non-negative hero level. The event
    /// fires only on a real change, but the state is saved either way.
    /// </summary>
    public void UnlockSkill(LEVELABLE_ATTRIBUTE attribute)
    {
        if (SkillLockLevelArray[(int)attribute] != 0)
        {
            SkillLockLevelArray[(int)attribute] = 0;

            if (OnSkillUnlocked != null)
                OnSkillUnlocked(attribute);
        }

        Save();
    }

    /// <summary>
    /// Returns a fixed display name per attribute. None and any unlisted value fall through to the
    /// error string.
    /// </summary>
    public static string GetLevelableAttributeName(LEVELABLE_ATTRIBUTE attribute)
    {
        switch (attribute)
        {
            case LEVELABLE_ATTRIBUTE.Velocity:
                return "Velocity";

            case LEVELABLE_ATTRIBUTE.Agility:
                return "Agility";

            case LEVELABLE_ATTRIBUTE.Intensity:
                return "Intensity";

            case LEVELABLE_ATTRIBUTE.Precision:
                return "Precision";

            case LEVELABLE_ATTRIBUTE.Fire:
                return "Fire";

            case LEVELABLE_ATTRIBUTE.Ice:
                return "Ice";

            case LEVELABLE_ATTRIBUTE.Lightning:
                return "Lightning";

            case LEVELABLE_ATTRIBUTE.Wind:
                return "Wind";

            case LEVELABLE_ATTRIBUTE.Knowledge:
                return "Knowledge";

            case LEVELABLE_ATTRIBUTE.Instinct:
                return "Instinct";

            case LEVELABLE_ATTRIBUTE.Knockback:
                return "Knockback";

            case LEVELABLE_ATTRIBUTE.Teleport:
                return "Teleport";
        }

        return "LEVELABLE_ATTRIBUTE NAME_ERROR";
    }

    /// <summary>
    /// Float per-level tables, filled by ParseSkillLevel and indexed by skill level.
    /// </summary>
    private float[] VelocityLevelArray;
    private float[] AgilityLevelArray;
    private float[] PrecisionLevelArray;
    private float[] IntensityLevelArray;
    private float[] FireBurnTimeLevelArray;
    private float[] IceStopingTimeLevelArray;

    /// <summary>
    /// Raised by hero level-ups, lowered by LevelSkillUp and SetSkillLevel, and persisted by Save.
    /// </summary>
    private int UnassignedSkillPointCount;

    /// <summary>
    /// Loads the hero information TextAsset from Resources under "TextAsset/" and parses it. Each
    /// skill reads its own named child node, which must be present. Every call resets all current
    /// levels to 0 and rebuilds all value tables. Lock levels are overwritten only for skills whose
    /// section has a "lock_level" node.
    /// </summary>
    private void ParseSkillLevelInformationFile()
    {
        TextAsset hero_information_file = Resources.Load<TextAsset>("TextAsset/" + GAMEOBJECT_MANAGER.GameController.HeroLevelInformationFile);

        XML_NODE hero_information_root_node = XML_PARSER.Parse(hero_information_file.text);

        XML_NODE velocity_parse_node = hero_information_root_node.GetChildNodeByName("velocity");

        XML_NODE agility_parse_node = hero_information_root_node.GetChildNodeByName("agility");
        XML_NODE intensity_parse_node = hero_information_root_node.GetChildNodeByName("intensity");
        XML_NODE precision_parse_node = hero_information_root_node.GetChildNodeByName("precision");
        XML_NODE fire_parse_node = hero_information_root_node.GetChildNodeByName("fire");
        XML_NODE lightning_parse_node = hero_information_root_node.GetChildNodeByName("lightning");
        XML_NODE ice_parse_node = hero_information_root_node.GetChildNodeByName("ice");
        XML_NODE wind_parse_node = hero_information_root_node.GetChildNodeByName("wind");
        XML_NODE knowledge_parse_node = hero_information_root_node.GetChildNodeByName("knowledge");
        XML_NODE instinct_parse_node = hero_information_root_node.GetChildNodeByName("instinct");
        XML_NODE knockback_parse_node = hero_information_root_node.GetChildNodeByName("knockback");
        XML_NODE teleport_parse_node = hero_information_root_node.GetChildNodeByName("teleport");


        // Callers that need saved levels must run Load after this, as InitializeSave does through
        // Awake.
        for (int i = 0; i < (int)LEVELABLE_ATTRIBUTE.None; i++)
        {
            SkillLevelArray[i] = 0;
        }

        ParseSkillLevel<float>(ref VelocityLevelArray, (int)LEVELABLE_ATTRIBUTE.Velocity, velocity_parse_node);
        ParseSkillLevel<float>(ref AgilityLevelArray, (int)LEVELABLE_ATTRIBUTE.Agility, agility_parse_node);
        ParseSkillLevel<float>(ref IntensityLevelArray, (int)LEVELABLE_ATTRIBUTE.Intensity, intensity_parse_node);
        ParseSkillLevel<float>(ref PrecisionLevelArray, (int)LEVELABLE_ATTRIBUTE.Precision, precision_parse_node);

        ParseSkillLevel<float>(ref FireBurnTimeLevelArray, (int)LEVELABLE_ATTRIBUTE.Fire, fire_parse_node);
        ParseSkillLevel<float>(ref IceStopingTimeLevelArray, (int)LEVELABLE_ATTRIBUTE.Ice, ice_parse_node);

        ParseSkillLevel<int>(ref WindScaleLevelArray, (int)LEVELABLE_ATTRIBUTE.Wind, wind_parse_node);
        ParseSkillLevel<int>(ref LightningEnemyLimitLevelArray, (int)LEVELABLE_ATTRIBUTE.Lightning, lightning_parse_node);

        ParseSkillLevel<int>(ref KnowledgeLevelArray, (int)LEVELABLE_ATTRIBUTE.Knowledge, knowledge_parse_node);

        ParseSkillLevel<int>(ref InstinctLevelArray, (int)LEVELABLE_ATTRIBUTE.Instinct, instinct_parse_node);

        ParseSkillLevel<int>(ref KnockbackLevelArray, (int)LEVELABLE_ATTRIBUTE.Knockback, knockback_parse_node);
        ParseSkillLevel<int>(ref TeleportLevelArray, (int)LEVELABLE_ATTRIBUTE.Teleport, teleport_parse_node);
    }

    /// <summary>
    /// The table is sized one less than the child count, leaving out the single "lock_level" child.
    /// Example: children lock_level, L0, L1 and L2 give a table of length 3. Each other child is
    /// one level: its own Value is parsed as the number, and a "loca" child gives the level's text.
    /// </summary>
    private void ParseSkillLevel<T>(ref T[] skill_level_array, int skill_enum_value, XML_NODE parse_node)
    {
        skill_level_array = new T[parse_node.GetChildTable().Count - 1];

        int index = 0;
        foreach (XML_NODE level_node in parse_node.GetChildTable())
        {
            if (level_node.Name == "lock_level")
            {
                // Stored as given, so a negative value in the XML makes the skill locked until
                // UnlockSkill.
                SkillLockLevelArray[skill_enum_value] = int.Parse(level_node.Value);
                continue;
            }

            foreach (XML_NODE inner_level_node in level_node.GetChildTable())
            {
                if (inner_level_node.Name == "loca")
                {
                    if (SkillLevelLocaArray[skill_enum_value] == null)
                    {
                        SkillLevelLocaArray[skill_enum_value] = new string[parse_node.GetChildTable().Count];
                    }

                    SkillLevelLocaArray[skill_enum_value][index] = inner_level_node.Value;
                }
            }

            // A runtime type check picks the parser. Floats use the invariant culture, so "0.5"
            // parses the same on any locale. int.Parse uses the current culture.
            if (skill_level_array is float[])
            {
                float[] skill_level_array_w_float = skill_level_array as float[];
                skill_level_array_w_float[index] = float.Parse(level_node.Value, System.Globalization.CultureInfo.InvariantCulture);
            }
            else if (skill_level_array is int[])
            {
                int[] skill_level_array_w_int = skill_level_array as int[];
                skill_level_array_w_int[index] = int.Parse(level_node.Value);
            }
            else
            {
                Debug.LogError("unexpected type");
            }

            // Only level nodes advance the index, which keeps the value table and localization
            // entries on the same level index.
            index++;
        }
    }
}
