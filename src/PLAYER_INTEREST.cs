/// <summary>
/// Keeps a static registry of every PLAYER_INTEREST: Awake creates the shared list on first use,
/// adds the instance and marks it active, and OnDestroy removes it.
/// </summary>
public class PLAYER_INTEREST : UnityEngine.MonoBehaviour {
    public static System.Collections.Generic.List<PLAYER_INTEREST> PlayerInterestArray;
    internal bool ItIsActive;
    public COMPLETABLE_DUNGEON RequiredDungeonCompletion = COMPLETABLE_DUNGEON.None;
    void Awake() {
        if (PlayerInterestArray == null) {
            PlayerInterestArray = new System.Collections.Generic.List<PLAYER_INTEREST>();
        }
        PlayerInterestArray.Add(this);
        ItIsActive = true;
    }
    void OnDestroy() {
        PlayerInterestArray.Remove(this);
    }
}
