/*
 * Spawns enemies from prefab resources, tracks them, and grows and shrinks a spawner model as it
 * is used. Each spawner keeps its own list of live enemies, and a static list shared by all
 * spawners collects every enemy. Enemies report back through EnemyDied, and player contact reaches
 * the parent's combat sequencer through StartPlayerDying. The model scales in on the first spawn,
 * steps through animation stages as spawns approach TotalSpawnCount, and enables its
 * NavMeshObstacle once all planned spawns are done and its enemies are gone.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

#region ENUMS
#endregion // ENUMS

#region INTERFACE

/// <summary>
/// Contract between an enemy and whatever created it: the enemy calls EnemyDied from Kill and
/// StartPlayerDying on contact with the player.
/// </summary>
public interface IEnemySpawner
{
    void EnemyDied(COMBAT_ENEMY dead_enemy);

    void EndPlayerDying();

    List<COMBAT_ENEMY> GetSpawnedEnemyArray();

    int GetSpawnedEnemyCount();

    void KillEnemies();

    void PlayerWillRespawn();

    void SpawnEnemy(string enemy_archetype);

    void StartPlayerDying();
} // IEnemySpawner

#endregion

public class COMBAT_SPAWNER : MonoBehaviour, IEnemySpawner
{
    #region PUBLIC

    #region Enumerations


    #endregion // Enumerations
    #region Events


    #endregion // Events
    #region Members

    public void EndPlayerDying()
    {
    } // EndPlayerDying ()

    /// <summary>
    /// Removes the enemy from both the shared list and this spawner's list; the emptiness check in
    /// Update depends on this.
    /// </summary>
    public void EnemyDied(COMBAT_ENEMY dead_enemy)
    {
        CollectiveEnemyArray.Remove(dead_enemy);
        SpawnedEnemyArray.Remove(dead_enemy);
    } // EnemyDied ()

    /// <summary>
    /// Returns the static list holding the enemies of every spawner, while GetSpawnedEnemyCount
    /// counts only this spawner's enemies.
    /// </summary>
    public List<COMBAT_ENEMY> GetSpawnedEnemyArray()
    {
        return CollectiveEnemyArray;
    } // GetSpawnedEnemyArray ()

    public int GetSpawnedEnemyCount()
    {
        return SpawnedEnemyArray.Count;
    } // GetSpawnedEnemyCount ()

    /// <summary>
    /// Destroys this spawner's enemies, skipping those already destroyed, and clears only this
    /// spawner's list.
    /// </summary>
    public void KillEnemies()
    {
        foreach (COMBAT_ENEMY enemy in SpawnedEnemyArray)
        {
            if (enemy != null)
            {
                Destroy(enemy.gameObject);
            } // if ()
        } // foreach ()
        SpawnedEnemyArray.Clear();
    } // KillEnemies ()

    public void PlayerWillRespawn()
    {
        KillEnemies();
    } // PlayerWillRespawn ()

    /// <summary>
    /// Loads "Prefabs/" plus the archetype name, places it at the spawner's position and rotation,
    /// and sets it to chase the player. The ratio of spawns to TotalSpawnCount picks the model
    /// stage, and earlier triggers are set again each time. With 3 planned spawns, the first gives
    /// 0.33.. and the first stage, the second gives 0.67 and both stages, and the third gives 1.0
    /// and all three triggers.
    /// </summary>
    public void SpawnEnemy(string enemy_archetype)
    {
        GameObject Prefab = Instantiate(Resources.Load("Prefabs/" + enemy_archetype), transform.position, transform.rotation) as GameObject;
        COMBAT_ENEMY Enemy = Prefab.GetComponent<COMBAT_ENEMY>();
        Enemy.SetTargetType(TARGET_TYPE.Player);
        Enemy.SetSpawner(this);

        CollectiveEnemyArray.Add(Enemy);
        SpawnedEnemyArray.Add(Enemy);

        if (!SpawnerModelHasAppeared)
        {
            SpawnerModelHasAppeared = true;
            ApparitionTimer = 0f;
            ApparitionCoroutine = StartCoroutine(SpawnSpawner());
        }

        CurrentSpawnCount++;

        //Change the model
        if (AnimationController != null)
        {
            float current_percentage = (float)CurrentSpawnCount / (float)TotalSpawnCount;
            if (current_percentage > 0.33f)
            {
                AnimationController.SetTrigger("goto_first_step");
            } // if ()
            if (current_percentage > 0.66f)
            {
                AnimationController.SetTrigger("goto_second_step");
            } // if ()
            if (current_percentage > 0.99f)
            {
                AnimationController.SetTrigger("goto_destroyed");
            } // if ()
        } // if ()
    } // SpawnEnemy ()

    /// <summary>
    /// Requires the spawner's parent to carry an ICombatSequencer.
    /// </summary>
    public void StartPlayerDying()
    {
        transform.parent.GetComponent<ICombatSequencer>().PlayerDied();
    } // StartPlayerDying ()

    /// <summary>
    /// Number of spawns planned; SpawnEnemy and Update compare CurrentSpawnCount against it.
    /// </summary>
    internal int TotalSpawnCount;

    /// <summary>
    /// Restarts the spawn count and disables the obstacle. If the model was shown, its growing
    /// coroutine is stopped, the animator is reset, and the model shrinks back to zero over
    /// ApparitionTime.
    /// </summary>
    internal void Reset()
    {
        CurrentSpawnCount = 0;
        if (NavObstacle != null)
        {
            NavObstacle.enabled = false;
        } // if ()

        if (SpawnerModelHasAppeared)
        {
            SpawnerModelHasAppeared = false;
            ApparitionTimer = 0f;
            StopCoroutine(ApparitionCoroutine);
            StartCoroutine(ResetSpawner());
            if (AnimationController != null)
            {
                AnimationController.SetTrigger("reset");
            } // if ()
        } // if ()
    } // Reset ()

    #endregion // Members
    #region SerializeField Members

    /// <summary>
    /// Seconds the model takes to grow or shrink, followed by its scale when fully shown.
    /// </summary>
    public float ApparitionTime = 0.1f;
    public float FullScale = 1f;
    
    #endregion // SerializeField Members

    #endregion // PUBLIC

    #region PROTECTED

    #region Members
    #endregion // Members

    #endregion // PROTECTED

    #region PRIVATE

    #region Members

    /// <summary>
    /// Shared by every spawner and created only once, by the first spawner to wake. Because it is
    /// static, it outlives scene objects.
    /// </summary>
    private static List<COMBAT_ENEMY> CollectiveEnemyArray;

    private Animator AnimationController;

    private Coroutine ApparitionCoroutine;

    private float ApparitionTimer;

    private int CurrentSpawnCount;

    private NavMeshObstacle NavObstacle;

    private List<COMBAT_ENEMY> SpawnedEnemyArray;

    private bool SpawnerModelHasAppeared;

    #endregion // Members

    private void Awake()
    {
        if (CollectiveEnemyArray == null)
        {
            CollectiveEnemyArray = new List<COMBAT_ENEMY>();
        } // if ()

        AnimationController = GetComponentInChildren<Animator>();
        NavObstacle = GetComponentInChildren<NavMeshObstacle>();
        if (NavObstacle != null)
        {
            NavObstacle.enabled = false;
        } // if ()

        // The model starts at zero scale and appears with the first spawn.
        transform.localScale = Vector3.zero;
    } // Awake ()

    private void COMBAT_SPAWNER_OnPlayerWillRespawn()
    {
        PlayerWillRespawn();
    } // COMBAT_SPAWNER_OnPlayerWillRespawn ()

    private void OnDestroy()
    {
        if (GAMEOBJECT_MANAGER.Player != null)
        {
            GAMEOBJECT_MANAGER.Player.GetComponent<PLAYER_MOVEMENT>().OnPlayerWillRespawn -= COMBAT_SPAWNER_OnPlayerWillRespawn;
        } // if ()
    } // OnDestroy ()

    /// <summary>
    /// Scale falls linearly from FullScale towards 0; at half of ApparitionTime it is FullScale /
    /// 2. It ends set to exactly zero.
    /// </summary>
    private IEnumerator ResetSpawner()
    {
        while (ApparitionTimer <= ApparitionTime)
        {
            ApparitionTimer += Time.deltaTime;

            //Normalized of GemApparitionTimer
            float scale = ApparitionTimer / ApparitionTime;
            scale *= FullScale;

            //inverse by 1
            scale = FullScale - scale;

            transform.localScale = new Vector3(scale, scale, scale);
            yield return null;
        } // while ()
        transform.localScale = Vector3.zero;
        yield return null;
    } // ResetSpawner ()

    /// <summary>
    /// Scales from 0 up to FullScale in the same way that ResetSpawner shrinks, ending at exactly
    /// FullScale.
    /// </summary>
    private IEnumerator SpawnSpawner()
    {
        while (ApparitionTimer <= ApparitionTime)
        {
            ApparitionTimer += Time.deltaTime;

            //Normalized of GemApparitionTimer
            float scale = ApparitionTimer / ApparitionTime;
            scale *= FullScale;

            transform.localScale = new Vector3(scale, scale, scale);
            yield return null;
        } // while ()
        transform.localScale = Vector3.one * FullScale;
        yield return null;
    } // SpawnSpawner ()

    private void Start()
    {
        // Enemies are cleared whenever the player is about to respawn; OnDestroy removes this
        // handler.
        GAMEOBJECT_MANAGER.Player.GetComponent<PLAYER_MOVEMENT>().OnPlayerWillRespawn += COMBAT_SPAWNER_OnPlayerWillRespawn;
        SpawnedEnemyArray = new List<COMBAT_ENEMY>();
    }

    private void Update()
    {
        // Turns the NavMeshObstacle on once the model has appeared, every planned spawn has
        // happened, and this spawner's enemies have all died or been cleared.
        if (SpawnerModelHasAppeared && NavObstacle != null && NavObstacle.enabled == false
            && CurrentSpawnCount >= TotalSpawnCount && SpawnedEnemyArray.Count == 0)
        {
            NavObstacle.enabled = true;
        } // if ()
    } // Update ()

    #endregion // PRIVATE
}
