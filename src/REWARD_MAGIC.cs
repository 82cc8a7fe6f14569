/*
 * When activated, this reward calls ReceivePower on the player's PLAYER_MOVEMENT, shows a pickup
 * effect just above the player and unlocks MagicType in the magic manager. Update then runs a
 * two-stage timed sequence. First the magic source model shrinks over TimeToWait. Then a death
 * effect appears, the model is hidden, and a "_destruction" material value ramps up until
 * SecondaryTimeToWait, when the effect and model are destroyed and the ground renderer is hidden.
 * Awake looks up every object by name under this component's parent, so it must sit under a parent
 * that holds those children.
 */
using UnityEngine;

public class REWARD_MAGIC : REWARD
{
	public MAGIC_TYPE MagicType;
	
	private bool ItIsActive = false;
	private bool FirstStepDone = false;
	public float TimeToWait = 2.3f;
	public float SecondaryTimeToWait = 1.15f;
	
	GameObject MagicSourceEffect;
	GameObject MagicSourceDeathEffect;
	GameObject MagicSourceModel;
	GameObject MagicSourceGroundModel;
	
	private float Timer;
	private float SecondaryTimer;
//-----------------------------------------------------------------------------
	protected override void ActivateAfterDelay (bool it_is_after_reload)
	{
		GAMEOBJECT_MANAGER.Player.GetComponent<PLAYER_MOVEMENT>().ReceivePower();
	
		// The 0.65 offset on the y axis lifts the effect from the player's pivot up to about body
		// height.
		MagicSourceEffect.transform.position = GAMEOBJECT_MANAGER.Player.transform.position + new Vector3(0.0f, 0.65f, 0.0f);
		MagicSourceEffect.SetActive(true);
		ItIsActive = true;
		
		GAMEOBJECT_MANAGER.MagicManager.UnlockMagic(MagicType);
	}
//-----------------------------------------------------------------------------
	protected override void Update ()
	{
		base.Update();
		
		if(ItIsActive)
		{
			Timer += Time.deltaTime;
			
			// Vector3.Lerp clamps its fraction, so the scale stops at zero. With the default 2.3
			// s, at Timer = 1.15 the model is at half size.
			MagicSourceModel.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, Timer / TimeToWait);
			
			if(Timer >= TimeToWait)
			{
				// SecondaryTimer only advances after the first stage is over, so it measures time
				// since the shrink finished.
				SecondaryTimer += Time.deltaTime;
				
				// FirstStepDone makes the death effect and the hiding of the model run once, not
				// on every frame of the second stage.
				if(!FirstStepDone)
				{
					MagicSourceDeathEffect.SetActive(true);
					transform.parent.Find("a_magic_source").gameObject.SetActive(false);
					FirstStepDone = true;
				}
						
				// The divisor is a fixed 1.75, not SecondaryTimeToWait. With the defaults the
				// value reaches about 1.15 / 1.75 ≈ 0.66 when the sequence ends.
				GetComponentInParent<Renderer>().material.SetFloat("_destruction", SecondaryTimer / 1.75f);
						
				if(SecondaryTimer >= SecondaryTimeToWait)
				{
					Destroy(MagicSourceEffect);
					Destroy(MagicSourceModel);
					MagicSourceGroundModel.GetComponent<Renderer>().enabled = false;
					
					// Clearing the flag stops all further Update work, so Destroy is not called
					// again on objects already destroyed.
					ItIsActive = false;
				}
			}
		}	
	}
//-----------------------------------------------------------------------------
	void Awake()
	{
		ItIsActive = false;
		MagicSourceEffect = transform.parent.Find("fx_GetMagicSource").gameObject;
		MagicSourceEffect.SetActive(false);
		MagicSourceDeathEffect = transform.parent.Find("fx_corruption_death").gameObject;
		MagicSourceDeathEffect.SetActive(false);
		MagicSourceModel = transform.parent.Find("a_magic_source").gameObject;
		MagicSourceGroundModel = transform.parent.gameObject;
		
		SecondaryTimer = 0.0f;
	}
//-----------------------------------------------------------------------------
	void OnTriggerEnter(Collider other)
	{
		if(other.CompareTag("Player"))
		{
		}
	}
}
