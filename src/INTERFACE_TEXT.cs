using UnityEngine;
using UnityEngine.UI;

// This script resets the word-playout for any continue tutorial continue thingy... 
// Basically, simply resets the Playout index...
// Simple, right?
public class INTERFACE_TEXT : INTERACTABLE_UI_TEXT 
{
	// Use this for initialization
    protected override void Awake()
    {
        base.Awake();

        OnCurrentModeChanged += INTERFACE_TEXT_OnCurrentModeChanged;
    }

	protected override void Start () 
    {
        base.Start();

        ChangeRenderer(true);
	}

    protected override int GetNumberOfWordsRequired()
    {
        return 1;
    }

    // Quite an evil way but...
    internal void Disable()
    {
        // Don't do a thing!
    }

    void INTERFACE_TEXT_OnCurrentModeChanged(INTERACTABLE_OBJECT.INTERACTION_MODE new_mode, INTERACTABLE_OBJECT.INTERACTION_MODE previous_mode)
    {
        Debug.Log("INTERFACE_TEXT_OnCurrentModeChanged from '" + previous_mode + " to: '" + new_mode);

        if(new_mode == INTERACTABLE_OBJECT.INTERACTION_MODE.Changing)
        {
            // Reset the word playout (so we can use the text again...)
            ResetWords();
            // Invoke onclick permanently ...  .. 
            GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        }
    }

}
