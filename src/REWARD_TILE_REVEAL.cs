/*
 * Activation reveals tiles on layer LayerIndex at RevealSpeed. When UseColliderForZone is set and
 * a collider exists, it reveals only inside this object's own collider; otherwise it reveals
 * across the whole layer and also unlocks it. Unless the activation comes from a reload or
 * ItMustPlaySound is off, it plays a deploy sound and starts a timer, so Update plays a second
 * sound once, 2.75 seconds later.
 */
using UnityEngine;

public class REWARD_TILE_REVEAL : REWARD
{
	public int LayerIndex = -1;
	public float RevealSpeed = 75.0f;
	public bool UseColliderForZone;
	public bool ItMustPlaySound = true;
	
	private bool ItIsActive;
	private Collider RevealZone;
	private float SecondSoundTimer = 0.0f;
	float SecondSoundTime = 2.75f;
//-----------------------------------------------------------------------------
	protected override void ActivateAfterDelay (bool it_is_after_reload)
	{
		if(!it_is_after_reload && ItMustPlaySound)
		{
			SecondSoundTimer = 0.0f;
			ItIsActive = true;
			FMOD_StudioSystem.instance.PlayOneShot("event:/Sfx/Background/Tile Deploy", transform.position, GAMEOBJECT_MANAGER.ProfileManager.GetCurrentProfile().EffectVolume);
		}
		
		// Without a collider, the zone option falls back to revealing and unlocking the whole
		// layer.
		if(UseColliderForZone && RevealZone != null)
		{
			GAMEOBJECT_MANAGER.TileManagerLayer.RevealTilesInCollider(LayerIndex, RevealZone, RevealSpeed);
		}
		
		else
		{
			GAMEOBJECT_MANAGER.TileManagerLayer.RevealTilesLayer(LayerIndex, RevealSpeed);
			GAMEOBJECT_MANAGER.TileManagerLayer.UnlockLayer(LayerIndex);
		}
	}
	
//-----------------------------------------------------------------------------
	protected override void Update ()
	{
		base.Update ();
		
		if(ItIsActive)
		{
			SecondSoundTimer += Time.deltaTime;
			
			if(SecondSoundTimer >= SecondSoundTime)
			{
				FMOD_StudioSystem.instance.PlayOneShot("event:/Sfx/Background/Bgrd Pop", transform.position, GAMEOBJECT_MANAGER.ProfileManager.GetCurrentProfile().EffectVolume);
				ItIsActive = false;
			}
		}
	}
//-----------------------------------------------------------------------------
	void Awake()
	{
		RevealZone = GetComponent<Collider>();
	}
}
