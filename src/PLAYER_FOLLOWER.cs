public class PLAYER_FOLLOWER : UnityEngine.MonoBehaviour {
    public PLAYER_FOLLOWER() {
    }
    void Start() {
    }
    void Update() {
    }
    void LateUpdate() {
        transform.position = GAMEOBJECT_MANAGER.Player.transform.position;
    }
}
