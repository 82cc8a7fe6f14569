/*
 * Sets city zones to a staged lit state. Stage objects up to this reward's ZoneNumber are shown,
 * only the current stage's effects run, and lights of earlier stages lose their shadows. Stage
 * groups are gathered once into static dictionaries shared by every instance, keyed by the digit
 * after the first '(' in each child's name under fixed scene paths. The first instance to wake in
 * play mode builds them, activation reads them, and destroying any instance clears them so that a
 * later Awake rebuilds them.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class REWARD_LIGHT_CITY_ZONE : REWARD
{
    private int StageCount = 7;

    public int ZoneNumber;

    private static Dictionary<int, List<LightShadows>> OriginalLightSettingArray;
    private static Dictionary<int, List<Light>> ZoneLightArray;
    private static Dictionary<int, List<GameObject>> ZoneObjectArray;
    private static Dictionary<int, List<GameObject>> ZoneFXArray;

	protected override void ActivateAfterDelay(bool it_is_after_reload)
	{
        // Each stage from 0 to 6 needs an entry in the object and effect dictionaries, because the
        // indexer is used there without a lookup.
        for (int stage_idx = 0; stage_idx < StageCount; ++stage_idx)
        {
            var object_array = ZoneObjectArray[stage_idx];

            foreach (var obj in object_array)
            {
                // Stages accumulate: with ZoneNumber 2, stages 0 to 2 are shown and stages 3 to 6
                // are hidden.
                obj.SetActive(stage_idx <= ZoneNumber);
            }
        }

        for (int stage_idx = 0; stage_idx < StageCount; ++stage_idx)
        {
            var fx_array = ZoneFXArray[stage_idx];

            foreach (var obj in fx_array)
            {
                // Unlike objects, effects are shown for the current stage alone.
                obj.SetActive(stage_idx == ZoneNumber);
            }
        }

        for (int stage_idx = 0; stage_idx < StageCount; ++stage_idx)
        {
            List<Light> light_list;
            if (ZoneLightArray.TryGetValue(stage_idx, out light_list))
            {
                for (int current_light = 0; current_light < light_list.Count; ++current_light)
                {
                    // The light and shadow lists are filled together, so the same index gives a
                    // light's recorded setting. With ZoneNumber 2, stages 0 and 1 lose shadows and
                    // stages 2 onward get their original mode back.
                    light_list[current_light].shadows = (stage_idx < ZoneNumber) ? LightShadows.None : OriginalLightSettingArray[stage_idx][current_light];
                }
            }
        }
    }

	protected override void Update()
	{
		base.Update();
	}

	private void Awake()
	{
        // Skips filling when not in play mode.
        if (!Application.isPlaying)
        {
            return;
        }

		// Only the first instance to wake fills the shared dictionaries; later ones reuse them
		// until OnDestroy nulls them.
		if (ZoneObjectArray == null)
		{
			ZoneObjectArray = new Dictionary<int, List<GameObject>>();
			FillArray(GameObject.Find("/CONTENT/Items/Zone_Start"), ZoneObjectArray);
			FillArray(GameObject.Find("/CONTENT/ManualElements/Decors"), ZoneObjectArray);
			FillArray(GameObject.Find("/CONTENT/ManualElements/Buildings"), ZoneObjectArray);
			FillArray(GameObject.Find("/CONTENT/Lighting"), ZoneObjectArray);
			FillArray(GameObject.Find("/CONTENT/Tiles"), ZoneObjectArray);
            
			ZoneFXArray = new Dictionary<int, List<GameObject>>();
			FillArray(GameObject.Find("/CONTENT/ManualElements/Effects"), ZoneFXArray);

			ZoneLightArray = new Dictionary<int, List<Light>>();
			OriginalLightSettingArray = new Dictionary<int, List<LightShadows>>();
			// Lighting children feed both the object dictionary and, through their direct child
			// lights, this light dictionary.
			FillArray(GameObject.Find("/CONTENT/Lighting"), ZoneLightArray, OriginalLightSettingArray);
		}
	}
    
	private void FillArray( GameObject parent, Dictionary<int, List<Light>> array_to_fill, Dictionary<int, List<LightShadows>> shadow_array_to_fill)
	{
		foreach (Transform sub_transform in parent.transform)
		{
            // Child names need a digit right after the first '('. Only that one character is
            // parsed, so "Lamp (3)" maps to stage 3.
            int open_par = sub_transform.name.IndexOf('(', 0);
            
            int stage_number;
            List<Light> light_list;
            List<LightShadows> shadow_list;

            stage_number = int.Parse(sub_transform.name[open_par+1].ToString());

            if (array_to_fill.TryGetValue(stage_number, out light_list)
            && shadow_array_to_fill.TryGetValue(stage_number, out shadow_list))
            {
                // Only direct children with a Light component are taken, and deeper descendants
                // are ignored.
                foreach (Transform light_transform in sub_transform)
                {
                    if (light_transform.GetComponent<Light>() != null)
                    {
                        light_list.Add(light_transform.GetComponent<Light>());
                        shadow_list.Add(light_transform.GetComponent<Light>().shadows);
                    }
                }
            }
            else
            {
                light_list = new List<Light>();
                shadow_list = new List<LightShadows>();

                foreach (Transform light_transform in sub_transform)
                {
                    if (light_transform.GetComponent<Light>() != null)
                    {
                        light_list.Add(light_transform.GetComponent<Light>());
                        shadow_list.Add(light_transform.GetComponent<Light>().shadows);
                    }
                }
                array_to_fill.Add(stage_number, light_list);
                shadow_array_to_fill.Add(stage_number, shadow_list);
            }
		}
	}
	private void FillArray(GameObject parent, Dictionary<int, List<GameObject>> array_to_fill)
	{
		foreach (Transform sub_transform in parent.transform)
		{
			int open_par = sub_transform.name.IndexOf('(', 0);

			int stage_number;
			List<GameObject> list;

			// Several children can share a stage number, and they are appended to the same list.
			stage_number = int.Parse(sub_transform.name[open_par + 1].ToString());

			if (array_to_fill.TryGetValue(stage_number, out list))
			{
				list.Add(sub_transform.gameObject);
			}
			else
			{
				list = new List<GameObject>();
				list.Add(sub_transform.gameObject);
				array_to_fill.Add(stage_number, list);
			}
		}
	}

	private void OnDestroy()
	{
		// This one null check covers all four dictionaries, since they are created and cleared
		// together.
		if (OriginalLightSettingArray != null)
		{
			OriginalLightSettingArray.Clear();
			ZoneLightArray.Clear();
			ZoneObjectArray.Clear();
			ZoneFXArray.Clear();

			OriginalLightSettingArray = null;
			ZoneLightArray = null;
			ZoneObjectArray = null;
			ZoneFXArray = null;
		}
	}
}
