/*
 * Drives a hub door through hidden, displayed and opened states. Awake finds the child parts and
 * calls HideEffect, which turns nav mesh carving on and shows the blocking circle. DisplayEffect
 * turns carving off, shows the light pillar and opening effect, starts a bobbing base light and
 * sets the map icon. Die plays the central animation, hides the blocking parts and the icon, and
 * starts a desaturation of the tile meshes. Update raises that desaturation to 1 over
 * TimeToDesaturate seconds.
 */
using UnityEngine;

public class EFFECT_HUB_DOOR : EFFECT_BASE 
{
	private Transform BaseLight;
	private Vector3 BaseLightOrigin;

	private Animation CentralMeshAnimation;

	private bool EffectIsDone;
	private bool EffectIsDisplayed;

	private GameObject ToDesaturate;
	private GameObject ToDesaturate2;
	private GameObject LightPillar;
	private GameObject BlockingCircle;
	private GameObject OpeningFx;

	private float LightTimer;
	public float LightEffectSpeed = 2.0f;
	public float LightEffectAmplitude = 0.75f;

	private NavMeshObstacle NavigationObstacle;

	private float DesaturationTimer;
	private float TimeToDesaturate;

	private GameObject MapIcon;

	public override void Change()
	{
	}

	public override void Die(bool after_reload)
	{
		CentralMeshAnimation.Play();
		NavigationObstacle.carving = false;

		BlockingCircle.SetActive(false);
		LightPillar.SetActive(false);
		BaseLight.gameObject.SetActive(false);

		EffectIsDone = true;

		MapIcon.SetActive(false);
	}
	
	public override void DisplayEffect()
	{
		EffectIsDone = false;
		EffectIsDisplayed = true;

		BaseLight.gameObject.SetActive(true);
		
		NavigationObstacle.carving = false;
		
		BlockingCircle.SetActive(false);
		LightPillar.SetActive(true);
		OpeningFx.SetActive(true);
		
		MapIcon.GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("MapIcons/ICN_map_door_big");
	}
	
	public override void HideEffect()
	{
		EffectIsDone = false;
		EffectIsDisplayed = false;

		BaseLight.gameObject.SetActive(false);
		
		NavigationObstacle.carving = true;
		
		BlockingCircle.SetActive(true);
		LightPillar.SetActive(false);

		OpeningFx.SetActive(false);
	}
	
	public override void Hit()
	{
	}

	public override void PlayLoop()
	{
	}

	private void Awake()
	{
		OpeningFx = transform.Find("fx_opening1").gameObject;
		LightPillar = transform.Find ("a_collectables_light2").gameObject;
		BaseLight = transform.Find ("bottom_light");
		BlockingCircle = transform.Find("a_explore_tile/a_explore_tile_circle").gameObject;
		CentralMeshAnimation = GetComponentInChildren<Animation>();
		NavigationObstacle = GetComponent<NavMeshObstacle>();
		BaseLightOrigin = BaseLight.position;
		
		LightTimer = 0.0f;
		ToDesaturate = transform.Find("a_explore_tile/a_explore_tile").gameObject;
		ToDesaturate2 = transform.Find("a_explore_tile/a_explore_tile_blocker").gameObject;
		EffectIsDone = false;

		TimeToDesaturate = 3.0f;
		DesaturationTimer = 0.0f;
		
		MapIcon = transform.Find ("MapIcon_apparition").gameObject;

		HideEffect ();
	}

	private void Update()
	{
		if(EffectIsDisplayed)
		{
			LightTimer += Time.deltaTime * LightEffectSpeed;

			// The absolute value of the sine keeps the light at or above its origin. It makes one
			// hop every π / LightEffectSpeed seconds, which is about 1.57 s at the default speed
			// of 2.
			BaseLight.position = BaseLightOrigin + new Vector3(0.0f, Mathf.Abs (Mathf.Sin (LightTimer)) * LightEffectAmplitude, 0.0f);

			if (LightTimer >= Mathf.PI * 2)
			{
				LightTimer -= (Mathf.PI * 2);
			}
		}

		if (EffectIsDone)
		{
			DesaturationTimer += Time.deltaTime;
			
			// Desaturation goes from 0 to 1 over 3 s, so at 1.5 s the value is 0.5.
			ToDesaturate.GetComponent<MeshRenderer>().material.SetFloat("_Desaturation", DesaturationTimer / TimeToDesaturate);
			ToDesaturate2.GetComponent<MeshRenderer>().material.SetFloat("_Desaturation", DesaturationTimer / TimeToDesaturate);

			if(DesaturationTimer / TimeToDesaturate >= 1)
			{
				EffectIsDone = false;
			}
		}

		// Sets carving off again every frame while the door is displayed and the desaturation is
		// not running.
		if (!EffectIsDone && EffectIsDisplayed)
		{
			if(NavigationObstacle.carving == true)
			{
				NavigationObstacle.carving = false;
			}
		}
	}
}
