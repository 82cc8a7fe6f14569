using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Cache of the reward recipes (REWARD_SPAWNER) of a level, by the name of the object that holds them.
/// </summary>
public class LEVEL_REWARD_RECIPE_LOOKUPS : MonoBehaviour
{
	#region Public Members

	/// <summary>Reward recipes by object name, null until Initialize</summary>
	public Dictionary<string, REWARD_SPAWNER> LookupsCache;

	#endregion

	#region Public Methods

	public void Initialize()
	{
		LookupsCache = new Dictionary<string, REWARD_SPAWNER>();

		foreach (REWARD_SPAWNER reward_spawner in GetComponentsInChildren<REWARD_SPAWNER>(true))
		{
			LookupsCache[reward_spawner.gameObject.name] = reward_spawner;
		}
	}

	#endregion
}
