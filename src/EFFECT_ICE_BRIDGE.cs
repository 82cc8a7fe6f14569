/*
 * On Die, plays the bridge construction animation, destroys the ghost bridge child after 1.5 s and
 * turns off the nav mesh obstacle's carving.
 */
using UnityEngine;

public class EFFECT_ICE_BRIDGE : EFFECT_BASE 
{
	private Animation BuildingConstruction;
	private NavMeshObstacle NavObstacle;

	public override void Die(bool after_reload)
	{
		GameObject Ghost = transform.Find ("a_crevice_bridge_00/a_crevice_bridge_ghost").gameObject;
		Destroy (Ghost, 1.5f);

		BuildingConstruction.Play();

		NavObstacle.carving = false;
	}

	public override void Hit()
	{
	}

	private void Awake()
	{
		BuildingConstruction = GetComponent<Animation>();
		NavObstacle = GetComponent<NavMeshObstacle>();
	}

	// Update is called once per frame
	private void Update () 
	{

	}
}
