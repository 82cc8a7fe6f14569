/*
 * Shows one of two tutorial child groups, classic or gamer, depending on which control set the
 * player is pressing. Awake finds both children, builds a list of four controls for each set and
 * starts with the classic group shown. Each Update then polls the first key bound to every control
 * and shows the group whose keys are held.
 */
using UnityEngine;
using System.Collections.Generic;

public class PLAYER_TUTORIAL_DISPLAYER : MonoBehaviour {
    
    private List<CONTROL_NAME> ClassicControlArray;
    private List<CONTROL_NAME> GamerControlArray;

    private GameObject GamerControls;
    private GameObject ClassicControls;
    
    private void Awake()
    {
        GamerControls = transform.Find("tutorial_gamer").gameObject;
        ClassicControls = transform.Find("tutorial_classic").gameObject;
        
        ClassicControlArray = new List<CONTROL_NAME>(4);
        GamerControlArray = new List<CONTROL_NAME>(4);

        ClassicControlArray.Add(CONTROL_NAME.LeftDown);
        ClassicControlArray.Add(CONTROL_NAME.LeftUp);
        ClassicControlArray.Add(CONTROL_NAME.RightDown);
        ClassicControlArray.Add(CONTROL_NAME.RightUp);

        GamerControlArray.Add(CONTROL_NAME.AltDown);
        GamerControlArray.Add(CONTROL_NAME.AltLeft);
        GamerControlArray.Add(CONTROL_NAME.AltRight);
        GamerControlArray.Add(CONTROL_NAME.AltUp);

        ClassicControls.SetActive(true);
        GamerControls.SetActive(false);
    }
    
    private void Update()
    {
		bool classic_is_used = false;
		bool gamer_is_used = false;

		foreach (var control in ClassicControlArray)
		{
			// Only the first key bound to each control is polled, and the loop stops at the first
			// held key.
			if (Input.GetKey(GAMEOBJECT_MANAGER.ControlsManager.GetControlKey(control)[0]))
			{
				classic_is_used = true;
				break;
			}
		}
		foreach (var control in GamerControlArray)
		{
			if (Input.GetKey(GAMEOBJECT_MANAGER.ControlsManager.GetControlKey(control)[0]))
			{
				gamer_is_used = true;
				break;
			}
		}

		// When keys from both sets are held the classic group wins; when none are held the group
		// shown last stays visible.
		if (classic_is_used) 
		{
			ClassicControls.SetActive(true);
			GamerControls.SetActive(false);
		}
		else if (gamer_is_used)
		{
			ClassicControls.SetActive(false);
			GamerControls.SetActive(true);
		}
    }
}
