using UnityEngine;

public class EFFECT_CRITTER_CROW : EFFECT_CRITTER
{
	#region Public Members

	public float TakeOffTime = 0.5f;

	#endregion

	#region Private Members

	private Collider OtherCollider;

	#endregion

	#region MonoBehaviour

	// Update is called once per frame
	protected override void Update()
	{
		// We must see if the game is not yet ready when on the first scene.
		if (GAMEOBJECT_MANAGER.GameController != null && GAMEOBJECT_MANAGER.GameController.GameIsPaused == true)
		{
			return ;
		}

		if (ItIsFleeing == true)
		{
			FleeTimer += Time.deltaTime;
			if(FleeTimer > TakeOffTime)
			{
				DesiredDirection.y = 0f;
			}
			Vector3 movement_vector = this.DesiredDirection * MovementSpeed * Time.deltaTime;
			transform.position += movement_vector;
		}
	}

	private void CrowTakeOff()
	{
		Flee(OtherCollider, true);
		DesiredDirection.y += 0.5f;
		transform.rotation = Quaternion.LookRotation(DesiredDirection, Vector3.up);
	}

	private void OnTriggerEnter(Collider other)
	{
		if (other.tag == "Player")
		{
			OtherCollider = other;
			CritterAnimator.SetBool("IsFlying", true);
		}
	}
	#endregion
}
