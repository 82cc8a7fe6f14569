/*
 * Scrolls this object upward at ScrollingSpeed units per second for CreditsScrollTime seconds and
 * then waits CreditsWaitTime more. After that it marks the game completed, saves and loads the
 * main menu.
 */
using UnityEngine;

public class EFFECT_CREDITS_ROLL : MonoBehaviour 
{
	public float ScrollingSpeed;
	public float CreditsScrollTime = 79.0f;
	public float CreditsWaitTime = 5.0f;
	private float CreditsTimer;
	private bool ItIsChanging;
	
	// Use this for initialization
	private void Start () 
	{
		CreditsTimer = 0.0f;
	}
	
	// Update is called once per frame
	private void Update () 
	{
		CreditsTimer += Time.deltaTime;
		if(CreditsTimer < CreditsScrollTime)
		{
			Vector3 ScrollingAxis = new Vector3(0.0f,ScrollingSpeed * Time.deltaTime);
			
			transform.position += ScrollingAxis;
		} 
		else if(CreditsTimer >= (CreditsScrollTime + CreditsWaitTime) && !ItIsChanging)
		{
			// The flag is set first so that the save and the scene load run only once while Update
			// keeps being called.
			ItIsChanging = true;
			GAMEOBJECT_MANAGER.GameController.GameIsCompleted = true;
			GAMEOBJECT_MANAGER.GameController.Save ();

			GAMEOBJECT_MANAGER.GameController.LoadScene("Scene_main_menu");
		}
	}
}
