/*
 * Maintains a difficulty level that scales combat event timing, combat sequence timing and enemy
 * speed. In story play with adaptive difficulty on, the level rises with won combats, defeated
 * arena enemies and error-free typing streaks, and falls on deaths and repeated mistypes; it is
 * clamped and saved on every change. With adaptive difficulty off, the profile's preset fixes the
 * level. In arena mode a separate level grows with time and feeds the three scaling getters
 * instead, and each getter also pushes its result to an on-screen plot that Start creates.
 */
using UnityEngine;

public class DIFFICULTY_MANAGER : MonoBehaviour, ISaveable
{
	public float CombatEventScaling = 1.5f;
	public float CombatSequenceScaling = 2;
	public float CombatEnemySpeedScaling = 0.75f;
	
	/// <summary>
	/// Positive levels are multiplied by typing speed and this value; negative levels use
	/// NegativeDifficultyInfluence with no speed term.
	/// </summary>
	public float PositiveDifficultyInfluence = 0.005f;
	public float NegativeDifficultyInfluence = 0.0005f;
	
	[Header("in point/second")]
	public float ArenaDifficultyIncreaseSpeed = 2;
	
	public float DifficultyMaximum = 100;
	public float DifficultyMinimum = -80;

	public float NormalDifficultyValue = 0;
	
	public float SetbackDeath = 5;
	public float SetbackMissKey = 1;
	public float GainNoMissStreak = 1;
	
	public float GainForCombat = 5;
	public float GainForFreeEnemy = 1;
	
	public float NoMissStreakRequired = 25;
	
	public float EasyDifficultyValue = -10;
	public float HardDifficultyValue = 20;
	
	/// <summary>
	/// Counts typed characters and completed words since the last mistype; reaching
	/// NoMissStreakRequired adds GainNoMissStreak and restarts the count at 0.
	/// </summary>
	int NoMissStreak = 0;
	
	[SerializeField]
	string _SaveFileName;
	[SerializeField]
	float _CurrentDifficultyLevel;

	/// <summary>
	/// Grows by ArenaDifficultyIncreaseSpeed per unpaused second in Update and is never saved.
	/// </summary>
	private float ArenaDifficultyLevel;
	
	/// <summary>
	/// Counts mistypes toward the next SetbackMissKey penalty, which is applied after every 10.
	/// </summary>
	int MissedKey;
	
	#region events
	public event DifficultyLevelChangedHandler OnDifficultyLevelChanged;
	#endregion
	#region public methods
	public float GetCombatEventTimeScaling()
	{
		float ret_value;
		
		if (!GAMEOBJECT_MANAGER.GameController.GameIsInArenaMode)
		{
			if (GAMEOBJECT_MANAGER.ProfileManager.GetCurrentProfile().AdaptiveDifficultyEnabled)
			{
				if (CurrentDifficultyLevel >= 0)
				{
					// Example with the defaults: level 10 at 40 words per minute gives 1 + 1.5 *
					// 10 * 40 * 0.005 = 4.
					ret_value = 1 + (CombatEventScaling * CurrentDifficultyLevel * GAMEOBJECT_MANAGER.StatisticsManager.GetWordsPerMinute() * PositiveDifficultyInfluence);
				}
				else
				{
					// Below zero, level -80 gives 1 + 1.5 * -80 * 0.0005 = 0.94; the floor keeps
					// the factor at 0.15 or above.
					ret_value = Mathf.Max(1 + (CombatEventScaling * CurrentDifficultyLevel * NegativeDifficultyInfluence), 0.15f);
				}
			}
			else
			{
				ret_value = 1;
			}
		}
		else
		{
			// Arena mode ignores the profile settings and the saved level.
			ret_value = 1 + (CombatEventScaling * ArenaDifficultyLevel * GAMEOBJECT_MANAGER.StatisticsManager.GetWordsPerMinute() * PositiveDifficultyInfluence);
		}
		PlotManager.Instance.PlotAdd("Event Factor", ret_value);
		return ret_value;
	}
	public float GetCombatSequenceTimeScaling()
	{
		float ret_value;
		
		if (!GAMEOBJECT_MANAGER.GameController.GameIsInArenaMode)
		{
			if (GAMEOBJECT_MANAGER.ProfileManager.GetCurrentProfile().AdaptiveDifficultyEnabled)
			{
				if (CurrentDifficultyLevel >= 0)
				{
					ret_value = 1 + (CombatSequenceScaling * CurrentDifficultyLevel * GAMEOBJECT_MANAGER.StatisticsManager.GetWordsPerMinute() * PositiveDifficultyInfluence);
				}
				else
				{
					// Has the same shape as the event factor, with its own floor of 0.3.
					ret_value = Mathf.Max(1 + (CombatSequenceScaling * CurrentDifficultyLevel * NegativeDifficultyInfluence), 0.3f);
				}
			}
			else
			{
				ret_value = 1;
			}
		}
		else
		{
			ret_value = 1 + (CombatSequenceScaling * ArenaDifficultyLevel * GAMEOBJECT_MANAGER.StatisticsManager.GetWordsPerMinute() * PositiveDifficultyInfluence);
		}
		PlotManager.Instance.PlotAdd("Sequence Factor", ret_value);
		return ret_value;
	}
	public float GetEnemySpeedScaling()
	{
		float ret_value;
		
		if (!GAMEOBJECT_MANAGER.GameController.GameIsInArenaMode)
		{
			if (GAMEOBJECT_MANAGER.ProfileManager.GetCurrentProfile().AdaptiveDifficultyEnabled)
			{
				if (CurrentDifficultyLevel >= 0)
				{
					// Capped at 1.4 here and at 1.33 in arena mode, and floored at 0.6 below zero.
					ret_value = Mathf.Min(1 + (CombatEnemySpeedScaling * CurrentDifficultyLevel * GAMEOBJECT_MANAGER.StatisticsManager.GetWordsPerMinute() * PositiveDifficultyInfluence), 1.4f);
				}
				else
				{
					ret_value = Mathf.Max(1 + (CombatEnemySpeedScaling * CurrentDifficultyLevel * NegativeDifficultyInfluence), 0.6f);
				}
			}
			else
			{
				ret_value = 1;
			}
		}
		else
		{
			ret_value = Mathf.Min(1 + (CombatEnemySpeedScaling * ArenaDifficultyLevel * GAMEOBJECT_MANAGER.StatisticsManager.GetWordsPerMinute() * PositiveDifficultyInfluence), 1.33f);
		}
		PlotManager.Instance.PlotAdd("Enemy Factor", ret_value);
		return ret_value;
	}

