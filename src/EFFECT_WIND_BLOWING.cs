/*
 * Moves a wind gust from StartPosition along Direction, speeding up as its timer grows, and
 * activates a step on any windmill it touches, passing an identifier unique to this gust. It
 * destroys itself after ten unpaused seconds.
 */
using UnityEngine;
using System;

public class EFFECT_WIND_BLOWING : MonoBehaviour
{
	public float WindSpeed;
	
	internal Vector3 StartPosition;
	internal Vector3 Direction;
	
	float Timer;
	Guid EffectIdentifier;
	
	void OnTriggerEnter(Collider other)
	{
		INTERACTABLE_WINDMILL windmill = other.gameObject.GetComponent<INTERACTABLE_WINDMILL>();
		if (windmill != null)
		{
			windmill.ActivateStep(EffectIdentifier);
		}
	}

	void Start()
	{
		EffectIdentifier = Guid.NewGuid();
		transform.position = StartPosition;
	}
	
	void Update()
	{
		if (GAMEOBJECT_MANAGER.GameController != null && GAMEOBJECT_MANAGER.GameController.GameIsPaused)
			return;
		
		Timer += Time.deltaTime;
		
		transform.position += Direction * Timer * WindSpeed;
		
		if (Timer >= 10.0f)
			Destroy(gameObject);
	}
}
