/*
 * Runs a single-enemy encounter. When its spawner trigger fires and the arena is revealed and not
 * yet complete, it loads a prefab by archetype name, places it at SpawnPoint and confines it to
 * MovementBounds. The enemy chases the player while something stays in the arena trigger and holds
 * a fixed target otherwise. Enemies go into a list shared by all arenas; defeating one marks the
 * arena complete and raises a static event.
 */
using UnityEngine;
using System.Collections.Generic;

public class COMBAT_ARENA : INTERACTABLE_OBJECT, IEnemySpawner
{
	#region IEnemySpawner IMPLEMENTATION
	public void EnemyDied(COMBAT_ENEMY dead_enemy)
	{
		// Only arenas that do not respawn record their identifier as used.
		if (ItRespawnsAfterReload == false)
			GAMEOBJECT_MANAGER.TileManagerLayer.RegisterUsedInteractable(UniqueIdentifier);

		StandAloneEnemyArray.Remove(SpawnedEnemy);

		ItIsComplete = true;
		SpawnedEnemy = null;

		if (OnEnemyDefeated != null)
			OnEnemyDefeated();
	}

	public List<COMBAT_ENEMY> GetSpawnedEnemyArray()
	{
		return StandAloneEnemyArray;
	}

	public void EndPlayerDying()
	{
	}

	public int GetSpawnedEnemyCount()
	{
		// An arena holds at most one enemy, so this returns 0 or 1.
		return SpawnedEnemy != null ? 1 : 0;
	}

	public void KillEnemies()
	{
		PlayerWillRespawn();
	}

	public void SpawnEnemy(string enemy_archetype)
	{
		EnemyArchetype = enemy_archetype;
		Spawn();
	}
	#endregion

	public string EnemyArchetype;
	
	public bool ItRespawnsAfterReload = true;

	/// <summary>
	/// Static and shared by every arena, so PlayerWillRespawn on any arena destroys every arena's
	/// enemies.
	/// </summary>
	static List<COMBAT_ENEMY> StandAloneEnemyArray;

	bool ItIsComplete;

	Collider MovementLimits;

	COMBAT_ENEMY SpawnedEnemy;

	Transform SpawnPoint;
	Transform PlayerRespawnPoint;

	public delegate void VoidHandler();
	public static event VoidHandler OnEnemyDefeated;

	protected override void Awake()
	{
		base.Awake();

		PlayerRespawnPoint = transform.FindChild("PlayerRespawnPoint");
		SpawnPoint = transform.FindChild("SpawnPoint");

		MovementLimits = transform.FindChild("MovementBounds").GetComponent<Collider>();

		ItIsComplete = false;

		if (GAMEOBJECT_MANAGER.Player != null)
		{
			GAMEOBJECT_MANAGER.Player.GetComponent<PLAYER_MOVEMENT>().OnPlayerDeath += COMBAT_ARENA_OnPlayerDeath;
		}

		if (StandAloneEnemyArray == null)
		{
			StandAloneEnemyArray = new List<COMBAT_ENEMY>();
		}

		// This arena awards no points when it is defeated.
		PointsOnDeath = 0;
	}

	void Start()
	{
		if (GAMEOBJECT_MANAGER.Player != null)
		{
			GAMEOBJECT_MANAGER.Player.GetComponent<PLAYER_MOVEMENT>().OnPlayerWillRespawn += COMBAT_ARENA_OnPlayerWillRespawn;
		}
	}

	void COMBAT_ARENA_OnPlayerDeath()
	{
		Deactivate();
	}
	
	void COMBAT_ARENA_OnPlayerWillRespawn()
	{
		PlayerWillRespawn();
	}

	/// <summary>
	/// Any collider counts here; the other object's identity is not checked.
	/// </summary>
	void OnTriggerEnter(Collider other)
	{
		Activate();
	}

	void OnTriggerExit(Collider other)
	{
		Deactivate();
	}

	void OnTriggerStay(Collider other)
	{
		Activate();
	}

	/// <summary>
	/// After a load the arena counts as complete, so Spawn never creates its enemy again.
	/// </summary>
	public override void ReactivateAfterLoad()
	{
		ItIsComplete = true;
	}

	public void Activate()
	{
		if (SpawnedEnemy != null)
			SpawnedEnemy.SetTargetType(TARGET_TYPE.Player);
	}

	public void Deactivate()
	{
		if (SpawnedEnemy != null)
			SpawnedEnemy.SetTargetType(TARGET_TYPE.FixedTarget);
	}

	public void Spawn()
	{		
		// Nothing spawns while an enemy exists, after completion, or before the arena is revealed.
		if (SpawnedEnemy == null && ItIsComplete == false && ItIsRevealed == true)
		{		
			Object enemy_prefab = Resources.Load("Prefabs/" + EnemyArchetype);
				
			if (enemy_prefab != null)
			{
				SpawnedEnemy = (GameObject.Instantiate(enemy_prefab, SpawnPoint.position, SpawnPoint.rotation) as GameObject).GetComponent<COMBAT_ENEMY>();

				SpawnedEnemy.SetTarget(SpawnPoint.position);
				SpawnedEnemy.SetBounds(MovementLimits);
				SpawnedEnemy.SetSpawner(this);
				// The enemy starts held at the spawn point until Activate turns it toward the
				// player.
				SpawnedEnemy.SetTargetType(TARGET_TYPE.FixedTarget);

				StandAloneEnemyArray.Add(SpawnedEnemy);
			}		
			else
			{
				Debug.LogError("Could not find Prefabs/" + EnemyArchetype);
			}
		}
	}

	public void PlayerWillRespawn()
	{
		foreach (COMBAT_ENEMY enemy in StandAloneEnemyArray)
		{
			if (enemy != null)
				GameObject.Destroy(enemy.gameObject);
		}

		StandAloneEnemyArray.Clear();
	}

	public void StartPlayerDying()
	{
		GAMEOBJECT_MANAGER.Player.GetComponent<PLAYER_MOVEMENT>().Kill(PlayerRespawnPoint.position);
	}
}
