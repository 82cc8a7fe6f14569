/*
 * On activation this reward loads a prefab from Resources at PrefabPath + PrefabName, instantiates
 * it at PrefabPosition with PrefabRotation, parents it beside this object and passes on
 * SpawnerIdentifier. Start prepares the path and the position, and DestroyPrefab removes the
 * spawned instance.
 */
using UnityEngine;

public class REWARD_PREFAB : REWARD 
{
	public string PrefabPath;
	public string PrefabName;
	
	public Vector3 PrefabPosition;
	public Vector3 PrefabRotation;
	
	private GameObject SpawnedPrefab;
	
//-----------------------------------------------------------------------------
	public void DestroyPrefab()
	{
		Destroy(SpawnedPrefab);
	}
//-----------------------------------------------------------------------------
	protected override void ActivateAfterDelay(bool it_is_after_reload)
	{
		// After Start, a path of "Props" and a name of "Chest" load "Props/Chest".
		Object prefab = Resources.Load(PrefabPath + PrefabName);
		
		if(prefab != null)
		{
			SpawnedPrefab = (GameObject) Instantiate(prefab, PrefabPosition, Quaternion.Euler(PrefabRotation));
			SpawnedPrefab.transform.SetParent(transform.parent);
			// This assumes the prefab holds an INTERACTABLE_OBJECT somewhere in its hierarchy.
			SpawnedPrefab.GetComponentInChildren<INTERACTABLE_OBJECT>().ObjectSpawnerIdentifier = SpawnerIdentifier;
		}
		
		else
		{
			Debug.LogError(PrefabPath + PrefabName + " does not exist");
		}
	}

//-----------------------------------------------------------------------------
	void Start()
	{
		if(!PrefabPath.EndsWith("/"))
		{
			PrefabPath = PrefabPath + "/";
		}
		
		// A zero vector is taken to mean "unset", so a spawn point at the exact world origin
		// cannot be chosen this way.
		if(PrefabPosition == Vector3.zero)
		{
			PrefabPosition = this.transform.position;
		}
	}
	
}
