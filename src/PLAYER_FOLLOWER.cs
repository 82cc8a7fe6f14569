/// <summary>
/// Copies the player's position in LateUpdate, after every Update has run.
/// </summary>
public class PLAYER_FOLLOWER : UnityEngine.MonoBehaviour {
    void Start() {
    }
    void Update() {
    }
    void LateUpdate() {
        transform.position = GAMEOBJECT_MANAGER.Player.transform.position;
    }
}
