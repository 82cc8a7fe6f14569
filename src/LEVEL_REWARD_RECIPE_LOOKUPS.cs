using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Cache of the reward recipes (REWARD_SPAWNER) of a level.
/// </summary>
public class LEVEL_REWARD_RECIPE_LOOKUPS : MonoBehaviour
{
	#region Public Members

	/// <summary>Reward recipes, null until Initialize</summary>
	public Dictionary<string, REWARD_SPAWNER> LookupsCache;

	#endregion

	#region Public Methods

	public void Initialize()
	{
		LookupsCache = new Dictionary<string, REWARD_SPAWNER>();
	}

	#endregion
}
