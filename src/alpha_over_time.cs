/*
 * Fades a sprite's material alpha after a delay. It waits TimeToStart seconds, then lerps the
 * alpha over TimeToLive, from 1 to 0 or, when Inverted, from 0 to 1, and destroys the object once
 * both periods have passed.
 */
using UnityEngine;

public class alpha_over_time : MonoBehaviour
{
	public float TimeToLive;
	public float TimeToStart;
	public bool Inverted;
	
	Color StartingColor;
	float Timer;
	
	void Start()
	{
		Timer = 0.0f;
		StartingColor = GetComponent<SpriteRenderer>().material.color;
		if (Inverted)
		{
			StartingColor.a = 0.0f;
			GetComponent<SpriteRenderer>().material.color = StartingColor;
		}
		else
		{
			StartingColor.a = 1.0f;
			GetComponent<SpriteRenderer>().material.color = StartingColor;
		}
	}
	
	void Update()
	{
		if (GAMEOBJECT_MANAGER.GameController.GameIsPaused)
			return;
		
		if (Timer < TimeToLive + TimeToStart)
		{
			Timer += Time.deltaTime;
			
			if (Timer > TimeToStart)
			{
				Color color = StartingColor;
				
				if (Inverted)
				{
					// With TimeToStart 1 and TimeToLive 2, at 2 seconds the fraction is 0.5.
					color.a = Mathf.Lerp(0.0f, 1.0f, (Timer - TimeToStart) / TimeToLive);
				}
				else
				{
					color.a = Mathf.Lerp(1.0f, 0.0f, (Timer - TimeToStart) / TimeToLive);
				}
				
				GetComponent<SpriteRenderer>().material.color = color;
			}
		}
		else
			Destroy(gameObject);
	}
}
