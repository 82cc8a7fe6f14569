/*
 * Spawns copies of the "DEBUG_Pin" resource at given world positions, appends a suffix to each
 * copy's name, and records them in one static list shared by both spawn methods. RemoveAllPins
 * destroys every recorded pin and empties the list. Either spawn method creates the list on first
 * use, so calling RemoveAllPins before any spawn simply returns.
 */
using UnityEngine;
using System.Collections.Generic;

public class DEBUG_PIN_SPAWNER : MonoBehaviour
{
	#region Public Methods

	public static void RemoveAllPins()
	{
		if (SpawnedPinArray == null)
		{
			return;
		}

		foreach (GameObject game_object in SpawnedPinArray)
		{
			Destroy(game_object);
		}
		SpawnedPinArray.Clear();
	}

	public static GameObject SpawnDebugPin(string name_postfix, Vector3 position, Color color)
	{

		GameObject debug_pin = Instantiate(Resources.Load("DEBUG_Pin")) as GameObject;
		debug_pin.transform.position = position;
		debug_pin.transform.name += name_postfix;

		MeshRenderer[] all_mesh_renderer = debug_pin.GetComponentsInChildren<MeshRenderer>();
		foreach (MeshRenderer renderer in all_mesh_renderer)
		{
			// Reading renderer.material gives this renderer its own material instance, so tinting
			// one pin leaves other pins and the shared asset unchanged.
			renderer.material.color = color;
		}
		if (SpawnedPinArray == null)
		{
			SpawnedPinArray = new List<GameObject>();
		}
		SpawnedPinArray.Add(debug_pin);

		return debug_pin;
	}

	public static GameObject SpawnDebugPinForEditor(string name_postfix, Vector3 position)
	{
		GameObject debug_pin = Instantiate(Resources.Load("DEBUG_Pin")) as GameObject;
		debug_pin.transform.position = position;
		debug_pin.transform.name += name_postfix;

		if (SpawnedPinArray == null)
		{
			SpawnedPinArray = new List<GameObject>();
		}
		SpawnedPinArray.Add(debug_pin);

		return debug_pin;
	}

	#endregion

	#region Private Members

	private static List<GameObject> SpawnedPinArray;

	#endregion
}
