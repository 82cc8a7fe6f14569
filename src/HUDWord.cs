using UnityEngine;
using UnityEngine.UI;

public class HUDWord : MonoBehaviour
{
    private Text HudText;

	// Use this for initialization

	private void Awake()
	{
	    HudText = GetComponent<Text>();
	}
	
	// Update is called once per frame
	private void Update()
	{
        if(GAMEOBJECT_MANAGER.GameController!=null && GAMEOBJECT_MANAGER.GameController.GameIsPaused)
        {
            return;
        }

        HudText.text = GAMEOBJECT_MANAGER.TypingManager.CurrentTyping;
	}
}
