/*
 * Lights up one zone of the level when this crystal's mode changes to Changing. The first crystal
 * to wake scans the scene once and builds static per-zone tables of interactables, emissive tile
 * materials and lights, recording each tile's and light's starting brightness. In Start, the first
 * crystal resets which objects are revealed in every zone, and each crystal darkens its own zone
 * unless it is zone 0. Entering Changing starts a 2.2 second effect, after which Update calls
 * Activate a second time to restore the zone's recorded tile and light values, reveal its objects
 * and set the crystal Dead. From then on the crystal's own emission pulses along LoopCurve.
 */
using UnityEngine;
using System.Collections.Generic;

public class INTERACTABLE_BIG_CRYSTAL : INTERACTABLE_WORLD_TEXT
{
	// PUBLIC OBJECTS

	public Color EmissiveColor = Color.white;
	public int WordCount = 1;
	public float UnlitEmissiveMultiplier = 0.1f;
	public int LitZoneNumber;
	public AnimationCurve LoopCurve;

	// PRIVATE STATIC OBJECTS

	static bool ItMustInitializeLevel;
	/// <summary>
	/// All five tables are keyed by the zone digit parsed in FillArray and shared by every crystal.
	/// The Original lists hold starting intensities and emissive multipliers at the same indexes as
	/// the light and material lists, which is how Activate restores them.
	/// </summary>
	static Dictionary<int, List<float>> OriginalLightSettingArray;
	static Dictionary<int, List<float>> OriginalEmissiveSettingArray;
	static Dictionary<int, List<Material>> ZoneEmissiveTileArray;
	static Dictionary<int, List<INTERACTABLE_OBJECT> > ZoneInteractableObjectArray;
	static Dictionary<int, List<Light>> ZoneLightArray;
	
	// PRIVATE OBJECTS
	
	GameObject ActivationEffect;
	GameObject ActivationEffectLoop;
	Material CrystalMaterial;
	float EffectTimer;
	/// <summary>
	/// IsEffect is set while the activation effect is running; IsEffectDone marks that the zone has
	/// been restored, after which the crystal only pulses.
	/// </summary>
	bool IsEffect;
	bool IsEffectDone;
	float LightMultiplierTimer;

	// PUBLIC METHODS

	public override void ReactivateAfterLoad()
	{
		IsEffect = false;
		// Setting IsEffectDone first makes Activate take its restore branch at once, skipping the
		// 2.2 second effect that Update would otherwise time.
		IsEffectDone = true;
		Activate();
		ActivationEffectLoop.SetActive(true);
		// The crystal is already used after a load, so its word is taken out of both typing lists.
		GAMEOBJECT_MANAGER.TypingManager.RemoveWorldText(this);
		GAMEOBJECT_MANAGER.TypingManager.RemoveActiveText(this);
		ChangeRenderer(false);
	}
	
	// PROTECTED METHODS

	protected override void Awake()
	{
		EffectTimer = 0;
		IsEffect = false;
		IsEffectDone = false;
		
		ActivationEffect = transform.FindChild("fx_Activate").gameObject;
		ActivationEffect.SetActive(false);
		
		ActivationEffectLoop = transform.FindChild("fx_Activate/fx_loop_once_activated").gameObject;
		ActivationEffectLoop.SetActive(false);

		base.Awake();
		
		// Edit-mode instances stop here, so the static tables are only built while the game is
		// playing.
		if(!Application.isPlaying)
		   return;
		
		// Only the first crystal to wake finds the tables null and builds them; later crystals
		// reuse them until OnDestroy clears them.
		if(ZoneInteractableObjectArray == null)
		{
			ZoneInteractableObjectArray = new Dictionary<int, List<INTERACTABLE_OBJECT> >();
			ZoneEmissiveTileArray = new Dictionary<int, List<Material>>();
			OriginalEmissiveSettingArray = new Dictionary<int, List<float> >();
			
			FillArray(GameObject.Find("/CONTENT/Items/Zone_Start"),ZoneInteractableObjectArray);
			FillArray(GameObject.Find("/CONTENT/Tiles"),ZoneEmissiveTileArray,OriginalEmissiveSettingArray);
			
			ZoneLightArray = new Dictionary<int, List<Light> >();
			OriginalLightSettingArray = new Dictionary<int, List<float> >();

			FillArray(GameObject.Find("/CONTENT/Lighting"), ZoneLightArray, OriginalLightSettingArray);

			ItMustInitializeLevel = true;
		}
		
		OnCurrentModeChanged += INTERACTABLE_BIG_CRYSTAL_OnCurrentModeChanged;
		// Renderer.material gives this renderer its own material instance, so the pulse in Update
		// changes only this crystal.
		CrystalMaterial = transform.Find("a_mine_crystal_big").GetComponent<Renderer>().material;
	}
	
