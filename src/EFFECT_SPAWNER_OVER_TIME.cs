/*
 * While something stays inside this trigger, spawns prefab copies under this object at intervals
 * drawn around SpawnTimeInterval. Leaving the trigger stops spawning, and entering restarts the
 * timer.
 */
using UnityEngine;

public class EFFECT_SPAWNER_OVER_TIME : MonoBehaviour
{
	public GameObject SpawnedPrefab;
	
	public float SpawnTimeInterval;
	public float SpawnTimeIntervalVariance;
	
	float NextSpawnTime;
	float SpawnTimer;
	
	bool ItIsActive;
	
	
	void Activate()
	{
		ItIsActive = true;
		ResetTimer();
	}
	
	void Awake()
	{
		ItIsActive = false;
	}
	
	void OnTriggerEnter()
	{
		Activate();
	}
	
	public void OnTriggerExit()
	{
		ItIsActive = false;
	}
	
	void ResetTimer()
	{
		// Each wait is drawn fresh: an interval of 3 with a variance of 1 gives a wait between 2
		// and 4 seconds.
		NextSpawnTime = SpawnTimeInterval + Random.Range(-SpawnTimeIntervalVariance, SpawnTimeIntervalVariance);
		SpawnTimer = 0.0f;
	}
	
	void Update()
	{
		
		if (GAMEOBJECT_MANAGER.GameController != null && GAMEOBJECT_MANAGER.GameController.GameIsPaused)
			return;
		
		if(ItIsActive)
		{
			SpawnTimer += Time.deltaTime;
			
			if (SpawnTimer >= NextSpawnTime)
			{
				GameObject go = Instantiate( SpawnedPrefab, Vector3.zero, Quaternion.identity ) as GameObject;
				go.transform.parent = transform;
				
				ResetTimer();
			}
		}
	}
}
