/*
 * Moves an ambient critter around its spawner: it idles, sometimes roams, flees from colliders
 * that touch its trigger, and walks back to its anchor. Setup supplies the anchor and the leash
 * radius, taken from the spawner's SphereCollider. Update runs a small state machine over the
 * fleeing, going-home and roaming flags. Subclasses enter the fleeing state through Flee from
 * their trigger callbacks. Fleeing or roaming past the radius switches to going home, and movement
 * stays on the XZ plane while driving the animator's IsRunning bool.
 */
using UnityEngine;

public class EFFECT_CRITTER : MonoBehaviour, ISpawnedEffect
{
	#region Public Members

	/// <summary>
	/// A roam ends once RoamingTimer reaches RoamingWaitTime + RoamingDuration ± RoamingVariation;
	/// with the defaults, between 15.25 and 15.75 seconds of accumulated time.
	/// </summary>
	public float RoamingDuration = 0.5f;
	public float RoamingVariation = 0.25f;
	public float FleeingDuration = 1.0f;
	public float FleeingDurationVariation = 0.5f;
	public float MovementSpeed;
	/// <summary>
	/// Seconds during which flee triggers received while going home only restart the trip home.
	/// </summary>
	public float FleeWaitTime = 2f;
	/// <summary>
	/// Idle seconds before the walk home actually starts.
	/// </summary>
	public float GoHomeWaitTime = 10f;
	public float RoamingWaitTime = 15f;

	#endregion

	#region Protected Members

	protected Animator CritterAnimator;
	protected Vector3 DesiredDirection;
	protected float FleeTimer;
	protected float FinalFleeDuration;
	protected bool ItIsFleeing;
	protected bool ItIsGoingHome;
	protected bool ItIsRoaming;
	protected float DistanceFromSpawnerLimit;

	#endregion

	#region Public Methods

	public void Setup(EFFECT_SPAWNER spawner)
	{
		AnchorPoint = spawner.transform.position;
		DistanceFromSpawnerLimit = spawner.GetComponent<SphereCollider>().radius;
	}

	#endregion

	#region Private Members

	private Vector3 AnchorPoint;
	private Vector2 DirectionRandom;
	private float FleeWaitTimer;
	private float GoHomeWaitTimer;

	private float RoamingTimer;
	private float FinalRoamingTimer;

	#endregion

	#region Protected Methods

	/// <summary>
	/// On enter, a new random offset of radius up to 0.5 is chosen, and stay calls reuse it so the
	/// heading stays steady during contact. Fleeing from a collider at relative (0,0,-1) with
	/// offset (0.3,-0.2) gives (0.3,0,0.8), which normalizes to about (0.35,0,0.94). Each call
	/// resets FleeTimer, so flight lasts while contact continues.
	/// </summary>
	protected void Flee(Collider other, bool it_is_trigger_enter)
	{
		if(it_is_trigger_enter)
		{
			DirectionRandom = Random.insideUnitCircle / 2f;
		}
		if(!ItIsGoingHome)
		{

			DesiredDirection = transform.position - other.transform.position;
			DesiredDirection.y = 0f;
			DesiredDirection.Normalize();

			DesiredDirection.x += DirectionRandom.x;
			DesiredDirection.z += DirectionRandom.y;
			DesiredDirection.Normalize();

			FinalFleeDuration = FleeingDuration + Random.Range(0f, FleeingDurationVariation);
		}
		else if(it_is_trigger_enter)
		{
			FleeWaitTimer = 0f;
		}
		FleeTimer = 0;
		ItIsFleeing = true;
	}

	protected virtual void Update()
	{
		// We must see if the game is not yet ready when on the first scene.
		if (GAMEOBJECT_MANAGER.GameController != null && GAMEOBJECT_MANAGER.GameController.GameIsPaused == true)
		{
			CritterAnimator.SetBool("IsRunning", false);
			return ;
		}
		// if the creature is going home, we will check if the wait is over since flight to handle the waiting
		if (ItIsGoingHome == true && ItIsFleeing == true)
		{
			FleeWaitTimer += Time.deltaTime;
			CritterAnimator.SetBool("IsRunning", false);
			if(FleeWaitTimer < FleeWaitTime)
			{
				GoHome();
				ItIsFleeing = false;
			}
			else{
				FleeWaitTimer = 0f;
				ItIsGoingHome = false;
			}
		}
		else if(ItIsGoingHome == true)
		{
			UpdateGoingHome();
		}
		else if(ItIsFleeing == true)
		{
			UpdateFleeing();
		}
		else
		{
			UpdateRoaming();
		}
	}

