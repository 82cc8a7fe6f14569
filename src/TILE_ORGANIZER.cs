/*
 * Manages a scene's tiles as layers (rooms) that are revealed over time, and persists which layers
 * are uncovered and which interactables were used. Awake loads the per-scene save and rebuilds the
 * layer-to-tiles dictionary from three flat serialized lists. LoadLevel then wraps each tile of a
 * still-hidden layer in an animated proxy and moves objects under "Items" into per-layer parents
 * with appear animators. It also indexes every interactable by unique id and replays saved
 * interactables. Reveal coroutines play those animators tile by tile, and Update fades the shared
 * material from white to full colour. Most state changes call Save, which writes the file unless
 * the game is in arena or ending mode.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps track of TILE_DESCRIPTION list
/// </summary>
public class TILE_ORGANIZER : MonoBehaviour, ISaveable
{
    public delegate void MapWasLoadedHandler();
    public delegate void TilesOrganizedHandler();
    public delegate void LayerRevealedHandler();

    public event MapWasLoadedHandler OnMapLoaded;
    public event TilesOrganizedHandler OnTilesOrganized;
    public event LayerRevealedHandler OnLayerRevealed;

    /// <summary>
    /// Set to false at the start of Initialize and true once interactables are indexed and
    /// replayed. Save also saves the game controller only while this is true.
    /// </summary>
    public bool MapIsLoaded;
    public bool KeepTilesWhite; //Used at start to decide if we want to color tiles in
    /// <summary>
    /// When true, interactables in already revealed layers are not marked ItIsRevealed during
    /// CompleteSpecialInformation.
    /// </summary>
    public bool SkipStartReveal;
    public Material MaterialToChange;
    public AnimationClip SpecialObjectAnimation;
    public AnimationClip PropAnimation;

    /// <summary>
    /// Special object array Key = layer(room) index / Value = List of animator
    /// </summary>
    public Dictionary<int, List<INTERACTABLE_APPEARING_ANIMATOR>> SpecialObjectArray;

    /// <summary>
    /// Serialized value of layer int and array of tile in Dico Key = layer(room) index / Value = List of tile description
    /// </summary>
    public List<int> TileAmountArray = new List<int>(); //Hold sizes

    /// <summary>
    /// Serialized value of layer int and array of tile in Dico Key = layer(room) index / Value = List of tile description
    /// </summary>
    public List<int> TileKeyArray = new List<int>(); //Hold layer index

    /// <summary>
    /// Serialized value of layer int and array of tile in Dico Key = layer(room) index / Value = List of tile description
    /// </summary>
    public List<TILE_DESCRIPTION> TileValueArray = new List<TILE_DESCRIPTION>(); //Hold description

    /// <summary>
    /// Built in Awake from the three serialized lists. Initialize later removes uncovered layers
    /// that also have an entry in SpecialObjectArray.
    /// </summary>
    public Dictionary<int, List<TILE_DESCRIPTION>> Tile;
    /// <summary>
    /// Duration in seconds of the material fade in Update.
    /// </summary>
    public float TimeToColorTiles;

    /// <summary>Serialized value of INTERACTABLE_OBJECT id</summary>
    private List<string> ActivatedInteractableIdList;

    /// <summary>Key = layer(room) index / Value = List of animator</summary>
    private Dictionary<int, List<TILE_APPEARING_ANIMATOR>> AnimatorArray;

    /// <summary>TILE_APPEARING_ANIMATOR prefab used to add the component basically</summary>
    private TILE_APPEARING_ANIMATOR AnimatorTemplate;

    /// <summary>Key = Unique id.  Value = Interactable component</summary>
    private Dictionary<string, INTERACTABLE_OBJECT> InteractableIdArray;

    /// <summary>Tells if we need to update tiles right now</summary>
    private bool ItShouldUpdateTileSolidity;

    /// <summary>Used to animate tiles</summary>
    private float TileSolidityTimer;
    /// <summary>
    /// Layer indices the player has uncovered. It is persisted, and InitializeSave or Load must set
    /// it before any other method reads it.
    /// </summary>
    private HashSet<int> UncoveredLayerArray;

    /// <summary>
    /// Get save file name
    /// </summary>
    public string SaveFileName { get; private set; }

    /// <summary>
    /// Open a wall hub door
    /// </summary>
    /// <param name="layer_value">Layer to open</param>
    public void DoorHubActivated(int layer_value)
    {
        // Same effect as UnlockLayer: records the layer and saves.
        UnlockLayer(layer_value);
    }

    /// <summary>
    /// Return the serialized dico version
    /// </summary>
    /// <returns>The dico</returns>
    public Dictionary<int, List<TILE_DESCRIPTION>> GetTileArrayByLayer()
    {
        // The three lists form a flattened dictionary. For example, keys [0, 2] with amounts [3,
        // 1] give layer 0 values 0 to 2 and layer 2 value 3. A repeated key makes Dictionary.Add
        // throw.
        Dictionary<int, List<TILE_DESCRIPTION>> return_array = new Dictionary<int, List<TILE_DESCRIPTION>>();

        int dico_index = 0;
        int tile_info_index = 0;

        for (; dico_index < TileKeyArray.Count; dico_index++)
        {
            List<TILE_DESCRIPTION> array = new List<TILE_DESCRIPTION>();

            for (int array_index = 0; array_index < TileAmountArray[dico_index]; array_index++)
            {
                // tile_info_index runs across all layers, so the amounts must add up to at most
                // TileValueArray.Count.
                array.Add(TileValueArray[tile_info_index]);
                tile_info_index++;
            }
            return_array.Add(TileKeyArray[dico_index], array);
        }
        return return_array;
    }

    /// <summary>
    /// Script scene is reloaded
    /// </summary>
    public void InitializeSave()
    {
        // Each scene has its own save file, named after the latest scene loaded. Without a file,
        // the method starts from empty sets.
        SaveFileName = GAMEOBJECT_MANAGER.GameController.LatestSceneLoaded + "_org.bin";
        if (ES2.Exists(SaveFileName))
        {
            Load();
        }
        else
        {
            UncoveredLayerArray = new HashSet<int>();
            ActivatedInteractableIdList = new List<string>();
        }
    }

    /// <summary>
    /// Check if given layer is revealed
    /// </summary>
    /// <param name="layer_index">Layer index</param>
    /// <returns>If open</returns>
    public bool LayerIsRevealed(int layer_index)
    {
        // Throws if called before InitializeSave has created the set.
        return UncoveredLayerArray.Contains(layer_index);
    }

    public void Load()
    {
        List<string> tag_list = new List<string>();

        // Arena mode never reads the file. It starts coloured and empty, and Save never writes in
        // this mode either.
        if (GAMEOBJECT_MANAGER.GameController.GameIsInArenaMode)
        {
            KeepTilesWhite = false;
            ItShouldUpdateTileSolidity = false;
            UncoveredLayerArray = new HashSet<int>();
            ActivatedInteractableIdList = new List<string>();
            return;
        }

        UncoveredLayerArray = ES2.LoadHashSet<int>(SaveFileName + "?tag=UncoveredLayerArray");
        tag_list.AddRange(ES2.GetTags(SaveFileName));

        // The list may be stored under either tag. The ActivatedInteractable tag holds a HashSet
        // and is copied into a list. With neither tag present, the list keeps whatever value it
        // had before the load.
        if (tag_list.Contains("ActivatedInteractableIdList"))
        {
            ActivatedInteractableIdList = ES2.LoadList<string>(SaveFileName + "?tag=ActivatedInteractableIdList");
        }
        else if (tag_list.Contains("ActivatedInteractable"))
        {
            HashSet<string> tmp = ES2.LoadHashSet<string>(SaveFileName + "?tag=ActivatedInteractable");
            ActivatedInteractableIdList = new List<string>();
            ActivatedInteractableIdList.AddRange(tmp);
        }

        KeepTilesWhite = ES2.Load<bool>(SaveFileName + "?tag=KeepTilesWhite");
        ItShouldUpdateTileSolidity = ES2.Load<bool>(SaveFileName + "?tag=ItShouldUpdateTileSolidity");
    }

    /// <summary>
    /// Save a triggered interactable
    /// </summary>
    /// <param name="unique_identifier">Its Id</param>
    public void RegisterUsedInteractable(string unique_identifier)
    {
        // Null or empty ids are ignored. The list allows duplicates, so registering the same id
        // twice stores it twice.
        if (unique_identifier == string.Empty || unique_identifier == null)
        {
            return;
        }

        ActivatedInteractableIdList.Add(unique_identifier);
        Save();
    }

    /// <summary>
    /// Remove from saving if activate state
    /// </summary>
    /// <param name="unique_identifier">Trigger id</param>
    public void RemoveUsedInteractable(string unique_identifier)
    {
        // List.Remove drops only the first matching entry, so an id registered twice stays once.
        ActivatedInteractableIdList.Remove(unique_identifier);
        Save();
    }

    /// <summary>
    /// Put tiles back to an original state
    /// </summary>
    public void ResetWorld()
    {
        // Clears memory only and does not save, so the file keeps the old state until the next
        // Save.
        UncoveredLayerArray.Clear();
        ActivatedInteractableIdList.Clear();
    }

    /// <summary>
    /// Reveal tiles inside a collider
    /// </summary>
    /// <param name="inside_collider">Zone</param>
    /// <param name="layer_index">Current layer index</param>
    public void RevealTilesInCollider(int layer_index, Collider inside_collider, float reveal_speed)
    {
        // The coroutine runs on this component, so disabling or destroying it stops the reveal.
        // reveal_speed is items per second and must be positive.
        StartCoroutine(RevealZone(layer_index, inside_collider, reveal_speed));
    }

    /// <summary>
    /// Reveal gaps in the layer
    /// </summary>
    /// <param name="layer_index">Value of the layer</param>
    public void RevealTilesLayer(int layer_index, float reveal_speed)
    {
        StartCoroutine(RevealLayer(layer_index, reveal_speed));
    }

    /// <summary>
    /// Save tile and profile
    /// </summary>
    public void Save()
    {
        // Arena and ending modes never write, so progress made there is not persisted.
        if (GAMEOBJECT_MANAGER.GameController.GameIsInArenaMode || GAMEOBJECT_MANAGER.GameController.GameIsInEndingMode)
        {
            return;
        }

        ES2Writer writer = ES2Writer.Create(SaveFileName);
        writer.Write(UncoveredLayerArray, "UncoveredLayerArray");
        writer.Write(ActivatedInteractableIdList, "ActivatedInteractableIdList");
        writer.Write(KeepTilesWhite, "KeepTilesWhite");
        writer.Write(ItShouldUpdateTileSolidity, "ItShouldUpdateTileSolidity");
        // All four tags are written together, which gives Load both the current list tag and the
        // two flags.
        writer.Save();

        if (MapIsLoaded)
        {
            GAMEOBJECT_MANAGER.GameController.Save();
        }
    }

    /// <summary>
    /// Notify the accessible layer change
    /// </summary>
    /// <param name="layer_index">Index of the new layer</param>
    public void UnlockLayer(int layer_index)
    {
        // Adding an existing layer leaves the set unchanged, but the file is still rewritten.
        UncoveredLayerArray.Add(layer_index);
        Save();
    }

    /// <summary>
    /// Build the level tiles
    /// </summary>
    internal void LoadLevel()
    {
        Initialize();
    }

    /// <summary>
    /// Start coloring the tiles
    /// </summary>
    internal void StartTileTransition()
    {
        // Starts the Update fade. The flag is saved so that a reload mid-fade resumes it, since
        // Load restores both flags.
        ItShouldUpdateTileSolidity = true;
        FMOD_StudioSystem.instance.PlayOneShot("event:/Sfx/Background/Bgrd Grass", GAMEOBJECT_MANAGER.Player.transform.position, GAMEOBJECT_MANAGER.ProfileManager.GetCurrentProfile().EffectVolume);
        Save();
    }

    /// <summary>
    /// Start loading this level after running Start
    /// </summary>
    private void Awake()
    {
        // A profile change reruns InitializeSave, reloading the state for the new profile.
        GAMEOBJECT_MANAGER.ProfileManager.OnSaveProfileChanged += ProfileManager_OnSaveProfileChanged;
        InitializeSave();
        AnimatorArray = new Dictionary<int, List<TILE_APPEARING_ANIMATOR>>();
        // Tile must exist before LoadLevel, which iterates it in Initialize.
        Tile = GetTileArrayByLayer();
        // Solidity 0 keeps tiles white only when a fade is neither pending nor running. Every
        // other case shows full colour immediately.
        if (KeepTilesWhite == true && ItShouldUpdateTileSolidity == false && MaterialToChange != null)
        {
            MaterialToChange.SetFloat("_Solidity", 0.0f);
        }
        else if (MaterialToChange != null)
        {
            MaterialToChange.SetFloat("_Solidity", 1.0f);
        }
    }

    /// <summary>
    /// Transfer INTERACTABLE_APPEARING_ANIMATOR from Items GAMEOBJECT to root object
    /// </summary>
    /// <param name="tile_loader_object">New parented objects</param>
    private void CompleteSpecialInformation(GameObject tile_loader_object)
    {
        // The dictionary is recreated here and is only filled afterwards, so
        // ParseOtherInteractable and ReactivateSavedInteractable must run after this method.
        InteractableIdArray = new Dictionary<string, INTERACTABLE_OBJECT>();
        if (tile_loader_object == null)
        {
            return;
        }

        Transform special_object_parent = tile_loader_object.transform;
        foreach (Transform individual_parent in special_object_parent)
        {
            List<INTERACTABLE_APPEARING_ANIMATOR> animator_for_layer = new List<INTERACTABLE_APPEARING_ANIMATOR>();
            // Child names give the layer after the first underscore, so "Zone_3" maps to layer 3.
            string[] split_string = individual_parent.name.Split('_');

            int layer_index = -1;
            GameObject parent_layer = new GameObject();
            // A name without an underscore logs an error and aborts the rest of the children,
            // leaving the id dictionary partly filled.
            if (split_string.Length < 2)
            {
                Debug.LogError("Huge error in tile organizer check that all content under 'items' has a '_' in the name");
                return;
            }

            // "Start" skips parsing and keeps layer_index -1, which is treated as always revealed.
            // A name that fails to parse logs an error, and because TryParse writes 0 on failure
            // it becomes layer 0.
            if (split_string[1] != "Start" && !int.TryParse(split_string[1], out layer_index))
            {
                Debug.LogError("One or more object under CONTENT/Items doesn't follow the pattern Zone_[number]");
            }

            parent_layer.name = "transfered_" + individual_parent.name;
            parent_layer.transform.parent = GAMEOBJECT_MANAGER.RootObject.transform;

            // Each pass takes child 0 and reparents it, which shrinks childCount by one. The loop
            // stops when no children remain or a pass does not shrink the count.
            if (individual_parent.childCount > 0)
            {
                int count;
                do
                {
                    Transform special_object = individual_parent.GetChild(0);
                    // The interactables are collected before reparenting, including inactive ones.
                    INTERACTABLE_OBJECT[] array_interactable = special_object.GetComponentsInChildren<INTERACTABLE_OBJECT>(true);
                    count = individual_parent.childCount;
                    special_object.parent = parent_layer.transform;
                    foreach (INTERACTABLE_OBJECT interactable_object in array_interactable)
                    {
                        if (interactable_object.UniqueIdentifier == null)
                        {
                            Debug.LogError("ID Null : ", interactable_object);
                            continue;
                        }

                        // A duplicate id is logged and the first object registered keeps the key.
                        if (InteractableIdArray.ContainsKey(interactable_object.UniqueIdentifier))
                        {
                            Debug.LogError(interactable_object.name + " has a duplicate unique key(" + interactable_object.UniqueIdentifier + ") with " + InteractableIdArray[interactable_object.UniqueIdentifier].name, interactable_object);
                        }
                        else
                        {
                            InteractableIdArray.Add(interactable_object.UniqueIdentifier, interactable_object);
                        }

                        if (!SkipStartReveal)
                        {
                            if (layer_index < 0 || UncoveredLayerArray.Contains(layer_index))
                            {
                                interactable_object.ItIsRevealed = true;
                            }
                        }
                    }

                    // Revealed layers get no appear animator. In a do-while, continue jumps to the
                    // condition, so the loop still advances to the next child.
                    if (layer_index < 0 || UncoveredLayerArray.Contains(layer_index))
                    {
                        continue;
                    }

                    INTERACTABLE_APPEARING_ANIMATOR animator = special_object.gameObject.AddComponent<INTERACTABLE_APPEARING_ANIMATOR>();
                    Animation animation = special_object.gameObject.AddComponent<Animation>();

                    // The prefix is matched case-insensitively. "prop" objects use PropAnimation,
                    // "noanim" objects get an animator with no clip, and all others use
                    // SpecialObjectAnimation.
                    if (special_object.name.ToLower().StartsWith("prop"))
                    {
                        animator.Initialize(PropAnimation, animation);
                    }
                    else if (special_object.name.ToLower().StartsWith("noanim"))
                    {
                        animator.Initialize(null, null);
                    }
                    else
                    {
                        animator.Initialize(SpecialObjectAnimation, animation);
                    }
                    animator_for_layer.Add(animator);
                } while (individual_parent.childCount > 0 && count > individual_parent.childCount);
            }

            // Only numbered layers are stored, and an uncovered layer is stored with an empty
            // list.
            if (layer_index >= 0)
            {
                SpecialObjectArray.Add(layer_index, animator_for_layer);
            }
        }
    }

    /// <summary>
    /// Create proxy objects
    /// </summary>
    private void Initialize()
    {
        GameObject parent = new GameObject("TileAnimationParent");
        parent.transform.parent = transform;

        // Without the template prefab, nothing is built, MapIsLoaded stays false and neither event
        // fires.
        AnimatorTemplate = Resources.Load<TILE_APPEARING_ANIMATOR>("Prefabs/TileAnimationTemplate");
        MapIsLoaded = false;
        if (AnimatorTemplate == null)
        {
            return;
        }

        AnimatorArray.Clear();
        SpecialObjectArray = new Dictionary<int, List<INTERACTABLE_APPEARING_ANIMATOR>>();
        foreach (KeyValuePair<int, List<TILE_DESCRIPTION>> pair in Tile)
        {
            // Uncovered layers get no proxies and no AnimatorArray entry, so reveal coroutines
            // find nothing to animate for them.
            if (UncoveredLayerArray.Contains(pair.Key))
            {
                continue;
            }

            List<TILE_APPEARING_ANIMATOR> list_tile_animator = new List<TILE_APPEARING_ANIMATOR>();
            GameObject layer_parent = new GameObject("TileLayerParent_" + pair.Key);
            AnimatorArray.Add(pair.Key, list_tile_animator);
            layer_parent.transform.SetParent(parent.transform);
            foreach (TILE_DESCRIPTION tile_description in pair.Value)
            {
                // Tiles with no object, and tiles whose names start with tile_01_00, are left in
                // place without an animator.
                if (tile_description.TileGameObject == null || tile_description.TileGameObject.name.StartsWith("tile_01_00"))
                {
                    continue;
                }

                GameObject tile_gameobject_proxy = new GameObject("tile_proxy");
                // The template instance sits at the tile's position. The tile is then reparented
                // under a proxy child of it, so animating the template moves the tile.
                Transform animator = Instantiate(AnimatorTemplate.transform, tile_description.TileGameObject.transform.position, AnimatorTemplate.transform.rotation) as Transform;
                TILE_APPEARING_ANIMATOR animatorTileObject = animator.GetComponent<TILE_APPEARING_ANIMATOR>();
                Animation tileanim = tile_description.TileGameObject.AddComponent<Animation>();
                tile_gameobject_proxy.transform.SetParent(animator.transform);
                tile_gameobject_proxy.transform.Reset();
                tile_gameobject_proxy.transform.rotation = tile_description.TileGameObject.transform.rotation;
                // The proxy copies the tile's rotation plus 90 degrees about its own x axis before
                // the tile is reparented. SetParent keeps world transforms, so the tile does not
                // move.
                tile_gameobject_proxy.transform.Rotate(Vector3.right, 90.0f);
                tile_gameobject_proxy.transform.position = tile_description.TileGameObject.transform.position;
                tile_description.TileGameObject.transform.SetParent(tile_gameobject_proxy.transform);
                tileanim.AddClip(animatorTileObject.TileAnimation, animatorTileObject.TileAnimation.name);
                animator.SetParent(layer_parent.transform);
                if (tile_description.ObjectGameObjectArray != null)
                {
                    foreach (GameObject game_object in tile_description.ObjectGameObjectArray)
                    {
                        if (game_object == null)
                        {
                            continue;
                        }

                        // Decor objects get the same proxy treatment under the same template
                        // instance and use its ObjectAnimation clip.
                        GameObject decor_gameobject_proxy = new GameObject("decor_proxy");
                        Animation decoranim = game_object.AddComponent<Animation>();
                        decor_gameobject_proxy.transform.SetParent(animator.transform);
                        decor_gameobject_proxy.transform.Reset();
                        decor_gameobject_proxy.transform.rotation = game_object.transform.rotation;
                        decor_gameobject_proxy.transform.Rotate(Vector3.right, 90.0f);
                        decor_gameobject_proxy.transform.position = game_object.transform.position;
                        game_object.transform.SetParent(decor_gameobject_proxy.transform);

                        if (decoranim == null)
                        {
                            continue;
                        }

                        decoranim.AddClip(animatorTileObject.ObjectAnimation, animatorTileObject.ObjectAnimation.name);
                    }
                }

                animatorTileObject.Initialize(tile_description);
                list_tile_animator.Add(animatorTileObject);
            }
        }

        // Both events fire before the special objects are indexed, so listeners see MapIsLoaded
        // false and an empty SpecialObjectArray.
        if (OnTilesOrganized != null)
        {
            OnTilesOrganized();
        }

        if (OnMapLoaded != null)
        {
            OnMapLoaded();
        }

        // Looks up the scene object named "Items". A null result just leaves the id dictionary
        // empty.
        CompleteSpecialInformation(GameObject.Find("Items"));
        ParseOtherInteractable();
        ReactivateSavedInteractable();
        MapIsLoaded = true;
        // For uncovered layers, CompleteSpecialInformation stored empty lists, so this loop mainly
        // removes those layers from Tile.
        foreach (int layer_index in UncoveredLayerArray)
        {
            if (SpecialObjectArray.ContainsKey(layer_index))
            {
                foreach (INTERACTABLE_APPEARING_ANIMATOR animator in SpecialObjectArray[layer_index])
                {
                    animator.BeginTransition();
                }
                Tile.Remove(layer_index);
            }
        }
    }

    /// <summary>
    /// Find manually placed special objects
    /// </summary>
    private void ParseOtherInteractable()
    {
        // Only direct children of the root whose names start with interactable_ (any case) are
        // scanned. The "transfered_" parents created earlier do not match that prefix.
        foreach (Transform t in GAMEOBJECT_MANAGER.RootObject.transform)
        {
            if (!t.name.ToLower().StartsWith("interactable_"))
            {
                continue;
            }

            INTERACTABLE_OBJECT[] array_interactable = t.GetComponentsInChildren<INTERACTABLE_OBJECT>(true);
            foreach (INTERACTABLE_OBJECT interactable in array_interactable)
            {
                if (interactable.UniqueIdentifier == null)
                {
                    Debug.LogError("ID Null : ", interactable);
                    continue;
                }

                if (InteractableIdArray.ContainsKey(interactable.UniqueIdentifier))
                {
                    Debug.LogError(interactable.name + " has a duplicate unique key(" + interactable.UniqueIdentifier + ") with " + InteractableIdArray[interactable.UniqueIdentifier].name);
                }
                else
                {
                    InteractableIdArray.Add(interactable.UniqueIdentifier, interactable);
                }
            }
        }
    }

    /// <summary>
    /// Reset reference in scene
    /// </summary>
    private void ProfileManager_OnSaveProfileChanged()
    {
        InitializeSave();
    }

    /// <summary>
    /// Reactivate specific gameobjects
    /// </summary>
    private void ReactivateSavedInteractable()
    {
        // Null only if CompleteSpecialInformation never ran.
        if (InteractableIdArray == null)
        {
            return;
        }

        for (int index = 0; index < ActivatedInteractableIdList.Count; index++)
        {
            INTERACTABLE_OBJECT interactable;
            // Each saved id that maps to an indexed interactable is replayed in saved order.
            if (InteractableIdArray.TryGetValue(ActivatedInteractableIdList[index], out interactable))
            {
                interactable.ReactivateAfterLoad();
            }
            else if (!GAMEOBJECT_MANAGER.GameController.ItIsSteamRelease)
            {
                //Find unique id raised
                INTERACTABLE_OBJECT[] duplicates = FindObjectsOfType<INTERACTABLE_OBJECT>();
                bool it_is_present = false;
                foreach (INTERACTABLE_OBJECT dupe in duplicates)
                {
                    if (dupe.UniqueIdentifier == ActivatedInteractableIdList[index])
                    {
                        it_is_present = true;
                        Debug.LogError("Save compromised - " + ActivatedInteractableIdList[index] + " --- " + dupe.name + " --- " + dupe.transform.position);
                    }
                }

                if (!it_is_present)
                {
                    Debug.LogError("Save compromised - " + ActivatedInteractableIdList[index] + " --- Could not find more info");
                }
            }
        }
    }

    /// <summary>
    /// Make interactable appear
    /// </summary>
    /// <param name="tiles">Interactables to make appear</param>
    /// <param name="reveal_speed">Appearing speed</param>
    /// <returns>Yield object</returns>
    private IEnumerator RevealInteractables(List<INTERACTABLE_APPEARING_ANIMATOR> tiles, float reveal_speed)
    {
        // Interval is 1/reveal_speed seconds. For example, speed 4 gives 0.25 s. Each item starts
        // its transition before the wait, so the first one begins immediately.
        float time_between_tile = 1.0f / reveal_speed;
        float timer = time_between_tile;
        foreach (INTERACTABLE_APPEARING_ANIMATOR animator_appear in tiles)
        {
            animator_appear.BeginTransition();
            while (timer > 0.0f)
            {
                timer -= Time.deltaTime;
                yield return null;
            }
            // Adding rather than resetting carries frame overshoot forward: a timer at -0.02
            // becomes 0.23 with a 0.25 interval.
            timer += time_between_tile;
        }
        yield break;
    }

    /// <summary>
    /// Reveal zone light
    /// </summary>
    /// <param name="layer_value">Layer index to reveal</param>
    /// <returns>Iterator</returns>
    private IEnumerator RevealLayer(int layer_value, float reveal_speed)
    {
        float asset_delay_timer = 0.0f;
        List<TILE_APPEARING_ANIMATOR> tile_animator_list;
        // Uses the list stored in AnimatorArray itself, so RevealTilesRandomized empties that
        // stored list as it goes.
        if (AnimatorArray.TryGetValue(layer_value, out tile_animator_list))
        {
            yield return StartCoroutine(RevealTilesRandomized(tile_animator_list, reveal_speed));
        }

        // A fixed 1.5 s pause separates the tiles from the interactables.
        while (asset_delay_timer < 1.5f)
        {
            asset_delay_timer += Time.deltaTime;
            yield return null;
        }

        //Wait for interactables to appear
        List<INTERACTABLE_APPEARING_ANIMATOR> interactable_animator_list;
        if (SpecialObjectArray.TryGetValue(layer_value, out interactable_animator_list))
        {
            yield return StartCoroutine(RevealInteractables(interactable_animator_list, reveal_speed));
        }

        // Fires only after both phases finish, so listeners can rely on the layer being fully
        // animated.
        if (OnLayerRevealed != null)
        {
            OnLayerRevealed();
        }

        yield break;
    }

    /// <summary>
    /// Reveal tiles in a random fashion
    /// </summary>
    /// <param name="tiles">Tiles to reveal</param>
    /// <returns>Iterator</returns>
    private IEnumerator RevealTilesRandomized(List<TILE_APPEARING_ANIMATOR> tiles, float reveal_speed)
    {
        float time_between_tile = 1.0f / reveal_speed;
        // The timer starts at 0, so the first tile starts at once and each later one waits one
        // interval.
        float timer = 0.0f;
        if (tiles.Count == 0)
        {
            yield break;
        }

        while (tiles.Count > 0)
        {
            // The index is drawn from the shrinking list, so each tile is picked exactly once in
            // random order.
            int tile_index = Random.Range(0, tiles.Count);
            while (timer > 0.0f)
            {
                timer -= Time.deltaTime;
                yield return null;
            }

            tiles[tile_index].BeginTransition();
            tiles.RemoveAt(tile_index);
            timer += time_between_tile;
        }
        yield break;
    }

    /// <summary>
    /// Reveal tiles with spread
    /// </summary>
    /// <param name="tiles">Tiles</param>
    /// <returns>Iterator</returns>
    private IEnumerator RevealTilesSequential(List<TILE_APPEARING_ANIMATOR> tiles, float reveal_speed)
    {
        float time_between_tile = 1.0f / reveal_speed;
        // Starts at one interval because the tile's transition begins before the wait. The same
        // carry-over as RevealInteractables applies.
        float timer = time_between_tile;
        foreach (TILE_APPEARING_ANIMATOR animator_appear in tiles)
        {
            animator_appear.BeginTransition();
            while (timer > 0.0f)
            {
                timer -= Time.deltaTime;
                yield return null;
            }
            timer += time_between_tile;
        }
        yield break;
    }

    /// <summary>
    /// Reveal zone light
    /// </summary>
    /// <param name="layer_value">Layer index to reveal</param>
    /// <returns>Iterator</returns>
    private IEnumerator RevealZone(int layer_value, Collider inside_collider, float reveal_speed)
    {
        float asset_delay_timer = 0.0f;
        List<TILE_APPEARING_ANIMATOR> tile_animator_list_to_appear = new List<TILE_APPEARING_ANIMATOR>();
        List<INTERACTABLE_APPEARING_ANIMATOR> interactable_animator_list_to_appear = new List<INTERACTABLE_APPEARING_ANIMATOR>();
        List<TILE_APPEARING_ANIMATOR> tile_animator_list;

        //Collect valid tiles
        if (AnimatorArray.TryGetValue(layer_value, out tile_animator_list))
        {
            // Only tiles whose positions lie inside the collider's world-space bounding box are
            // picked.
            tile_animator_list_to_appear = tile_animator_list.FindAll(x => inside_collider.bounds.Contains( x.transform.position ) );
            // Distances are truncated to whole units before comparing. For example, 2.1 and 2.9
            // both become 2 and count as equal, so ordering within a unit band is not fixed.
            tile_animator_list_to_appear.Sort((x, y) => (int)Vector3.Distance(x.transform.position, inside_collider.transform.position) - (int)Vector3.Distance(y.transform.position, inside_collider.transform.position));
            // Picked tiles are removed from the layer's list, so a later zone or layer reveal does
            // not animate them again.
            tile_animator_list.RemoveAll(x => tile_animator_list_to_appear.Contains(x));
            AnimatorArray[layer_value] = tile_animator_list;
        }

        //Animate valid tiles
        if (AnimatorArray.TryGetValue(layer_value, out tile_animator_list))
        {
            yield return StartCoroutine(RevealTilesSequential(tile_animator_list_to_appear, reveal_speed));
        }

        // Zone reveals wait a fixed 3 s before interactables, twice the layer reveal delay.
        while (asset_delay_timer < 3.0f)
        {
            asset_delay_timer += Time.deltaTime;
            yield return null;
        }

        //Collect interactables
        List<INTERACTABLE_APPEARING_ANIMATOR> interactable_animator_list;
        if (SpecialObjectArray.TryGetValue(layer_value, out interactable_animator_list))
        {
            // Interactables are selected, sorted and removed the same way as tiles, so each one
            // appears only once.
            interactable_animator_list_to_appear = interactable_animator_list.FindAll(x => inside_collider.bounds.Contains(x.transform.position));
            interactable_animator_list_to_appear.Sort((x, y) => (int)Vector3.Distance(x.transform.position, inside_collider.transform.position) - (int)Vector3.Distance(y.transform.position, inside_collider.transform.position));
            interactable_animator_list.RemoveAll(x => interactable_animator_list_to_appear.Contains(x));
            SpecialObjectArray[layer_value] = interactable_animator_list;
        }

        //Wait for interactables to appear
        if (SpecialObjectArray.TryGetValue(layer_value, out interactable_animator_list))
        {
            yield return StartCoroutine(RevealInteractables(interactable_animator_list_to_appear, reveal_speed));
        }

        yield break;
    }

    /// <summary>
    /// Update tile animation if needed
    /// </summary>
    private void Update()
    {
        // Runs only after StartTileTransition or a load sets the flag, and stops once
        // KeepTilesWhite turns false.
        if (KeepTilesWhite == true && ItShouldUpdateTileSolidity)
        {
            TileSolidityTimer += Time.deltaTime;
            if (MaterialToChange != null)
            {
                // Linear fade. For example, with TimeToColorTiles 2 and 0.5 s elapsed, solidity is
                // 0.25. Lerp clamps, so the value never exceeds 1.
                MaterialToChange.SetFloat("_Solidity", Mathf.Lerp(0.0f, 1.0f, TileSolidityTimer / TimeToColorTiles));
            }
            if (TileSolidityTimer >= TimeToColorTiles)
            {
                KeepTilesWhite = false;
                if (MaterialToChange != null)
                {
                    MaterialToChange.SetFloat("_Solidity", 1.0f);
                }
                // Saving with KeepTilesWhite false makes reloads start fully coloured. Awake then
                // sets solidity 1.
                Save();
            }
        }
    }
}
