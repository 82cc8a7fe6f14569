/*
 * Drives a wind blast that moves its parent along Direction while its scale goes through four
 * phases. It grows to 1 over ScaleUpTime, grows at ScaleUpSpeed up to the skill manager's wind
 * scale, and holds for StayTime. It then shrinks and destroys the parent. Enemies entering its
 * trigger are knocked back and counted, and the count is sent to Steam stats when they are
 * available. Activate supplies the direction and the maximum scale.
 */
using UnityEngine;

public class EFFECT_WIND_REPULSION : MonoBehaviour
{
	public float ScaleUpTime = 0.25f;
	public float ScaleUpSpeed = 1.0f;
	public float StayTime = 1.0f;
	public float ScaleDownTime = 1.0f;
	
	public float KnockbackDuration = 2.5f;
	public float KnockbackStrengh = 2.5f;
	public float WindSpeed = 2.5f;
	
	PHASE CurrentPhase;
	float CurrentScale;
	Vector3 Direction;
	Vector3 StartingPosition;
	float MaximumScale;
	float PhaseTimer;
	
	public void Activate(Vector3 direction)
	{
		Direction = direction;
		StartingPosition = transform.position;
		MaximumScale = GAMEOBJECT_MANAGER.SkillManager.GetWindScale();
	}
	
	void Awake()
	{
		transform.localScale = Vector3.zero;
		StartingPosition = transform.position;
		CurrentPhase = PHASE.ScaleUp;
	}
	
	void OnTriggerEnter(Collider other)
	{
		COMBAT_ENEMY enemy = other.gameObject.GetComponent<COMBAT_ENEMY>();
		if (enemy != null)
		{
			// The vector points from the enemy toward where the blast started, not toward its
			// current position.
			Vector3 hit_direction = StartingPosition - enemy.transform.position;
			hit_direction.Normalize();
			
			enemy.KnockBackAfterWind(hit_direction, KnockbackDuration, KnockbackStrengh);
			GAMEOBJECT_MANAGER.StatisticsManager.EnemyPushedCount++;
		}

		if (SteamManager.Initialized)
		{
			if (GAMEOBJECT_MANAGER.GameController.StatsReceived)
				Steamworks.SteamUserStats.SetStat("enemies_pushed", GAMEOBJECT_MANAGER.StatisticsManager.EnemyPushedCount);
		}
	}
	
	void Update()
	{
		if (GAMEOBJECT_MANAGER.GameController != null && GAMEOBJECT_MANAGER.GameController.GameIsPaused)
			return;
		
		PhaseTimer += Time.deltaTime;
		
		// The parent is moved, not this object, so the scaled child travels with it.
		transform.parent.position += Direction * WindSpeed * Time.deltaTime;
		
		switch(CurrentPhase)
		{
		case PHASE.ScaleUp:
			// With ScaleUpTime 0.25, after 0.1 seconds the scale is 0.4.
			CurrentScale = PhaseTimer / ScaleUpTime;
			CurrentScale = Mathf.Min(1.0f, CurrentScale);
			
			if (PhaseTimer >= ScaleUpTime)
			{
				CurrentScale = 1.0f;
				CurrentPhase = PHASE.PowerUp;
				// PhaseTimer is reset at each transition so that every phase measures its own
				// elapsed time.
				PhaseTimer = 0.0f;
			}
			
			transform.localScale = new Vector3(CurrentScale, CurrentScale, CurrentScale);
			break;
			
		case PHASE.PowerUp:
			// With ScaleUpSpeed 1 and a maximum of 3, growing from 1 to 3 takes about two seconds.
			CurrentScale += ScaleUpSpeed * Time.deltaTime;
			if (CurrentScale >= MaximumScale)
			{
				CurrentScale = MaximumScale;
				CurrentPhase = PHASE.Stay;
				PhaseTimer = 0.0f;
			}
			
			transform.localScale = new Vector3(CurrentScale, CurrentScale, CurrentScale);
			break;
		
			
		case PHASE.Stay:
			if (PhaseTimer >= StayTime)
			{
				PhaseTimer = 0.0f;
				CurrentPhase = PHASE.ScaleDown;
			}
			break;
			
		case PHASE.ScaleDown:
			// With MaximumScale 3 and ScaleDownTime 1, half a second in gives scale 1.5. Destroy
			// takes effect at the end of the frame, so the scale below is still applied once.
			CurrentScale = MaximumScale * (1.0f - PhaseTimer / ScaleDownTime);
			if (PhaseTimer >= ScaleDownTime)
				Destroy(transform.parent.gameObject);
			
			transform.localScale = new Vector3(CurrentScale, CurrentScale, CurrentScale);
			break;
		}
	}

	enum PHASE
	{
		ScaleUp,
		PowerUp,
		Stay,
		ScaleDown
	}
}
