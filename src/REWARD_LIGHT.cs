/*
 * Light reward that starts dimmed or lit and, when activated, restores its intensity. It counts
 * each COMBAT_ENEMY inside its trigger by raising or lowering that enemy's LightCount, and it
 * raises OnLightChanged. Every instance registers itself in the static LightArray on Awake.
 */
using UnityEngine;
using System.Collections.Generic;

public class REWARD_LIGHT : REWARD
{
    public delegate void LightChangedHandler(bool light_is_on);
    public event LightChangedHandler OnLightChanged;

    public float InactiveLightIntensity;

    public bool StartsLit;

    public static List<REWARD_LIGHT> LightArray = null;
    

    private Light AffectedLight;
    private List<COMBAT_ENEMY> EnemyInsideArray;
    private BoxCollider LightBox;
    private SphereCollider LightSphere;
    private float OriginalIntensity;
    
    public bool ItIsLit { get; private set; }

    public bool LightRadiusContainsPosition(Vector3 check_position)
    {
        if (LightSphere != null)
        {
            // Squared distances are compared: with radius 3, a point 2 units from the sphere
            // centre gives 4 < 9 and counts as inside.
            return (Vector3.SqrMagnitude(check_position - (transform.position + LightSphere.center)) < Mathf.Pow(LightSphere.radius, 2.0f));
        }
        else if (LightBox != null)
        {
            // Box-shaped lights never report a position as inside.
            return false;
        }
        else
        {
            Debug.LogError("Reward Light has no collider", this);
        }
        return false;
    }

    protected override void ActivateAfterDelay(bool it_is_after_reload)
    {
		// Only an unlit light changes; activating a lit light does nothing.
		if (!ItIsLit)
		{
			ItIsLit = true;

			AffectedLight.intensity = OriginalIntensity;

			foreach (var enemy in EnemyInsideArray)
			{
				// Enemies already inside are counted now, since they entered while the light was
				// off.
				++enemy.LightCount;
			}

			if (OnLightChanged != null)
			{
				OnLightChanged(true);
			}

            if (!it_is_after_reload)
            {
                // The spotlight sound is played only for a fresh activation, not after a reload.
                FMOD_StudioSystem.instance.PlayOneShot("event:/Sfx/Background/Spotlight", this.transform.position, GAMEOBJECT_MANAGER.ProfileManager.GetCurrentProfile().EffectVolume);
            }
		}
    }

	private void Awake()
	{
		LightSphere = GetComponent<SphereCollider>();
		LightBox = GetComponent<BoxCollider>();
		AffectedLight = GetComponent<Light>();

		// When StartsLit is set, OriginalIntensity keeps its default value; it is never read,
		// because ActivateAfterDelay acts only on an unlit light.
		if (!StartsLit)
		{
			OriginalIntensity = AffectedLight.intensity;
			AffectedLight.intensity = InactiveLightIntensity;
		}

		EnemyInsideArray = new List<COMBAT_ENEMY>();

        ItIsLit = StartsLit;
        
        if (LightArray == null)
        {
            LightArray = new List<REWARD_LIGHT>();
        }
        LightArray.Add(this);
	}

    private void OnDestroy()
    {
        // Destroying any one light drops the whole shared list; the next light to wake creates a
        // new one.
        LightArray = null;
    }

	private void OnTriggerEnter( Collider other )
	{
		var enemy_component = other.GetComponent<COMBAT_ENEMY>();
		if (enemy_component != null)
		{
			if (ItIsLit)
			{
				// An enemy's count is raised only while the light is lit, matching the decrease in
				// OnTriggerExit.
				++enemy_component.LightCount;
			}
			EnemyInsideArray.Add(enemy_component);
		}
	}
	
	private void OnTriggerExit( Collider other )
	{
		var enemy_component = other.GetComponent<COMBAT_ENEMY>();
		if (enemy_component != null)
		{
			if (ItIsLit)
			{
				--enemy_component.LightCount;
			}
			EnemyInsideArray.Remove(enemy_component);
		}
	}
}
