/*
 * Randomizes tiles as they are placed. A tileVariant weighs its own GameObject against a list of
 * variant prefabs, can pick a random turn about y, and replaces standIn placeholder children with
 * instances of their source prefabs. tileLoader.placeLevelTile calls chooseVariant and
 * chooseRotation on a prefab's component, then onTilePlacement and variateChildren on the
 * instance. Both choosers reseed UnityEngine.Random's global state, which changes every later
 * random call. Helper methods add variants and standIn children and drop empty entries.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[System.Serializable]
public class variant
{
    /// <summary>
    /// Prefab that may replace the main object; chance is its weight relative to the other entries
    /// and to tileVariant.chance.
    /// </summary>
    public GameObject v;
    public int chance = 50;
}

/// <summary>
/// Used to generate variants of game object tiles when instantiating a .TMX map
/// </summary>
public class tileVariant : MonoBehaviour
{
    /// <summary>
    /// Selects which set of turns chooseRotation returns.
    /// </summary>
    public rotationType rotation = rotationType.rotation_none;

    /// <summary>
    /// Probability that this object is created when it is the source of another tileVariant's
    /// standIn child; a value of exactly 1 skips the roll.
    /// </summary>
    [Range(0,1)]
    public float chanceToExist = 1;
    /// <summary>
    /// Weight for keeping the main object itself in chooseVariant.
    /// </summary>
    public int chance = 50;

    public variant[] variants = new variant[0];

    /// <summary>
    /// Placeholders parented to this object that variateChildren swaps for real instances and then
    /// destroys.
    /// </summary>
    public standIn[] standInChildren = new standIn[0];

    // Warn the user if they have made an error setting up their tileVariant
    void Start()
    {
        // Only logs warnings about negative weights and changes nothing.
        if (chance < 0)
            Debug.LogWarning("The main variant of the tileVariant component in " + gameObject.name + " has a negative chance to exist.  Not only does this not make any sense, but it will probably break or cause unpredictable behavior in the variant choice algorithm.");

        foreach (variant v in variants) {
            if (v.chance < 0)
                Debug.LogWarning("A variant specified in tileVariant component of " + gameObject.name + " has a negative chance to exist.  Not only does this not make any sense, but it will probably break or cause unpredictable behavior in the variant choice algorithm.");
        }
    }

    /// <summary>
    /// Nulls any variant that points at this GameObject, then rebuilds both arrays without null
    /// entries. A standIn entry equal to this component is only warned about. Returns whether a
    /// rebuild happened: variants [A, null, self] become [A].
    /// </summary>
    public bool removeEmptyVariantElements()
    {
        bool emptyFound = false;

        // Variants
        foreach (variant v in variants) {
            if (v.v == null) {
                Debug.LogWarning("Found empty variant entry in tileVariant " + gameObject.name + ". Cleaning up...");
                emptyFound = true;
            }
            if (v.v == gameObject) { 
                Debug.LogWarning("tileVariant in " + gameObject.name + ". has itself as a variant. Cleaning up...");
                v.v = null;
                emptyFound = true;
            }
        }

        // StandIn children
        foreach (standIn prefab in standInChildren) {
            if (prefab == null) {
                Debug.LogWarning("Found empty standIn entry in tileVariant " + gameObject.name + ". Cleaning up...");
                emptyFound = true;
            }

            if (prefab == this)
                Debug.LogWarning("The tileVariant in " + gameObject.name + " includes itself as a standIn child . This could cause stack overflow!");
        }

        // no need to do anything
        if (!emptyFound)
            return false;

        // remove entries
        List<variant> newVariants = new List<variant> ();
        foreach (variant v in variants) {
            if (v.v != null)
                newVariants.Add(v);
        }
        variants = newVariants.ToArray();

        List<standIn> newStandIns = new List<standIn> ();
        foreach (standIn stand in standInChildren) {
            if (stand != null)
                newStandIns.Add(stand);
        }
        standInChildren = newStandIns.ToArray();

        // done
        return true;
    }

    /// <summary>
    /// Appends g with the default weight 50 unless it is already listed; a duplicate returns false.
    /// </summary>
    public bool addVariant(GameObject g)
    {
        // check for duplicates:
        foreach (variant v in variants) {
            if (v.v == g)
                return false;
        }

        variant newVariant = new variant ();
        newVariant.chance = 50;
        newVariant.v = g;

        Array.Resize(ref variants, variants.Length + 1);
        variants[variants.Length - 1] = newVariant;

        return true;
    }

    /// <summary>
    /// Accepts only a direct child of this transform that has a standIn component and is not yet
    /// listed.
    /// </summary>
    public bool addStandInChild(GameObject g)
    {
        if (g.transform.parent != transform)
            return false;

        standIn s = g.GetComponent<standIn>();
        if (s == null)
            return false;

        foreach (standIn stand in standInChildren) {
            if (stand != null && stand.gameObject == g)
                return false;
        }

        Array.Resize(ref standInChildren, standInChildren.Length + 1);
        standInChildren[standInChildren.Length - 1] = s;

        return true;
    }

    // Called when tile is placed on level
    public virtual void onTilePlacement(tileLoader ts)
    {
    }

    /// <summary>
    /// A standIn whose source has no tileVariant is instantiated as-is at the placeholder's world
    /// position and rotation. A source with tileVariant first rolls chanceToExist; its chosen
    /// variant is then instantiated, turned and scaled, and the new instance's standIn children are
    /// processed recursively. The placeholder is destroyed in every case that is not skipped,
    /// including a failed roll.
    /// </summary>
    public virtual void variateChildren(tileLoader ts)
    {
        foreach (standIn stand in standInChildren) {

            if (stand == null) {
                string message = "An empty element was found in the standInChildren of tileVariant " + gameObject.name + ".  Is something missing? If not, run the geometry variants tool to clean it up (or clean it up manually).";
                Debug.LogWarning(message);
                continue;
            }

            if (stand.sourcePrefab == null) {
                Debug.LogWarning("The standIn component in: " + stand.gameObject.name + " which is parented to " + stand.transform.parent + " is missing its source prefab!  Can't place this object.");
                continue;
            }

            GameObject variantGameObject = null;
            tileVariant variant = stand.sourcePrefab.GetComponent<tileVariant>();

            if (variant == null) {
                // This is a simple location holder, create it as-is

                variantGameObject = (GameObject)GameObject.Instantiate(stand.sourcePrefab, stand.transform.position, stand.transform.rotation);

                // Scale
                variantGameObject.transform.localScale = stand.transform.localScale;

                // Parent
                variantGameObject.transform.parent = this.transform;

            }
            else if (variant.chanceToExist == 1 || getRandomValue() <= variant.chanceToExist) {
                // This is another tileVariant, chosen to exist
                
                // Instantiate
                variantGameObject = (GameObject)GameObject.Instantiate(variant.chooseVariant(), stand.transform.position, stand.transform.rotation);
                variantGameObject.transform.parent = this.transform;

                // Apply rotation
                variantGameObject.transform.Rotate(0, variant.chooseRotation(), 0);

                // Apply scale
                variantGameObject.transform.localScale = Vector3.Scale(variantGameObject.transform.localScale, stand.transform.localScale);

                // Variate children
                variant = variantGameObject.GetComponent<tileVariant>();
                if (variant != null)
                    variant.variateChildren(ts);
            }

            // done
            GameObject.DestroyImmediate(stand.gameObject);
        }
    }

    /// <summary>
    /// Virtual hook for the chanceToExist roll, so subclasses can supply their own randomness.
    /// </summary>
    public virtual float getRandomValue()
    {
        return UnityEngine.Random.value;
    }

    public virtual float chooseRotation()
    {
        // The seed is derived from the current random state, roughly half of int.MaxValue for a
        // value of 0.5.
        return chooseRotation((int)(UnityEngine.Random.value * int.MaxValue));
    }

    /// <summary>
    /// Reseeds Random, then returns 0 for rotation_none, 0 or 180 for rotation_two, one of 0, 90,
    /// 180 or 270 for rotation_four, and any float from 0 to 360 for rotation_free. The integer
    /// Range excludes its upper bound, so the same seed always gives the same result.
    /// </summary>
    public virtual float chooseRotation(int seed)
    {
        UnityEngine.Random.seed = seed;

        if (rotation == rotationType.rotation_none)
            return 0;
        if (rotation == rotationType.rotation_two)
            return UnityEngine.Random.Range(0, 2) * 180;
        if (rotation == rotationType.rotation_four)
            return UnityEngine.Random.Range(0, 4) * 90;
        if (rotation == rotationType.rotation_free)
            return UnityEngine.Random.Range(0f, 360f);

        Debug.LogError("There is a bug in this code.");
        return 0;
    }

    // Chooses a gameobject variant from this tileVariant
    public virtual GameObject chooseVariant()
    {
        return chooseVariant((int)(UnityEngine.Random.value * int.MaxValue));
    }
    /// <summary>
    /// Weighted pick. With chance 50 and variants weighted 30 and 20, totalChance is 100, and the
    /// roll runs 1 to 100 because the integer Range excludes its upper bound. A roll of 1-50 keeps
    /// this object, 51-80 picks the first variant and 81-100 the second. A total of 0 keeps this
    /// object.
    /// </summary>
    public virtual GameObject chooseVariant(int seed)
    {
        UnityEngine.Random.seed = seed;

        // base case: there are no variants
        if (variants.Length == 0)
            return this.gameObject;
        
        // "main chance"
        if (chance < 0)
            Debug.LogError("Tile " + gameObject.name + " has it's chance set to a negative number in it's tileVariant.  Set it to 0 or greater.");
        
        int totalChance = chance;
        
        // sum possible variants
        foreach (variant v in variants) {
            if (v.chance < 0)
                Debug.LogError("Tile tileVariant in " + gameObject.name + " has the chance for the variant: '" + v.v.name + "' set to a negative number.  Set it to 0 or greater.");
            totalChance += v.chance;
        }
        
        
        // determine actual chance
        int chosenChance = UnityEngine.Random.Range(1, totalChance + 1);
        
        // Check if we should use the "main" tile, also known as, this one.
        if (chosenChance <= chance || totalChance == 0) {
            return this.gameObject;
        }
        
        // Chose a variant of this object
        totalChance = chance;
        foreach (variant v in variants) {
            totalChance += v.chance;
            if (chosenChance <= totalChance) {
                return getNestedVariant(v.v);
            }
        }
        
        // impossible
        Debug.LogError("There is a bug in this code.");
        return null;

    }

    // used internally to get nested TileVariant variants
    protected GameObject getNestedVariant(GameObject chosenVariant)
    {

        // A null variant entry falls back to this object.
        if (chosenVariant == null) {
            Debug.Log("WARNING!! An empty variant element was found in the tileVariant component of '" 
                      + gameObject.name + "'.  Is something missing in it?  Try running the Geometry Variant Tool on '" 
                      + gameObject.name + ", or deleting it's tileVariant component and then running the tool on it.");
            return this.gameObject;
        }

        // A variant with its own tileVariant is resolved by that component's chooseVariant, so
        // nesting continues until a prefab without the component or a main-object pick.
        tileVariant chosenTileVariant = chosenVariant.GetComponent<tileVariant>();
        if (chosenTileVariant == null)
            return chosenVariant;
        
        return chosenTileVariant.chooseVariant();
    }
}
