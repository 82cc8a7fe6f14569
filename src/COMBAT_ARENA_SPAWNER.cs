/*
 * Calls its parent arena's Spawn whenever a collider enters or stays in its trigger.
 */
using UnityEngine;

public class COMBAT_ARENA_SPAWNER : MonoBehaviour
{
	COMBAT_ARENA ParentArena;
	
	void Awake()
	{
		ParentArena = transform.parent.GetComponent<COMBAT_ARENA>();
	}

	void OnTriggerEnter(Collider other)
	{
		ParentArena.Spawn();
	}
	
	void OnTriggerStay(Collider other)
	{
		ParentArena.Spawn();
	}
}
