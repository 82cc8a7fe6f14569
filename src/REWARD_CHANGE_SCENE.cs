/*
 * Reward that stores the target spawn point on the player's movement component and then loads the
 * linked scene.
 */
using UnityEngine;

public class REWARD_CHANGE_SCENE : REWARD
{
    public string LinkedSceneName;
    public string LinkedSpawnPoint;

    protected override void ActivateAfterDelay(bool it_is_after_reload)
    {
        // The spawn point is set before LoadScene is called.
        GAMEOBJECT_MANAGER.Player.GetComponent<PLAYER_MOVEMENT>().NextSpawnPoint = LinkedSpawnPoint;
        GAMEOBJECT_MANAGER.GameController.LoadScene(LinkedSceneName);
    }
}
