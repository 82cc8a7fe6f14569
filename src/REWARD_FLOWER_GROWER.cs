/*
 * Grows a patch of flowers and grass over this object's box or sphere collider once the reward
 * activates, with an optional animated central decor. Awake sizes the patch from the collider area
 * and splits the plant count between flowers and grass. Activation then runs one spawning
 * coroutine per kind in parallel. Each coroutine places plants at a steady rate and lets them
 * spread further from the centre as it goes, so the patch grows outward.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class REWARD_FLOWER_GROWER : REWARD
{
    public GameObject CentralDecor;
    public AnimationClip CentralDecorAnimation;
    public GameObject[] FlowerArray;
    public GameObject[] GrassArray;
    public float SpawnDensity = 1.0f;
    public float FlowerPercentage = 0.25f;
    public float GrowSpeed = 50.0f;
    public float CentralFocusSize = 0.15f;

    private int GrassAmountToSpawn;
    private int FlowerAmountToSpawn;
    private Collider SpawnZone;

    private Animation SpotClosingAnimation;

    private bool UseCircleFormula;
	
	protected override void ActivateAfterDelay(bool it_is_after_reload)
	{
        if (CentralDecor != null)
        {
            // The decor sits under a new parent that carries the Animation component, so the clip
            // moves the proxy while the decor keeps a zero local offset beneath it.
            GameObject clone_parent = new GameObject("decor_proxy");
            GameObject clone_decor = Instantiate(CentralDecor);

            Animation decor_anim = clone_parent.AddComponent<Animation>();
            if (decor_anim != null)
            {
                clone_parent.transform.SetParent(transform);
                clone_parent.transform.Reset();
                clone_parent.transform.rotation = transform.rotation;
                clone_parent.transform.position = transform.position;

                clone_decor.transform.SetParent(clone_parent.transform);
				clone_decor.transform.localPosition = Vector3.zero;
				clone_decor.transform.localRotation = Quaternion.identity;

                decor_anim.AddClip(CentralDecorAnimation, CentralDecorAnimation.name);
                decor_anim.Play(CentralDecorAnimation.name);
            }
        }

		// Both coroutines share the spawn zone and timing settings but keep their own counters, so
		// flowers and grass appear interleaved.
		StartCoroutine(GrowPlant(true));
		StartCoroutine(GrowPlant(false));

        if (SpotClosingAnimation != null)
        {
            SpotClosingAnimation.Play();
        }
	}
	
	protected override void Update()
	{
		base.Update();
	}

	private void Awake()
	{
		// A box collider takes precedence over a sphere. With neither, SpawnZone stays null and
		// the area stays zero, so no plants are counted and GrowPlant never reads the zone.
		BoxCollider box_collider = GetComponent<BoxCollider>();
		SphereCollider sphere_collider = GetComponent<SphereCollider>();
        SpotClosingAnimation = GetComponentInChildren<Animation>();

        float surface_size = 0;

        if (box_collider != null)
        {
            SpawnZone = box_collider;
            UseCircleFormula = false;
            // Box area uses world-space bounds, while the sphere area below uses the collider's
            // local, unscaled radius.
            surface_size = box_collider.bounds.size.x * box_collider.bounds.size.z;
        }
        else if (sphere_collider != null)
        {
            SpawnZone = sphere_collider;
            UseCircleFormula = true;
            surface_size = (Mathf.PI * sphere_collider.radius * sphere_collider.radius);
        }
        
        // Example: density 1 on a 4 by 5 box gives 20 plants; a 0.25 share makes 5 flowers and the
        // remaining 15 grass, so rounding loss falls on flowers only.
        int total_amount = Mathf.FloorToInt(SpawnDensity * surface_size);
        FlowerAmountToSpawn = Mathf.FloorToInt(total_amount * FlowerPercentage);
        GrassAmountToSpawn = total_amount - FlowerAmountToSpawn;

        // Only the upper limit is enforced, which keeps the minimum spread within the zone's
        // extents.
        if (CentralFocusSize > 1.0f)
        {
            CentralFocusSize = 1.0f;
        }
	}

	private IEnumerator GrowPlant(bool is_flower)
	{
        // GrowSpeed is plants per second for each kind; 50 gives one plant every 0.02 seconds. The
        // first plant is placed at once and each later one waits one interval.
        float time_between_plant = 1.0f / GrowSpeed;
		float timer = time_between_plant;

		int amount;

		if (is_flower)
		{
            amount = FlowerAmountToSpawn;
		}
		else
		{
            amount = GrassAmountToSpawn;
		}

        for (int idx_plant = 0; idx_plant < amount; ++idx_plant)
        {
            Vector3 clone_position = SpawnZone.bounds.center;
            // The spread factor rises linearly from 0 for the first plant to 1 for the last, and
            // the Max stops a single plant from dividing by zero. With 5 plants and a focus of
            // 0.15, the factors are 0.15, 0.25, 0.5, 0.75 and 1.
            float completion_percentage = (idx_plant / Mathf.Max(amount - 1.0f, 1.0f));
            if (completion_percentage <= CentralFocusSize)
            {
                completion_percentage = CentralFocusSize;
            }

            if (UseCircleFormula)
            {
                // The circle radius is the bounds' x extent, so plants stay within the sphere's
                // horizontal footprint.
                Vector2 circle_position = Random.insideUnitCircle * SpawnZone.bounds.extents.x * completion_percentage;
                clone_position.x += circle_position.x;
                clone_position.z += circle_position.y;
            }
            else
            {
                clone_position.x += SpawnZone.bounds.extents.x * Random.Range(-1.0f, 1.0f) * completion_percentage;
                clone_position.z += SpawnZone.bounds.extents.z * Random.Range(-1.0f, 1.0f) * completion_percentage;
            }

            GameObject object_parent;
            GameObject spawned_object;
            Quaternion local_rotation;
			
			if (is_flower)
			{
				object_parent = new GameObject("flower_parent");
				spawned_object = Instantiate(FlowerArray[Random.Range(0, FlowerArray.Length)]);
				local_rotation = Quaternion.identity;
			}
			else
			{
				object_parent = new GameObject("grass_parent");
				spawned_object = Instantiate(GrassArray[Random.Range(0, GrassArray.Length)]);
				// Grass prefabs get a -90 degree X tilt inside their parent, while flowers keep
				// the identity rotation.
				local_rotation = Quaternion.Euler(new Vector3(-90.0f, 0.0f, 0.0f));
			}
			
			object_parent.transform.parent = transform;
			object_parent.transform.position = clone_position;
			// Each parent gets a random yaw so that repeated prefabs face different ways.
			object_parent.transform.rotation = Quaternion.Euler(new Vector3(0.0f, Random.Range(-180.0f, 180.0f), 0.0f));

			spawned_object.transform.parent = object_parent.transform;
			spawned_object.transform.localPosition = Vector3.zero;
			spawned_object.transform.localRotation = local_rotation;

            // Leftover negative time is kept when the interval is added back, so frame overshoot
            // is recovered and the average rate holds.
            while (timer > 0.0f)
            {
                timer -= Time.deltaTime;
                yield return null;
            }
            timer += time_between_plant;
		}
	}

}