	protected override int GetNumberOfWordsRequired()
	{
		return WordCount;
	}

	protected override void Start()
	{
		base.Start();
		
		if(!Application.isPlaying)
		   return;
		
		// Runs in the first crystal's Start, after the Awakes have filled the tables. Zone 0 has
		// every object except big crystals revealed and its small crystals permanently unlocked;
		// other zones keep only small crystals revealed and hide everything else except big
		// crystals.
		if(ItMustInitializeLevel)
		{
			foreach(KeyValuePair<int, List<INTERACTABLE_OBJECT> > pair in ZoneInteractableObjectArray)
			{
				foreach(INTERACTABLE_OBJECT interactable in pair.Value)
				{
					if(interactable != null)
					{
						if(pair.Key == 0)
						{
							if(interactable.GetType() != typeof(INTERACTABLE_BIG_CRYSTAL))
							{
								if(interactable.GetType() == typeof(INTERACTABLE_SMALL_CRYSTAL))
									(interactable as INTERACTABLE_SMALL_CRYSTAL).PermanentUnlock();
								
								interactable.ItIsRevealed = true;
							}
						}
						else
						{
							if(interactable.GetType() == typeof(INTERACTABLE_SMALL_CRYSTAL))
								interactable.ItIsRevealed = true;
							else if(interactable.GetType() != typeof(INTERACTABLE_BIG_CRYSTAL))
								interactable.ItIsRevealed = false;
						}
					}
				}
			}
			
			ItMustInitializeLevel = false;
		}

		// A LitZoneNumber with no entry in the interactable table throws here, before the error
		// checks below are reached.
		foreach(INTERACTABLE_OBJECT interactable in ZoneInteractableObjectArray[LitZoneNumber])
		{
			if(interactable.GetType() == typeof(INTERACTABLE_SMALL_CRYSTAL) || interactable.GetType() == typeof(INTERACTABLE_BIG_CRYSTAL))
			{
				// Matching is done on sharedMaterials, but the colour is written to the first
				// matching entry of materials, the renderer's own instances, so other renderers
				// using the same asset keep their colour.
				foreach(Material sharedMaterial in interactable.GetComponentInChildren<Renderer>().sharedMaterials)
				{
					if(sharedMaterial.name.Contains("_crystals"))
					{
						foreach(Material material in interactable.GetComponentInChildren<Renderer>().materials)
						{
							if(material.name.Contains("_crystals"))
							{
								material.SetColor("_Emissivecolor", EmissiveColor);
								break;
							}
						}
					}
				}
			}
		}
		
		ItIsRevealed = true;
		
		if(ZoneEmissiveTileArray.ContainsKey(LitZoneNumber))
		{
			for(int i = 0; i < ZoneEmissiveTileArray[LitZoneNumber].Count; i++)
			{
				ZoneEmissiveTileArray[LitZoneNumber][i].SetColor("_Emissivecolor", EmissiveColor);
				
				// Zone 0 keeps its tile brightness and lights; every other zone starts dimmed to
				// UnlitEmissiveMultiplier with its lights at intensity 0 until its crystal
				// restores them.
				if(LitZoneNumber > 0)
				   ZoneEmissiveTileArray[LitZoneNumber][i].SetFloat("_Emissivemult", UnlitEmissiveMultiplier);
			}
		}
		else
			Debug.LogError(LitZoneNumber + " has no emissive tiles parent");
		
		if(ZoneLightArray.ContainsKey(LitZoneNumber))
		{
			if(LitZoneNumber > 0)
			{
				for(int i = 0; i < ZoneLightArray[LitZoneNumber].Count; i++)
				   ZoneLightArray[LitZoneNumber][i].intensity = 0;
			}
		}
		else
			Debug.LogError(LitZoneNumber + " has no light parent");
	}

