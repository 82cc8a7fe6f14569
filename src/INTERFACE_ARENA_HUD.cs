/*
 * Shows the current arena points and the arena high score, both rounded to whole numbers. Start
 * subscribes to score, game-start, scene-load and respawn events. Game start and respawn reset the
 * shown points to 0, and each scene load shows the HUD only in arena play outside the menu and
 * ending modes.
 */
using UnityEngine;
using TMPro;

public class INTERFACE_ARENA_HUD : INTERFACE_BASE 
{

    TextMeshProUGUI PointsText;
    TextMeshProUGUI HighScorePointsText;

    public INTERFACE_ARENA_HUD () 
    {
    }

    #region Private Methods

    void GameController_OnGameStart()
    {
        PointsText.text = "0";
        // Mathf.RoundToInt rounds halves to even, so 12.5 shows as 12 and 13.5 as 14.
        HighScorePointsText.text = Mathf.RoundToInt(GAMEOBJECT_MANAGER.ScoreManager.InspirationPointArenaHighScore) + "";

    }

    void GameController_OnSceneLoaded()
    {
        // Hidden in menus, in endings and in any play outside arena mode.
        if (GAMEOBJECT_MANAGER.GameController.GameIsInMenuMode || GAMEOBJECT_MANAGER.GameController.GameIsInEndingMode || !GAMEOBJECT_MANAGER.GameController.GameIsInArenaMode)
        {
            gameObject.SetActive(false);
        }
        else
        {
            gameObject.SetActive(true);
        }
    }

    void INTERFACE_ARENA_HUD_OnPlayerWillRespawn()
    {
        PointsText.text = "0";
        HighScorePointsText.text = Mathf.RoundToInt(GAMEOBJECT_MANAGER.ScoreManager.InspirationPointArenaHighScore) + "";
    }

    protected override void Awake () 
    {
        base.Awake();

        PointsText = transform.Find("PointsInfoDisplay").GetComponentInChildren<TextMeshProUGUI>();
        HighScorePointsText = transform.Find("HighScoreDisplay").GetComponentInChildren<TextMeshProUGUI>();
    }


    void ScoreManager_OnArenaPointChange(float new_value)
    {
        PointsText.text = Mathf.RoundToInt(new_value) + "";
        HighScorePointsText.text = Mathf.RoundToInt(GAMEOBJECT_MANAGER.ScoreManager.InspirationPointArenaHighScore) + "";
    }
    void Start () 
    {

        // Handlers are added here and never removed in this class.
        GAMEOBJECT_MANAGER.ScoreManager.OnArenaPointChange += ScoreManager_OnArenaPointChange;
        GAMEOBJECT_MANAGER.GameController.OnGameStart += GameController_OnGameStart;
        GAMEOBJECT_MANAGER.GameController.OnSceneLoaded += GameController_OnSceneLoaded;
        GAMEOBJECT_MANAGER.Player.GetComponent<PLAYER_MOVEMENT>().OnPlayerWillRespawn += INTERFACE_ARENA_HUD_OnPlayerWillRespawn;

        // Shows the current points at startup; the high score text waits for the first event.
        PointsText.text = Mathf.RoundToInt(GAMEOBJECT_MANAGER.ScoreManager.InspirationPointArena) + "";
    }

    void Update () 
    {

    }
    #endregion
}