	#endregion

	#region MonoBehaviour

	// Use this for initialization
	void Awake()
	{
		ItIsFleeing = false;
		CritterAnimator = GetComponent<Animator>();
	}

	private void GoHome()
	{
		DesiredDirection = AnchorPoint - transform.position;
		DesiredDirection.y = 0f;
		DesiredDirection.Normalize();
		ItIsGoingHome = true;
		GoHomeWaitTimer = 0f;
	}

	/// <summary>
	/// The next position is tested before moving, so a step that would leave the radius becomes a
	/// trip home instead.
	/// </summary>
	private void UpdateFleeing()
	{
		Vector3 movement_vector = this.DesiredDirection * MovementSpeed * Time.deltaTime;
		FleeTimer += Time.deltaTime;

		if (Vector3.Distance(AnchorPoint, transform.position + movement_vector) > DistanceFromSpawnerLimit)
		{
			GoHome();
		}
		else if (FleeTimer >= FinalFleeDuration)
		{
			ItIsFleeing = false;
			CritterAnimator.SetBool("IsRunning", false);
		}
		else
		{
			transform.position += movement_vector;
			transform.rotation = Quaternion.LookRotation(DesiredDirection);
			CritterAnimator.SetBool("IsRunning", true);
		}
	}

	/// <summary>
	/// After the wait, each frame moves along the previous frame's heading and then re-aims at the
	/// anchor. It stops once within 2.5 units, with no radius check.
	/// </summary>
	private void UpdateGoingHome()
	{
		GoHomeWaitTimer += Time.deltaTime;

		if(GoHomeWaitTimer >= GoHomeWaitTime)
		{
			Vector3 movement_vector = this.DesiredDirection * MovementSpeed * Time.deltaTime;
			DesiredDirection = AnchorPoint - transform.position;
			DesiredDirection.Normalize();
			transform.position += movement_vector;
			transform.rotation = Quaternion.LookRotation(DesiredDirection);
			CritterAnimator.SetBool("IsRunning", true);
			if(Vector3.Distance(AnchorPoint, transform.position) < 2.5f)
			{
				ItIsGoingHome = false;
				CritterAnimator.SetBool("IsRunning", false);
			}
		}
	}

	/// <summary>
	/// A roam nudges the current heading, left over from the last flee or trip home, by a random
	/// offset. RoamingTimer is reset only when a roam completes, and IsRunning is not set while
	/// roaming.
	/// </summary>
	private void UpdateRoaming()
	{
		RoamingTimer += Time.deltaTime;
		if(!ItIsRoaming && RoamingTimer >= RoamingWaitTime)
		{
			Vector2 direction_random = Random.insideUnitCircle / 2f;
			ItIsRoaming = true;

			DesiredDirection.x += direction_random.x;
			DesiredDirection.y = 0f;
			DesiredDirection.z += direction_random.y;
			DesiredDirection.Normalize();
			FinalRoamingTimer = RoamingWaitTime + RoamingDuration + Random.Range(-RoamingVariation, RoamingVariation);
		}
		if(ItIsRoaming)
		{
			Vector3 movement_vector = this.DesiredDirection * MovementSpeed * Time.deltaTime;
			if(Vector3.Distance(AnchorPoint, transform.position + movement_vector) > DistanceFromSpawnerLimit)
			{
				ItIsRoaming = false;
				GoHome();
			}
			else
			{
				transform.position += movement_vector;
				transform.rotation = Quaternion.LookRotation(DesiredDirection);
				if(RoamingTimer >= FinalRoamingTimer)
				{
					ItIsRoaming = false;
					RoamingTimer = 0f;
				}
			}
		}
	}
	#endregion
}
