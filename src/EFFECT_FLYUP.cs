/*
 * Awake aims the object at DestinationTransform. After Hit, it moves along that fixed direction
 * with speed rising by Acceleration per second. It is destroyed one second after coming within
 * sqrt(10) units of the destination.
 */
using UnityEngine;
using System;

public class EFFECT_FLYUP : EFFECT_BASE
{
	public float BaseSpeed;
	public float Acceleration;

	public Transform DestinationTransform;

	private Vector3 Direction;

	private bool ItIsActive;

	public override void Die(bool after_reload)
	{
		Destroy (gameObject, 1.0f);
	}
	
	public override void Hit()
	{
		ItIsActive = true;
	}

	private void Awake()
	{
		ItIsActive = false;

		Direction = DestinationTransform.position - transform.position;
		Direction.Normalize ();

		transform.rotation = Quaternion.LookRotation (Direction);
	}

	private void Update()
	{
		if(ItIsActive)
		{
			transform.position += Direction * BaseSpeed * Time.deltaTime;
			BaseSpeed += Acceleration * Time.deltaTime;
			
			if((DestinationTransform.position - transform.position).sqrMagnitude < 10.0f)
			{
				Die(false);
			}
		}
	}
}