	protected override void Update()
	{
		// The effect timer advances before the edit-mode and pause check below; after 2.2 seconds
		// the second Activate call restores the zone.
		if(IsEffect && !IsEffectDone)
		{
			EffectTimer += Time.deltaTime;
			
			if(EffectTimer > 2.2f)
			{
				ActivationEffectLoop.SetActive(true);
				IsEffect = false;
				IsEffectDone = true;
				Activate();
			}
		}
		
		if(!Application.isPlaying || GAMEOBJECT_MANAGER.GameController.GameIsPaused)
			return;
	
		if(IsEffectDone)
		{
			LightMultiplierTimer += Time.deltaTime;
			CrystalMaterial.SetFloat("_Emissivemult",LoopCurve.Evaluate(LightMultiplierTimer));
			
			// Wraps the timer by the last key's time so the curve loops: with a last key at 2.0, a
			// timer of 2.05 becomes 0.05. LoopCurve needs at least one key or keys[length-1]
			// throws.
			if(LightMultiplierTimer > LoopCurve.keys[LoopCurve.length-1].time)
				LightMultiplierTimer -= LoopCurve.keys[LoopCurve.length-1].time;
		}
		
		base.Update();
	}

	// PRIVATE METHODS

	void Activate()
	{
		// Called twice on a normal activation: the first call, with IsEffectDone false, only shows
		// the effect and sets IsEffect so Update starts timing; the second, with IsEffectDone
		// true, restores the zone.
		ActivationEffect.SetActive(true);
		IsEffect = true;
		
		if(IsEffectDone)
		{
			for(int i = 0; i < ZoneInteractableObjectArray[LitZoneNumber].Count; i++)
			{
				if(ZoneInteractableObjectArray[LitZoneNumber][i] != null)
				{
					if(ZoneInteractableObjectArray[LitZoneNumber][i].GetType() != typeof(INTERACTABLE_BIG_CRYSTAL))
						ZoneInteractableObjectArray[LitZoneNumber][i].ItIsRevealed = true;
					if(ZoneInteractableObjectArray[LitZoneNumber][i].GetType() == typeof(INTERACTABLE_SMALL_CRYSTAL))
						(ZoneInteractableObjectArray[LitZoneNumber][i] as INTERACTABLE_SMALL_CRYSTAL).PermanentUnlock();
				}
			}
			// Tile i is paired with recorded multiplier i, relying on FillArray adding to both
			// lists in step; the lights below are restored the same way.
			for(int i = 0; i < ZoneEmissiveTileArray[LitZoneNumber].Count; i++)
			{
				ZoneEmissiveTileArray[LitZoneNumber][i].SetColor("_Emissivecolor", EmissiveColor);
				ZoneEmissiveTileArray[LitZoneNumber][i].SetFloat("_Emissivemult", OriginalEmissiveSettingArray[LitZoneNumber][i]);
			}
			for(int i = 0; i < ZoneLightArray[LitZoneNumber].Count; i++)
				ZoneLightArray[LitZoneNumber][i].intensity = OriginalLightSettingArray[LitZoneNumber][i];
			
			SetMode(INTERACTION_MODE.Dead, false);
		}
	}

	void FillArray(GameObject parent, Dictionary<int, List<Light> > array_to_fill, Dictionary<int, List<float> > other_array_to_fill)
	{
		foreach(Transform child in parent.transform)
		{
			// The zone index is the single character after the first '(' in the child's name, so
			// "Zone (3)" gives 3 and only zones 0 to 9 can be told apart; a name without '(' reads
			// its first character, and a non-digit character makes int.Parse throw.
			int index = int.Parse(child.name[child.name.IndexOf('(', 0) + 1].ToString());
			List<Light> zone_light_array;
			List<float> original_light_setting;
			
			// Children whose names give the same digit append to one zone's lists; both branches
			// store each light and its current intensity at the same index.
			if(array_to_fill.TryGetValue(index, out zone_light_array) && other_array_to_fill.TryGetValue(index, out original_light_setting))
			{
				foreach(Transform light in child)
				{
					if(light.GetComponent<Light>() != null)
					{
						zone_light_array.Add(light.GetComponent<Light>());
						original_light_setting.Add(light.GetComponent<Light>().intensity);
					}
				}
			}
			else
			{
				zone_light_array = new List<Light>();
				original_light_setting = new List<float>();
				foreach(Transform light in child)
				{
					if(light.GetComponent<Light>() != null)
					{
						zone_light_array.Add(light.GetComponent<Light>());
						original_light_setting.Add(light.GetComponent<Light>().intensity);
					}
				}
				array_to_fill.Add(index, zone_light_array);
				other_array_to_fill.Add(index, original_light_setting);
			}
		}
	}

