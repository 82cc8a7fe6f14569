/*
 * On start, places SpawnAmount prefab copies at random points in a sphere centred on the
 * collider's bounds, with radius equal to the bounds' x extent. It gives each copy a random yaw,
 * parents it here and passes this spawner to any ISpawnedEffect on it.
 */
using UnityEngine;

public class EFFECT_SPAWNER : MonoBehaviour
{
	public int SpawnAmount;
	public GameObject SpawnedPrefab;
	public bool FlattenBounds = true;
	
	Bounds SpawnZone;
	
	void Start()
	{
		SpawnZone = GetComponent<Collider>().bounds;
		
		for (int i = 0; i < SpawnAmount; ++i)
		{
			Vector3 SpawnPosition = SpawnZone.center + (Random.insideUnitSphere * SpawnZone.extents.x);
			
			Quaternion SpawnRotation = Quaternion.Euler( 0.0f, Random.Range(0.0f, 360.0f), 0.0f );
			
			if (FlattenBounds)
				SpawnPosition.y = transform.position.y;
			
			GameObject go = Instantiate(SpawnedPrefab, SpawnPosition, SpawnRotation) as GameObject;
			go.transform.SetParent(transform);
			
			ISpawnedEffect spawned = go.GetComponent<ISpawnedEffect>();
			if (spawned != null)
				spawned.Setup( this );
		}	
	}
}
