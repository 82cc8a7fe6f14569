using UnityEngine;
using TMPro;

/// <summary>
/// Arena result, shown once the arena score is uploaded to the leaderboard, hidden when the player respawns; the arena
/// respawn is then finalised (PLAYER_MOVEMENT.Respawn leaves it to the arena).
/// The canvas object stays active (it is found by its path), it is hidden through the alpha of its renderers.
/// </summary>
public class INTERFACE_ARENA_ENDING : INTERFACE_BASE
{
	TextMeshProUGUI PointsText;
	TextMeshProUGUI HighScorePointsText;
	TextMeshProUGUI RankText;

	#region Public Methods

	public void FillSteamDetails(bool score_changed, int previous_rank, int new_rank)
	{
		PointsText.text = Mathf.RoundToInt(GAMEOBJECT_MANAGER.ScoreManager.InspirationPointArena) + "";
		HighScorePointsText.text = Mathf.RoundToInt(GAMEOBJECT_MANAGER.ScoreManager.InspirationPointArenaHighScore) + "";

		// previous_rank is 0 when the player had no score on this leaderboard yet
		if (score_changed && previous_rank != 0)
		{
			RankText.text = previous_rank + " > " + new_rank;
		}
		else
		{
			RankText.text = new_rank + "";
		}

		SetVisible(true);
	}

	#endregion

	#region Private Methods

	void INTERFACE_ARENA_ENDING_OnPlayerWillRespawn()
	{
		SetVisible(false);

		if (GAMEOBJECT_MANAGER.GameController.GameIsInArenaMode)
		{
			GAMEOBJECT_MANAGER.Player.GetComponent<PLAYER_MOVEMENT>().FinalizeRespawnArena();
		}
	}

	void SetVisible(bool it_is_visible)
	{
		for (int i = 0; i < ChildRendererArray.Length; i++)
		{
			ChildRendererArray[i].SetAlpha(it_is_visible ? 1 : 0);
		}

		ItIsActive = it_is_visible;
	}

	protected override void Awake()
	{
		base.Awake();

		PointsText = transform.Find("PointsDisplay").GetComponentInChildren<TextMeshProUGUI>();
		HighScorePointsText = transform.Find("HighScoreDisplay").GetComponentInChildren<TextMeshProUGUI>();
		RankText = transform.Find("RankDisplay").GetComponentInChildren<TextMeshProUGUI>();
	}

	void Start()
	{
		SetVisible(false);

		GAMEOBJECT_MANAGER.Player.GetComponent<PLAYER_MOVEMENT>().OnPlayerWillRespawn += INTERFACE_ARENA_ENDING_OnPlayerWillRespawn;
	}

	#endregion
}