	public void InitializeSave()
	{
		SaveFileName = "difficulty_manager.bin";
		if (ES2.Exists(SaveFileName))
		{
			Load();	
		}
		else
		{
			//First initialisation
			_CurrentDifficultyLevel = 0;
		}		
	}
	
	
	public void Load()
	{
		// Prefers the float tag that Save writes; otherwise it reads an int under the other tag
		// and widens it to float. If neither tag exists, the level keeps its current value.
		if (ES2.Exists(SaveFileName + "?tag=CurrentDifficultyLevel_float"))
		{
			_CurrentDifficultyLevel = ES2.Load<float>(SaveFileName + "?tag=CurrentDifficultyLevel_float");
		}
		else if(ES2.Exists(SaveFileName + "?tag=CurrentDifficultyLevel"))
		{
			_CurrentDifficultyLevel = ES2.Load<int>(SaveFileName + "?tag=CurrentDifficultyLevel");
		}
	}
	
	public void Save()
	{
		ES2.Save(_CurrentDifficultyLevel, SaveFileName + "?tag=CurrentDifficultyLevel_float");
	}
	#endregion

	#region properties
	public string SaveFileName { get { return _SaveFileName; }
		private set { _SaveFileName = value; }
	}
	internal float CurrentDifficultyLevel { 
		get
		{
			// With adaptive difficulty off, the stored level is ignored and the preset maps to a
			// fixed value: Easy -10, Medium 0, Hard 20 by default, and any other preset gives 0.
			if (GAMEOBJECT_MANAGER.ProfileManager.GetCurrentProfile().AdaptiveDifficultyEnabled)
			{
				return _CurrentDifficultyLevel;
			}
			else
			{
				float return_value = 0;
				switch(GAMEOBJECT_MANAGER.ProfileManager.GetCurrentProfile().DifficultyPreset)
				{
				case DIFFICULTY_PRESET.Easy:
					return_value = EasyDifficultyValue;
					break;
				case DIFFICULTY_PRESET.Medium:
					return_value = NormalDifficultyValue;
					break;
				case DIFFICULTY_PRESET.Hard:
					return_value = HardDifficultyValue;
					break;
				}
				return return_value;
			}
		}
		set
		{
			// Writes are dropped in arena mode or when adaptive difficulty is off, so the event
			// handlers below change nothing there.
			if (!GAMEOBJECT_MANAGER.GameController.GameIsInArenaMode && GAMEOBJECT_MANAGER.ProfileManager.GetCurrentProfile().AdaptiveDifficultyEnabled)
			{
				_CurrentDifficultyLevel = value;
				// Example: 98 plus GainForCombat 5 is stored as 100, the maximum.
				_CurrentDifficultyLevel = Mathf.Clamp(value, DifficultyMinimum, DifficultyMaximum);

				
				if (OnDifficultyLevelChanged != null)
				{
					OnDifficultyLevelChanged(_CurrentDifficultyLevel);
				}
				if (PlotManager.Instance != null)
				{
					PlotManager.Instance.PlotAdd("Difficulty", _CurrentDifficultyLevel);
				}
				// Every accepted change is written to disk at once, including each streak or
				// mistype adjustment.
				Save();
			}
		}
	}
	#endregion
	