	void FillArray(GameObject parent, Dictionary<int, List<INTERACTABLE_OBJECT> > array_to_fill)
	{
		foreach(Transform child in parent.transform)
		{
			// GetComponentsInChildren collects active interactables at any depth under the zone
			// object, the zone object itself included.
			int index = int.Parse(child.name[child.name.IndexOf('(', 0) + 1].ToString());
			List<INTERACTABLE_OBJECT> interactable_array;
			
			if(array_to_fill.TryGetValue(index, out interactable_array))
				interactable_array.AddRange(child.GetComponentsInChildren<INTERACTABLE_OBJECT>());
			else
			{
				interactable_array = new List<INTERACTABLE_OBJECT>();
				interactable_array.AddRange(child.GetComponentsInChildren<INTERACTABLE_OBJECT>());
				
				array_to_fill.Add(index,interactable_array);
			}
		}
	}
	
	void FillArray(GameObject parent, Dictionary<int, List<Material> > array_to_fill, Dictionary<int, List<float> > other_array_to_fill)
	{
		foreach(Transform child in parent.transform)
		{
			int index = int.Parse(child.name[child.name.IndexOf('(', 0) + 1].ToString());
			List<Material> emissive_tile_array;
			List<float> original_tile_emissives;
			
			if(array_to_fill.TryGetValue(index, out emissive_tile_array) && other_array_to_fill.TryGetValue(index, out original_tile_emissives))
			{
				foreach(Transform tile in child)
				{
					Renderer tile_renderer = tile.GetComponent<Renderer>();
					if(tile_renderer != null)
					{
						foreach(Material shared_material in tile_renderer.sharedMaterials)
						{
							// Only direct children with a Renderer count. For each shared material
							// whose name starts with the prefix, the first instance material with
							// that prefix is stored with its current _Emissivemult, so a renderer
							// with two matching slots stores that first instance twice.
							if(shared_material.name.StartsWith("mine_ground_emissive"))
							{
								foreach(Material material in tile_renderer.materials)
								{
									if(material.name.StartsWith("mine_ground_emissive"))
									{
										emissive_tile_array.Add(material);
										original_tile_emissives.Add(material.GetFloat("_Emissivemult"));
										break;
									}
								}
							}
						}
					}
				}
			}
			else
			{
				emissive_tile_array = new List<Material>();
				original_tile_emissives = new List<float>();
				foreach(Transform tile in child)
				{
					Renderer tile_renderer = tile.GetComponent<Renderer>();
					if(tile_renderer != null)
					{
						foreach(Material shared_material in tile_renderer.sharedMaterials)
						{
							if(shared_material.name.StartsWith("mine_ground_emissive"))
							{
								foreach(Material material in tile_renderer.materials)
								{
									if(material.name.StartsWith("mine_ground_emissive"))
									{
										emissive_tile_array.Add(material);
										original_tile_emissives.Add(material.GetFloat("_Emissivemult"));
										break;
									}
								}
							}
						}
					}
				}
				array_to_fill.Add(index, emissive_tile_array);
				other_array_to_fill.Add(index, original_tile_emissives);
			}
		}
	}
	
	// EVENTS

	void INTERACTABLE_BIG_CRYSTAL_OnCurrentModeChanged (
	    INTERACTION_MODE new_mode,
	    INTERACTION_MODE previous_mode)
	{
		switch(new_mode)
		{
			case INTERACTION_MODE.Changing:
				Activate();
				FMOD_StudioSystem.instance.PlayOneShot("event:/Sfx/Assets/BigCrystal", transform.position, GAMEOBJECT_MANAGER.ProfileManager.GetCurrentProfile().EffectVolume);
				// Changing starts the two-step activation, plays the crystal sound at the
				// profile's effect volume and records this crystal as used by its
				// UniqueIdentifier.
				GAMEOBJECT_MANAGER.TileManagerLayer.RegisterUsedInteractable(UniqueIdentifier);
			break;
		}
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		// Clearing the shared tables lets the next crystal Awake rebuild them from the scene;
		// since they are static, destroying any one crystal clears them for all crystals.
		ZoneInteractableObjectArray = null;
		ZoneEmissiveTileArray = null;
		OriginalEmissiveSettingArray = null;
		ZoneLightArray = null;
		OriginalLightSettingArray = null;
	}
}
