/*
 * Places the bird on a random horizontal ring 30 to 40 units from the player, at a height of 4.5
 * to 10. It then flies in a straight line at Speed on every frame the game is not paused, and is
 * destroyed after TimeToLive seconds.
 */
using UnityEngine;

public class EFFECT_CRITTER_BIRD : MonoBehaviour
{
	#region Public Members

	public float TimeToLive = 15f;
	public float Speed = 2f;

	#endregion

	#region Private Members

	private Vector3 MovementDirection;
	private float TimeToLiveTimer;

	#endregion

	#region MonoBehaviour

	void Awake()
	{
		Vector3 center_direction  = Random.onUnitSphere;
		center_direction.y = 0f;
		center_direction.Normalize();
		center_direction *= Random.Range(30f, 40f);
		center_direction.y = Random.Range(4.5f, 10f);

		Vector3 spawn_position = GAMEOBJECT_MANAGER.Player.transform.position + center_direction;

		// A random offset of up to 10 units minus the spawn offset aims the bird roughly back
		// across the player's position. Flattening it keeps the bird at its spawn height.
		MovementDirection = Random.onUnitSphere * 10f - center_direction;
		MovementDirection.y = 0f;
		MovementDirection.Normalize();
		transform.position = spawn_position;
		transform.rotation = Quaternion.LookRotation(MovementDirection);
	}
	
	void Start()
	{
	}

	void Update()
	{
		// We must see if the game is not yet ready when on the first scene.
		if (GAMEOBJECT_MANAGER.GameController != null && GAMEOBJECT_MANAGER.GameController.GameIsPaused == true)
		{
			return ;
		}

		transform.position += MovementDirection * Speed * Time.deltaTime;

		// The timer only runs on unpaused frames, so pausing does not use up the bird's lifetime.
		TimeToLiveTimer += Time.deltaTime;
		if(TimeToLiveTimer >= TimeToLive)
		{
			Destroy(gameObject);
		}
	}
	#endregion
}
