/*
 * Launches fireballs along a parabolic arc between random points near the child sphere colliders
 * named start and end. Update switches between two phases. In the idle phase it counts toward an
 * activation time picked in Awake. In the active phase it moves the fireball along SampleParabola
 * for TimeToTravel seconds. A splash spawns wherever the fireball crosses height 0, and at the end
 * of the flight the fireball is destroyed and the idle count restarts.
 */
using UnityEngine;

public class EFFECT_FIREBALL : MonoBehaviour 
{
	private float	ActualActivationTime;
	private float	ActivationIntervalTimer;
	private float	TravelTimer;	
	private float	ParabolaHeight;	

	private GameObject	Fireball;
	private bool ItIsActive;

	private Vector3 StartingPoint;
	private Vector3 DestinationPoint;
	
	public float	TimeToTravel = 2.0f;
	
	public float	ActivationInterval = 5.0f;
	public float	MaximumActivationInterval = 10.0f;

	public float	MinimumHeight = 4.0f;
	public float	MaximumHeight = 10.0f;
	
	public string	ModelPath = "Effects/fx_lava_ball";
	public string	SplashPath = "Effects/fx_lava_ball_splash";

	private void Awake()
	{
		// This is picked once, so every launch of this instance waits the same time, between 5 and
		// 10 s with the defaults.
		ActualActivationTime = Random.Range(ActivationInterval, MaximumActivationInterval);
	}

	private void RandomizePoints()
	{
		SphereCollider StartCollider = transform.FindChild ("start").GetComponent<SphereCollider> ();
		SphereCollider EndCollider = transform.FindChild ("end").GetComponent<SphereCollider> ();

		Vector2 RandomCircleStart = Random.insideUnitCircle * StartCollider.radius;
		Vector2 RandomCircleEnd = Random.insideUnitCircle * EndCollider.radius;
		
		StartingPoint = StartCollider.bounds.center;
		StartingPoint.x += RandomCircleStart.x;
		StartingPoint.y += -1;
		StartingPoint.z += RandomCircleStart.y;
		
		DestinationPoint = EndCollider.bounds.center;
		DestinationPoint.x += RandomCircleEnd.x;
		// The end height is set to an absolute -1, while the start is lowered by 1 from its
		// center, so the arc ends below the splash height of 0.
		DestinationPoint.y = -1;
		DestinationPoint.z += RandomCircleEnd.y;
		
		ParabolaHeight = Random.Range (MinimumHeight, MaximumHeight);
	}

	private Vector3 SampleParabola(Vector3 start, Vector3 end, float height, float t)
	{
		// Maps t from [0,1] to [-1,1], so the factor -p*p+1 is 0 at both ends and 1 at the middle.
		// For example, t = 0.25 gives p = -0.5 and a lift of 0.75 * height.
		float Parabola = t * 2.0f - 1.0f;
		if (Mathf.Abs (start.y - end.y) < 0.1f)
		{
			//start and end are roughly level, pretend they are - simpler solution with less steps
			Vector3 travelDirection = end - start;
			Vector3 result = start + t * travelDirection;
			result.y += (-Parabola * Parabola + 1) * height;
			return result;
		}
		else 
		{
			//start and end are not level, gets more complicated
			Vector3 travelDirection = end - start;
			Vector3 levelDirection = end - new Vector3(start.x, end.y, start.z);
			// When the ends are at different heights, the lift direction is perpendicular to the
			// travel line in its vertical plane. The sign is flipped when the end is higher than
			// the start.
			Vector3 right = Vector3.Cross(travelDirection, levelDirection);
			Vector3 up = Vector3.Cross(right, travelDirection);
			if (end.y > start.y) up = -up;
			Vector3 result = start + t * travelDirection;
			result += ((-Parabola * Parabola + 1) * height) * up.normalized;
			return result;
		}
	}

	private void SpawnFireball()
	{
		Fireball = Instantiate(Resources.Load(ModelPath) as GameObject);
		RandomizePoints();
		
		FMOD_StudioSystem.instance.PlayOneShot("event:/Sfx/Background/Fireballs", StartingPoint, GAMEOBJECT_MANAGER.ProfileManager.GetCurrentProfile().EffectVolume);
		Fireball.transform.parent = transform;
		Fireball.transform.position = StartingPoint;
	}

	private void SpawnSplashEffect(Vector3 position)
	{
		GameObject SplashEffect = Instantiate(Resources.Load(SplashPath) as GameObject);
		SplashEffect.transform.position = position;
		Destroy (SplashEffect, 2.0f);
	}

	private void Update()
	{
		if (ItIsActive)
		{
			Vector3 PreviousPosition = Fireball.transform.position;

			TravelTimer += Time.deltaTime;
			Fireball.transform.position = SampleParabola(StartingPoint, DestinationPoint, ParabolaHeight, TravelTimer / TimeToTravel);

			// A change of sign in y between frames gives one splash for each crossing of height 0,
			// not one for every frame spent below it.
			if ((PreviousPosition.y < 0.0f && Fireball.transform.position.y >= 0.0f) || (PreviousPosition.y >= 0.0f && Fireball.transform.position.y < 0.0f))
			{
				// Check whever passing the line
				Vector3 SplashPosition = Fireball.transform.position;
				SplashPosition.y = 0.0f;
				SpawnSplashEffect(SplashPosition);
			}
			
			if(TravelTimer >= TimeToTravel)
			{
				ItIsActive = false;
				ActivationIntervalTimer = 0.0f;
				Destroy (Fireball, 1.0f);
				Fireball = null;
			}
		}
		else
		{
			ActivationIntervalTimer += Time.deltaTime;
			
			if (ActivationIntervalTimer >= ActualActivationTime && Fireball == null)
			{
				ItIsActive = true;
				TravelTimer = 0.0f;

				SpawnFireball();
			}
		}
	}
}
