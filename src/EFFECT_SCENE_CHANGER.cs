/*
 * Animates a scene-change tile: the EFFECT_BASE overrides switch a looping particle effect, a
 * completion burst and a light pillar on or off, while Update bobs a base light above its rest
 * position. Awake must run first because it finds each child by a fixed path and stores that rest
 * position.
 */
using UnityEngine;

public class EFFECT_SCENE_CHANGER : EFFECT_BASE
{	
	Transform BaseLight;
	Vector3 BaseLightOrigin;
	ParticleSystem EnteringFx;
	ParticleSystem DoneFx;
	GameObject LightPillar;

	
	public float LightEffectSpeed = 2.0f;
	public float LightEffectAmplitude = 0.75f;

	float LightTimer;
	
	
	public override void Change()
	{
		EnteringFx.Play();
		LightPillar.SetActive(false);
	}
	
	public override void Die(bool after_reload)
	{
		EnteringFx.Stop();
		DoneFx.Play();
		LightPillar.SetActive(false);
	}
	
	public override void DisplayEffect()
	{
		EnteringFx.Stop();
		BaseLight.gameObject.SetActive(true);
		LightPillar.SetActive(true);
	}
	
	public override void HideEffect()
	{
		BaseLight.gameObject.SetActive(false);
		LightPillar.SetActive(false);
	}
	
	public override void Hit()
	{

	}
	
	public override void PlayLoop()
	{

	}
	
	
	void Awake()
	{
		EnteringFx = transform.Find ("a_teleporter_tile/fx_paperbands_loop").GetComponent<ParticleSystem>();
		DoneFx = transform.Find ("a_teleporter_tile/Enter_activated").GetComponent<ParticleSystem>();
		LightPillar = transform.Find("a_collectables_light2").gameObject;

		BaseLight = transform.Find("bottom_light");
		BaseLightOrigin = BaseLight.position;
		
		LightTimer = 0.0f;
	}
	
	void Update()
	{
		if (!Application.isPlaying || GAMEOBJECT_MANAGER.GameController.GameIsPaused)
			return;

		LightTimer += Time.deltaTime*LightEffectSpeed;
		// Height is |sin(timer)| times the amplitude, so the light never dips below its origin; at
		// timer π/2 with amplitude 0.75 it sits 0.75 units up.
		BaseLight.position = BaseLightOrigin + new Vector3(0.0f, Mathf.Abs(Mathf.Sin(LightTimer))*LightEffectAmplitude , 0.0f);
		
		if (LightTimer >= (2.0f*Mathf.PI))
			LightTimer -= 2.0f*Mathf.PI;
	}
}