	#region unity methods
	void Awake()
	{
		// Outside play mode no profile subscription or save loading happens.
		if (!Application.isPlaying)
		{
			return;
		}
		GAMEOBJECT_MANAGER.ProfileManager.OnSaveProfileChanged += ProfileManager_OnSaveProfileChanged;
		
		InitializeSave();
	}

	void ProfileManager_OnSaveProfileChanged ()
	{
		InitializeSave();
	}
	void COMBAT_ARENA_OnEnemyDefeated ()
	{
		CurrentDifficultyLevel += GainForFreeEnemy;
	}

	void COMBAT_TRIGGER_OnCombatWon ()
	{
		CurrentDifficultyLevel += GainForCombat;
	}

	void DIFFICULTY_MANAGER_OnPlayerDeath ()
	{
		CurrentDifficultyLevel -= SetbackDeath;
	}
	void Start()
	{
		GAMEOBJECT_MANAGER.Player.GetComponent<PLAYER_MOVEMENT>().OnPlayerDeath += DIFFICULTY_MANAGER_OnPlayerDeath;
		COMBAT_TRIGGER.OnCombatWon += COMBAT_TRIGGER_OnCombatWon;
		COMBAT_ARENA.OnEnemyDefeated += COMBAT_ARENA_OnEnemyDefeated;
		GAMEOBJECT_MANAGER.TypingManager.OnWrittenWordChanged += TypingManager_OnWrittenWordChanged;
		GAMEOBJECT_MANAGER.TypingManager.OnWordCompleted += TypingManager_OnWordCompleted;
		GAMEOBJECT_MANAGER.TypingManager.OnMisType += TypingManager_OnMisType;
		
		PlotManager.Instance.PlotCreate("Difficulty", new Vector2(100,15), -100,100, Color.red, new Vector2(0,100));
		PlotManager.Instance.PlotCreate("ArenaDifficulty", new Vector2(100,15), 0,1000, Color.red, new Vector2(0,450));
		PlotManager.Instance.PlotCreate("Event Factor", new Vector2(100,15), 0,4, Color.green, new Vector2(0,300));
		PlotManager.Instance.PlotCreate("Sequence Factor", new Vector2(100,15), 0,4, Color.green, new Vector2(0,350));
		PlotManager.Instance.PlotCreate("Enemy Factor", new Vector2(100,15), 0,4, Color.green, new Vector2(0,400));
	}

	void TypingManager_OnMisType ()
	{
		MissedKey++;
		// Any mistype breaks the no-miss streak, even when it does not yet reach the 10 needed for
		// a setback.
		NoMissStreak = 0;
		if (MissedKey >= 10)
		{
			CurrentDifficultyLevel -= SetbackMissKey;
			MissedKey = 0;
		}
	}

	void TypingManager_OnWordCompleted (INTERACTABLE_TEXT owner_of_word)
	{
		// Words on UI text do not count toward the streak, and neither do characters typed at UI
		// targets in the next handler.
		if (owner_of_word.IsUI())
			return;
		
		NoMissStreak++;
		if (NoMissStreak >= NoMissStreakRequired)
		{
			CurrentDifficultyLevel += GainNoMissStreak;
			NoMissStreak = 0;
		}
	}

	void TypingManager_OnWrittenWordChanged(string current_typing, int previous_length, INTERACTABLE_TEXT current_target)
	{
		if (current_target == null || current_target.IsUI())
			return;

		// Only a growing input counts, so deletions do not extend the streak. Both characters and
		// completed words add to the same counter, so with the default of 25, any mix of 25 of
		// them without a mistype adds 1.
		if (current_typing.Length > previous_length)
		{
			NoMissStreak++;
			if (NoMissStreak >= NoMissStreakRequired)
			{
				CurrentDifficultyLevel += GainNoMissStreak;
				NoMissStreak = 0;
			}
		}
	}
	

	void Update()
	{
		// Pausing stops arena growth.
		if (GAMEOBJECT_MANAGER.GameController.GameIsInArenaMode && !GAMEOBJECT_MANAGER.GameController.GameIsPaused)
		{
			ArenaDifficultyLevel += ArenaDifficultyIncreaseSpeed * Time.deltaTime;
			if (PlotManager.Instance != null)
			{
				PlotManager.Instance.PlotAdd("ArenaDifficulty", ArenaDifficultyLevel);
			}
		}
	}
	#endregion
	
	#region public delegates
	public delegate void DifficultyLevelChangedHandler(float new_value);
	#endregion
}
