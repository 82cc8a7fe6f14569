/*
 * Switches a combat tile's child effects, lights, crystal sets and map icon between a corrupted
 * look and a cleaned look. Awake finds the children by path and calls Initialize to set the
 * corrupted idle state. Hit shows the activation effect. Change switches to the cleaned look and
 * shows the won effect, while DisplayEffect shows the cleaned look with all effects off. Die shows
 * the death effect and starts a timer in Update, which shakes the camera once at 0.35 s and
 * returns the tile to its corrupted start at 4 s.
 */
using UnityEngine;

public class EFFECT_COMBAT_TILE : EFFECT_BASE
{
	private float Timer;
	
	private GameObject EffectIdle;
	private GameObject EffectStart;
	private GameObject EffectDeath;
	private GameObject EffectWon;
	private GameObject LightStart;
	private GameObject LightEnd;
	
	private GameObject CorruptedCrystals;
	private GameObject CleanCrystals;
	
	private bool IsShaking;
	private bool IsReset;
	
	private GameObject MapIcon;
	
	public override void DisplayEffect()
	{
		EffectIdle.SetActive(false);
		EffectStart.SetActive(false);
		EffectDeath.SetActive(false);
		EffectWon.SetActive(false);
		LightStart.SetActive(false);
		LightEnd.SetActive(true);
		CorruptedCrystals.SetActive(false);
		CleanCrystals.SetActive(true);
		
		MapIcon.GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("MapIcons/ICN_map_nest_big_done");
	}
	
	public override void HideEffect()
	{
	}

	public override void PlayLoop()
	{
		Debug.Log("PlayLoop");
	}
	
	public override void Change()
	{
		EffectWon.SetActive(true);
		LightStart.SetActive(false);
		LightEnd.SetActive(true);
		CorruptedCrystals.SetActive(false);
		CleanCrystals.SetActive(true);
		
		MapIcon.GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("MapIcons/ICN_map_nest_big_done");
	}
	
	public override void Die(bool after_reload)
	{
		EffectIdle.SetActive(true);
		EffectDeath.SetActive(true);
		// Setting IsReset starts the Update timer. Initialize clears it, so each Die call runs the
		// death sequence once.
		IsReset = true;
	}

	public override void Hit()
	{
		EffectIdle.SetActive(false);
		EffectStart.SetActive(true);
	}
	
	private void Awake()
	{
		EffectIdle = transform.FindChild("fx_combat_tile_loop").gameObject;
		EffectStart = transform.FindChild("fx_combat_tile_activated").gameObject;
		EffectDeath = transform.FindChild("fx_combat_tile_death").gameObject;
		EffectWon = transform.FindChild("fx_combat_won").gameObject;
		LightStart = transform.FindChild("Light_corrupted").gameObject;
		LightEnd = transform.FindChild("Light_clean").gameObject;
		CorruptedCrystals = transform.FindChild("a_fox_arena/corrupted_crystals").gameObject;
		CleanCrystals = transform.FindChild("a_fox_arena/Clean_crystals").gameObject;
		MapIcon = transform.FindChild("MapIcon_nest").gameObject;
		
		Initialize();
	}

	protected void Update()
	{
		if(IsReset)
		{
			Timer += Time.deltaTime;

			// IsShaking limits the shake to one call per death sequence. Initialize clears it.
			if(!IsShaking && Timer >= 0.35f)
			{
				Camera.main.GetComponent<Camera_Shaking>().CameraShake(0.60f, 0.6f);
				IsShaking = true;
			}
			
			if(Timer >= 4.0f)
			{
				Initialize();
			}
		}
	}
	
	private void Initialize()
	{
		EffectIdle.SetActive(true);
		EffectStart.SetActive(false);
		EffectDeath.SetActive(false);
		EffectWon.SetActive(false);
		LightStart.SetActive(true);
		LightEnd.SetActive(false);
		CorruptedCrystals.SetActive(true);
		CleanCrystals.SetActive(false);

		Timer = 0.0f;
		IsReset = false;
		IsShaking = false;
	}
		
}
