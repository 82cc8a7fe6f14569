/*
 * Tracks how many collectibles each listed scene holds and how many the player has found there,
 * and keeps the found counts in a per-profile save file. Awake first counts the collectible images
 * for each scene, then loads or creates the found counts, whose keys are copied from those totals;
 * a profile change reloads them. Scene names are lowercased at every lookup, so callers may pass
 * any casing. UnlockCollectible raises a scene's found count up to its total, saves, and reports
 * the running sum to Steam stats.
 */
using UnityEngine;
using System.Collections.Generic;
using Steamworks;

public class COLLECTIBLE_MANAGER : MonoBehaviour, ISaveable
{
	public string[] SceneNameList;
	
	/// <summary>
	/// Total collectibles per lowercased scene name, filled by FillDictionary from image resources.
	/// </summary>
	Dictionary<string, int> CollectibleCountPerSceneArray;

	
	Dictionary<string, int> CollectibleUnlockedPerSceneArray;
	
	#region public methods
	public int GetCollectibleCount(string scene_name)
	{
		int count = 0;
		// TryGetValue leaves count at 0 for an unknown scene.
		CollectibleCountPerSceneArray.TryGetValue(scene_name.ToLower(), out count);
		return count;
	}
	public int GetCollectibleCount()
	{
		return GetCollectibleCount(GAMEOBJECT_MANAGER.GameController.CurrentScene);
	}
	public int GetUnlockedCollectibleCount(string scene_name)
	{
		int count = 0;
		CollectibleUnlockedPerSceneArray.TryGetValue(scene_name.ToLower(), out count);
		return count;
	}
	public int GetUnlockedCollectibleCount()
	{
		return GetUnlockedCollectibleCount(GAMEOBJECT_MANAGER.GameController.CurrentScene);
	}
	public void InitializeSave()
	{
		SaveFileName = "collectible_manager.bin";
		if (ES2.Exists(SaveFileName))
		{
			Load();
		}
		else
		{
			//First initialisation
			CollectibleUnlockedPerSceneArray = new Dictionary<string, int>();
			// Relies on FillDictionary having run first, so every counted scene starts at 0 found.
			foreach (KeyValuePair<string, int> kvp in CollectibleCountPerSceneArray)
			{
				CollectibleUnlockedPerSceneArray.Add(kvp.Key, 0);
			}			
		}
	}
	public void Load()
	{
		CollectibleUnlockedPerSceneArray = ES2.LoadDictionary<string, int>(SaveFileName + "?tag=CollectibleUnlockedPerSceneArray");
	}
	public void ResetHasNewUnlock()
	{
		ItHasNewUnlock = false;
	}
	public void Save()
	{
		ES2.Save(CollectibleUnlockedPerSceneArray, SaveFileName + "?tag=CollectibleUnlockedPerSceneArray");
		// Writing this file also triggers the game controller's own save.
		GAMEOBJECT_MANAGER.GameController.Save();
	}
	public void UnlockCollectible(string scene_name)
	{
		string lower_case_scene_name = scene_name.ToLower();
		int total_amount_fragment_found = 0;

		// This sums found collectibles across all scenes before the current unlock; a sum of 0
		// means this is the first one ever found, which shows the tutorial text.
		foreach (KeyValuePair<string, int> kvp in CollectibleUnlockedPerSceneArray)
		{
			total_amount_fragment_found += kvp.Value;
		}

		if (total_amount_fragment_found == 0)
		{
			GAMEOBJECT_MANAGER.HudManager.DisplayText("fire_tuto_image");
		}

		//Only add the trophy if the max wasn't already reached
		int unlocked_count = GetUnlockedCollectibleCount(scene_name);
		// The scene must be one of SceneNameList, since this indexer has no fallback for an
		// unknown key. A scene already at 3 of 3 stays at 3, and nothing is saved or sent.
		if (unlocked_count < CollectibleCountPerSceneArray[lower_case_scene_name])
		{
			ItHasNewUnlock = true;

			CollectibleUnlockedPerSceneArray[lower_case_scene_name] = unlocked_count + 1;

			//Save scene data
			Save();

			// Count total trophies
			total_amount_fragment_found++;


			if (SteamManager.Initialized && GAMEOBJECT_MANAGER.GameController.StatsReceived)
			{
				SteamUserStats.SetStat("fragment_found", total_amount_fragment_found);
			}
		}
	}
	#endregion
	
	#region properties
	public bool ItHasNewUnlock { get; private set; }
	public string SaveFileName { get; private set; }
	#endregion
	
	#region unity methods
	void Awake()
	{
		GAMEOBJECT_MANAGER.ProfileManager.OnSaveProfileChanged += ProfileManager_OnSaveProfileChanged;
		
		FillDictionary();
		InitializeSave();
	}
	void FillDictionary()
	{
		CollectibleCountPerSceneArray = new Dictionary<string, int>();
		
		foreach (string scene_name in SceneNameList)
		{
			int index = 0;
			UnityEngine.Object image_object;
			
			// Counts consecutive images "<scene>_0", "<scene>_1", ... and stops at the first
			// missing one. With forest_0 to forest_2 present, forest gets 3; a gap in the
			// numbering ends the count there.
			do
			{
				image_object = Resources.Load("CollectibleImages/" + scene_name.ToLower() + "_" + index);
				
				if (image_object != null)
				{
					index++;
				}
			}while(image_object != null);
			
			CollectibleCountPerSceneArray.Add(scene_name.ToLower(), index);
		}
	}
	void ProfileManager_OnSaveProfileChanged ()
	{
		InitializeSave();
	}
	void Start()
	{
	}

	void Update()
	{
	}
	#endregion
}
