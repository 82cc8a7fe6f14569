/*
 * Moves a spell projectile toward an INTERACTABLE_TEXT target and reports the hit. Fire reparents
 * it under the root object, records the start point and plays a shot sound matching the selected
 * magic. Update then either lerps over a fixed time or flies at constant speed until it nears the
 * centre of the target's bounds. The spell destroys itself on a hit, when it has no target, or
 * when the player dies, and it unsubscribes from the death event when destroyed.
 */
using UnityEngine;

public class EFFECT_SPELL : MonoBehaviour
{
	public float Speed = 10.0f;
	public float TravelTime = 0.5f;
	
	public bool FixedTravelTime;
	public INTERACTABLE_TEXT Target{get;set;}
	
	bool ItIsFired;
	Vector3 StartingPosition;
	float TravelTimer;
	
	public void Fire()
	{
		// Reparenting to the root keeps the flight from following movement of the object it was
		// spawned under.
		transform.parent = GAMEOBJECT_MANAGER.RootObject.transform;
		ItIsFired = true;
		StartingPosition = transform.position;

		PlayShotSound(transform.position);
	}
	
	void Awake()
	{
		ItIsFired = false;	
		GAMEOBJECT_MANAGER.Player.GetComponent<PLAYER_MOVEMENT>().OnPlayerDeath += EFFECT_SPELL_OnPlayerDeath;
	}

	void EFFECT_SPELL_OnPlayerDeath()
	{
		Destroy(gameObject);
	}

	void OnDestroy()
	{
		GAMEOBJECT_MANAGER.Player.GetComponent<PLAYER_MOVEMENT>().OnPlayerDeath -= EFFECT_SPELL_OnPlayerDeath;
	}
	
	void PlayShotSound(Vector3 shot_origin)
	{
		switch(GAMEOBJECT_MANAGER.MagicManager.CurrentSelectedMagic)
		{
		case MAGIC_TYPE.Fire:
			FMOD_StudioSystem.instance.PlayOneShot("event:/Sfx/Shots/Shot_fire", shot_origin, GAMEOBJECT_MANAGER.ProfileManager.GetCurrentProfile().EffectVolume);
			break;
		case MAGIC_TYPE.Ice:
			FMOD_StudioSystem.instance.PlayOneShot("event:/Sfx/Shots/Shot_ice", shot_origin, GAMEOBJECT_MANAGER.ProfileManager.GetCurrentProfile().EffectVolume);
			break;
		case MAGIC_TYPE.Neutral:
			FMOD_StudioSystem.instance.PlayOneShot("event:/Sfx/Shots/Shot_neutral", shot_origin, GAMEOBJECT_MANAGER.ProfileManager.GetCurrentProfile().EffectVolume);
			break;
		case MAGIC_TYPE.Wind:
			FMOD_StudioSystem.instance.PlayOneShot("event:/Sfx/Shots/Shot_wind", shot_origin, GAMEOBJECT_MANAGER.ProfileManager.GetCurrentProfile().EffectVolume);
			break;
		case MAGIC_TYPE.Lightning:
			FMOD_StudioSystem.instance.PlayOneShot("event:/Sfx/Shots/Shot_light", shot_origin, GAMEOBJECT_MANAGER.ProfileManager.GetCurrentProfile().EffectVolume);
			break;
		}
	}
	
	void Start()
	{

	}
	
	void Update()
	{
		if (GAMEOBJECT_MANAGER.GameController != null && GAMEOBJECT_MANAGER.GameController.GameIsPaused)
			return;
		
		if (ItIsFired)
		{
			if (Target != null)
			{
				// Direction is measured before moving, so the arrival test below uses the distance
				// from the position at the start of this frame.
				Vector3 direction = Target.ModelBounds.center - transform.position;
			
				if (FixedTravelTime)
				{
					TravelTimer += Time.deltaTime;
					transform.position = Vector3.Lerp(StartingPosition, Target.ModelBounds.center, TravelTimer / TravelTime);
				} else {
					transform.position += direction.normalized * Speed * Time.deltaTime;
				}
				
				// In constant-speed mode TravelTimer is never advanced, so with a positive
				// TravelTime flight ends only once the target is within 1 unit (squared magnitude
				// below 1).
				if (TravelTimer >= TravelTime || direction.sqrMagnitude < 1.0f)
				{
					Target.SpellHit();
					Destroy(gameObject);
				}
			}
			else
			{
				Destroy(gameObject);
			}
		}
	}
}
