/*
 * Keeps the player's inspiration points. In arena mode, points go to an arena tally and to an
 * arena high score. Otherwise they go to a global total. The arena tally is never saved and
 * returns to 0 at each game start and respawn. Every change to the points writes the global total
 * and the high score to score_manager.bin with ES2, then triggers the game controller's save. A
 * snapshot of the global total, taken at each combat start, lets LoadRollback undo the points
 * gained during a failed combat.
 */
using UnityEngine;

public class SCORE_MANAGER : MonoBehaviour, ISaveable
{
	/// <summary>
	/// This is the global total at the last combat start or the last InitializeSave.
	/// </summary>
	float RollbackInspirationPointGlobal;

	#region events
	public event ArenaPointChangeHandler OnArenaPointChange;
	public event GlobalInspirationChangeHandler OnGlobalInspirationChange;
	#endregion

	#region public methods
	public void AddInspiration(int points, Vector3 position)
	{
		if (GAMEOBJECT_MANAGER.GameController.GameIsInArenaMode)
		{
			InspirationPointArena += points;
			// For example, a high score of 120 with 80 arena points plus 50 gives 130, which
			// becomes the new high score.
			InspirationPointArenaHighScore = Mathf.Max(InspirationPointArenaHighScore, InspirationPointArena);

			if (OnArenaPointChange != null)
			{
				OnArenaPointChange(InspirationPointArena);
			}
		}
		else
		{
			InspirationPointGlobal += points;

			if (OnGlobalInspirationChange != null)
			{
				OnGlobalInspirationChange(InspirationPointGlobal);
			}
		}

		// The save also runs for arena points, but only the high score among them is written.
		Save();
	}
	public void DEBUG_AddInspirationPoint(int points)
	{
		AddInspiration(points, Vector3.zero);
	}
	public void InitializeSave()
	{
		// SaveFileName is only set here, so Load and Save rely on InitializeSave having run first;
		// Awake runs it.
		SaveFileName = "score_manager.bin";
		if (ES2.Exists(SaveFileName))
		{
			Load();
		}
		else
		{
			//First initialisation
			InspirationPointGlobal = 0;
			InspirationPointArenaHighScore = 0;
		}
		// A rollback right after loading returns to the loaded total.
		RollbackInspirationPointGlobal = InspirationPointGlobal;
	}
	public void Load()
	{
		// The tags must match the ones Save writes.
		InspirationPointGlobal = ES2.Load<float>(SaveFileName + "?tag=InspirationPointGlobal");
		InspirationPointArenaHighScore = ES2.Load<float>(SaveFileName + "?tag=InspirationPointArenaHighScore");
	}
	//Back to the points held when the current combat began
	public void LoadRollback()
	{
		InspirationPointGlobal = RollbackInspirationPointGlobal;

		if (OnGlobalInspirationChange != null)
		{
			OnGlobalInspirationChange(InspirationPointGlobal);
		}

		// The restored total also replaces the saved one.
		Save();
	}
	public void Save()
	{
		ES2Writer writer = ES2Writer.Create(SaveFileName);
		writer.Write(InspirationPointGlobal, "InspirationPointGlobal");
		writer.Write(InspirationPointArenaHighScore, "InspirationPointArenaHighScore");
		writer.Save();

		GAMEOBJECT_MANAGER.GameController.Save();
	}
	#endregion

	#region properties
	public float InspirationPointArena { get; private set; }
	public float InspirationPointArenaHighScore { get; private set; }
	public float InspirationPointGlobal { get; private set; }
	public string SaveFileName { get; private set; }
	#endregion

	#region unity methods
	void Awake()
	{
		GAMEOBJECT_MANAGER.ProfileManager.OnSaveProfileChanged += ProfileManager_OnSaveProfileChanged;

		InitializeSave();
	}
	void Start()
	{
		GAMEOBJECT_MANAGER.TypingManager.OnCombatStarted += TypingManager_OnCombatStarted;
		GAMEOBJECT_MANAGER.GameController.OnGameStart += GameController_OnGameStart;
		GAMEOBJECT_MANAGER.Player.GetComponent<PLAYER_MOVEMENT>().OnPlayerWillRespawn += PLAYER_MOVEMENT_OnPlayerWillRespawn;
	}
	#endregion

	#region events methods
	void GameController_OnGameStart()
	{
		ResetArenaPoints();
	}
	void PLAYER_MOVEMENT_OnPlayerWillRespawn()
	{
		ResetArenaPoints();
	}
	void ProfileManager_OnSaveProfileChanged()
	{
		// When the save profile changes, the points are reinitialised: loaded from the file if it
		// exists, set to zero otherwise.
		InitializeSave();
	}
	void TypingManager_OnCombatStarted()
	{
		RollbackInspirationPointGlobal = InspirationPointGlobal;
	}
	#endregion

	#region private methods
	void ResetArenaPoints()
	{
		InspirationPointArena = 0;

		if (OnArenaPointChange != null)
		{
			OnArenaPointChange(InspirationPointArena);
		}
	}
	#endregion

	#region public delegates
	public delegate void ArenaPointChangeHandler(float new_value);
	public delegate void GlobalInspirationChangeHandler(float new_value);
	#endregion
}
