/*
 * Builds a Unity scene from a Tiled .tmx map. The XML is parsed into doc, and each base64 tile
 * layer is decoded into gids. Each gid is matched against the tiles association array to
 * instantiate a prefab on a grid, while object groups become prefabs placed from pixel
 * coordinates. loadTMX runs every tile layer before any object group, so mapWidth is already set
 * when object cell indices are computed. Placed tiles are recorded in TileMap and Children and
 * placed objects in object_map; while a tile layer is placed, the tileX/tileZ/tileNum cursor can
 * be read through the getters.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Xml;
using System.Linq;
using UnityEngine;

public class tileLoader : MonoBehaviour
{
    /// <summary>
    /// Grid size in tiles, overwritten from the width and height attributes of each tile layer that
    /// loadTMXTileLayer reads, so after several layers they hold the last layer's values.
    /// </summary>
    public int mapWidth;
    public int mapHeight;

    /// <summary>
    /// World size of one grid cell, used by every overload that receives no explicit size and
    /// always by the object index computation in loadTMXObjectLayer.
    /// </summary>
    public float tileSize = 3;
    /// <summary>
    /// Links Tiled gids and tileset-local ids to prefabs; searched linearly by getTileFromGID and
    /// getTileFromID, so with duplicate keys the earliest entry wins.
    /// </summary>
    public tileAssociation[] tiles = new tileAssociation[0];

    /// <summary>
    /// One entry per non-empty tile cell placed, holding its row-major index and gid minus one;
    /// entries are appended on every load and not cleared in this class.
    /// </summary>
    public List <FenvatiaTileMap> TileMap = new List<FenvatiaTileMap>();
    /// <summary>
    /// Record of each placed tile instance with its cell index and tileset-local id, appended
    /// alongside TileMap.
    /// </summary>
    public List<CHILDREN_MAP> Children = new List<CHILDREN_MAP> ();

    public MapProperties properties = new MapProperties ();
    /// <summary>
    /// Every tiledObjectProperties component attached to an object placed by loadTMXObjectLayer, in
    /// placement order.
    /// </summary>
    public List<tiledObjectProperties> object_map = new List<tiledObjectProperties>();


    /// <summary>
    /// Parsed map shared by all loaders and property getters; getMapProperty and getNamedType use
    /// it without a null check, so loadDoc must have run first.
    /// </summary>
    protected XmlDocument doc;
    /// <summary>
    /// When it equals the requested path, loadDoc keeps the current doc instead of parsing again.
    /// </summary>
    protected string lastLoadedDoc;

    /// <summary>
    /// Placement cursor for the tile being placed: column, row and running cell number. It is reset
    /// to -1 after a layer succeeds, and keeps its last values if loadTMXTileLayer returns early.
    /// </summary>
    private int tileX = -1;
    private int tileZ = -1;
    private int tileNum = -1;

    public int getX()
    {
        return tileX;
    }

    /// <summary>
    /// Returns the row counter tileZ, because rows are laid out along the world x axis and columns
    /// along world z.
    /// </summary>
    public int getY()
    {
        return tileZ;
    }

    public IList<FenvatiaTileMap> Getmap()
    {

        return TileMap;
    }

    /// <summary>
    /// Number of tile associations, not anything about the map's size.
    /// </summary>
    public int getLenght()
    {

        return tiles.Length;
    }

    public int getCurrentTile()
    {
        return tileNum;
    }

    public int getMapWidth()
    {
        return mapWidth;
    }

    public int getMapHeight()
    {
        return mapHeight;
    }

    /// <summary>
    /// Returns the first association with this gid, or null when none matches; loadTMXTileLayer
    /// treats a null for gid 0 as an empty cell.
    /// </summary>
    public tileAssociation getTileFromGID(int tileGID)
    {
        foreach (tileAssociation t in tiles) {
            if (t.gid == tileGID) {
                return t; 
            }
        }

        return null;
    }

    /// <summary>
    /// Same linear search keyed on tileset name plus tileset-local id.
    /// </summary>
    public tileAssociation getTileFromID(string tileset, int tileID)
    {
        foreach (tileAssociation t in tiles) {
            if (t.tileset == tileset && t.id == tileID) {
                return t; 
            }
        }

        return null;
    }

    /// <summary>
    /// The shorter overloads fill in the tileSize field and/or a throwaway output array; all of
    /// them end in the four-argument loadTMX.
    /// </summary>
    public bool loadTMX(string _pathToMap)
    {
        return loadTMX(_pathToMap, tileSize);
    }

    public bool loadTMX(string _pathToMap, float _tileSize)
    {
        GameObject[] go = null;
        return loadTMX(_pathToMap, _tileSize, ref go);
    }

    public bool loadTMX(string _pathToMap, ref GameObject[] createdGameObjects)
    {
        return loadTMX(_pathToMap, tileSize, ref createdGameObjects);
    }

    /// <summary>
    /// Places all tile layers, then all object groups, in document order, appending each layer's
    /// instances after whatever createdGameObjects already held. At the first failing layer it
    /// returns false; instances from earlier layers stay in the scene, and the caller's array keeps
    /// what was merged before the failure.
    /// </summary>
    public bool loadTMX(string _pathToMap, float _tileSize, ref GameObject[] createdGameObjects)
    {
        if (!loadDoc(_pathToMap)) {
            Debug.LogError("Failed to load .tmx " + _pathToMap);
            return false;
        }

        // A null array is replaced so the concatenation below can read its Length.
        if (createdGameObjects == null)
            createdGameObjects = new GameObject[0];

        // Load tiles for every layer
        GameObject[] newTiles = new GameObject[0];

        XmlNodeList allLayers = doc.GetElementsByTagName("layer");
        for (int i = 0; i < allLayers.Count; i++) {
            // Each layer is found again by its name attribute through getNamedType, which returns
            // the first element with that name.
            if (!loadTMXTileLayer(_pathToMap, allLayers[i].Attributes["name"].Value, _tileSize, ref newTiles)) {
                return false;
            }

            // Concatenation: 3 existing objects plus a 10 x 8 layer give 83 slots, including null
            // slots for empty cells.
            GameObject[] combinedTiles = new GameObject[createdGameObjects.Length + newTiles.Length];
            createdGameObjects.CopyTo(combinedTiles, 0);
            newTiles.CopyTo(combinedTiles, createdGameObjects.Length);
            createdGameObjects = combinedTiles;
        }

        // Load objects for every object layer
        XmlNodeList allObjectLayers = doc.GetElementsByTagName("objectgroup");
        for (int i = 0; i < allObjectLayers.Count; i++) {
            // Reset per group, because loadTMXObjectLayer appends to whatever array it is given.
            newTiles = new GameObject[0];
            if (!loadTMXObjectLayer(_pathToMap, allObjectLayers[i].Attributes["name"].Value, _tileSize, ref newTiles)) {
                return false;
            }

            GameObject[] combinedTiles = new GameObject[createdGameObjects.Length + newTiles.Length];
            createdGameObjects.CopyTo(combinedTiles, 0);
            newTiles.CopyTo(combinedTiles, createdGameObjects.Length);
            createdGameObjects = combinedTiles;
        }

        return true;
    }

    // Backwards compatible
    public bool loadTMXLayer(string _pathToMap, string _layerName, ref GameObject[] createdGameObjects)
    {
        return loadTMXLayer(_pathToMap, _layerName, tileSize, ref createdGameObjects);
    }

    /// <summary>
    /// Dispatches on which element type carries this name; a tile layer is tried before an object
    /// group, and false is returned if neither exists.
    /// </summary>
    public bool loadTMXLayer(string _pathToMap, string _layerName, float _tileSize, ref GameObject[] createdGameObjects)
    {
        if (!loadDoc(_pathToMap))
            return false;

        XmlNode layerNode = null;

        if (getNamedType(_layerName, "layer", ref layerNode)) {
            return loadTMXTileLayer(_pathToMap, _layerName, _tileSize, ref createdGameObjects);
        }
        else if (getNamedType(_layerName, "objectgroup", ref layerNode)) {
            return loadTMXObjectLayer(_pathToMap, _layerName, _tileSize, ref createdGameObjects);
        }

        return false;
    }

    public bool loadTMXObjectLayer(string _pathToMap, string _layerName, ref GameObject[] outObjects)
    {
        return loadTMXObjectLayer(_pathToMap, _layerName, tileSize, ref outObjects);
    }

    public bool loadTMXObjectLayer(string _pathToMap, string _layerName)
    {
        GameObject[] go = null;
        return loadTMXObjectLayer(_pathToMap, _layerName, tileSize, ref go);
    }

    /// <summary>
    /// Instantiates one prefab per object element in the named group and appends each to
    /// outObjects, keeping its earlier contents. Tiled pixel coordinates are scaled by _tileSize
    /// over the map's tilewidth. Objects with an unknown gid, no prefab, or an unfound tileset are
    /// skipped with a log. Any exception ends the method with false and leaves already created
    /// objects in the scene.
    /// </summary>
    public bool loadTMXObjectLayer(string _pathToMap, string _layerName, float _tileSize, ref GameObject[] outObjects)
    {
        if (!loadDoc(_pathToMap))
            return false;

        if (outObjects == null)
            outObjects = new GameObject[0];

        try {
            XmlNode objectLayerNode = null;
            if (!getNamedType(_layerName, "objectgroup", ref objectLayerNode)) {
                Debug.LogError("Could not place tiles. There was a problem getting the object layer '" + _layerName + "'");
                return false;
            }

            // Retrieve the original map tile sizes
            XmlNodeList mapNode = doc.GetElementsByTagName("map");
            if (mapNode.Count < 1) {
                Debug.LogError("No map elements were found.");
                return false;
            }
            // Pixels-to-world factor: _tileSize 3 with a map tilewidth of 32 gives 0.09375 world
            // units per pixel.
            float conversion = _tileSize / Convert.ToSingle(mapNode[0].Attributes["tilewidth"].Value);

            // Local handles
            foreach (XmlNode tileNode in objectLayerNode) {
                // Child nodes with other names in the group are ignored.
                if (tileNode.Name == "object") {

                    // The gid of the placed object tile
                    int objectGid = Convert.ToInt32(tileNode.Attributes["gid"].Value);
                    tileAssociation objectTa = getTileFromGID(objectGid);

                    // Ignore if the gid is unknown (the map is asking for a tile you don't have in your component)
                    if (objectTa == null) {
                        Debug.LogWarning("Skipping object!  The objectgroup '" + objectLayerNode.Attributes["name"].Value + "' is asking for a tile gid that this 'tileLoader' component doesn't have: object tile gid " + objectGid);
                        continue;
                    }

                    // Ignore if the prefab is not assigned (this is deprecated, but may prevent errors later on)
                    if (objectTa.prefab == null) {
                        Debug.LogWarning("Ignoring tile id: " + objectTa.id + " in tileset " + objectTa.tileset + " (gid: " + objectTa.gid + ").  It's corresponding prefab '" + objectTa.prefabName + "' is missing. Try running step 2 again and then running loadTMX() again?");
                        continue;
                    }

                    // Get original tile size for object
                    XmlNode tileset = null;
                    if (!getNamedType(objectTa.tileset, "tileset", ref tileset)) {
                        Debug.LogError("Could not retrieve the tileset '" + objectTa.tileset + "' for placed object: " + objectTa.displayName + " id:" + objectTa.id + " gid:" + objectTa.gid + ". Was the map changed? Suggest running step 2 on the tileLoader again.");
                        continue;
                    }
                    // World size of this object's own tileset tile, which sets the center offset
                    // below; a 64-pixel tileset gives 6 with the factor above. This local shadows
                    // the tileSize field, which is why the index below names this.tileSize.
                    float tileSize = conversion * Convert.ToSingle(tileset.Attributes["tilewidth"].Value);

                    // x and y given
                    float givenX = conversion * (Convert.ToSingle(tileNode.Attributes["x"].Value)) - _tileSize / 2;
                    // Like x on the line above, y is scaled and shifted back by half a grid cell:
                    // 64 pixels gives 64 * 0.09375 - 1.5 = 4.5.
                    float givenY = conversion * (Convert.ToSingle(tileNode.Attributes["y"].Value)) - _tileSize / 2;


                    // Construct
                    GameObject newObject = (GameObject)Instantiate(objectTa.prefab);

                    if (newObject == null) {
                        Debug.LogWarning("Failed to instantiate '" + objectTa.displayName + "' with prefab: " + objectTa.prefab + " gid: " + objectTa.gid + " in object layer '" + _layerName + "' with id: " + objectTa.id);
                        continue;
                    }

                    // Parent
                    newObject.transform.parent = this.transform;

                    // Apply rotation
                    float rotZ = 0;
                    if (tileNode.Attributes["rotation"] != null) {
                        rotZ = Convert.ToSingle(tileNode.Attributes["rotation"].Value);
                    }
                    
                    // Keeps the prefab's own x and z angles and replaces only y with Tiled's
                    // rotation, turning the object about the world vertical axis.
                    newObject.transform.localRotation = Quaternion.Euler(objectTa.prefab.transform.localEulerAngles.x, rotZ, objectTa.prefab.transform.localEulerAngles.z);

                    // Apply position
                    Vector2 pos = getObjectCenter(givenX, givenY, rotZ, tileSize);
                    // The map-space (x, y) are stored into world (z, x), matching tile placement
                    // where columns run along world z and rows along world x.
                    newObject.transform.localPosition = new Vector3(pos.y, 0, pos.x);

                    //Apply custom name
                    if (tileNode.Attributes["name"] != null) {
                        string name = tileNode.Attributes["name"].Value;
                        // An empty name attribute leaves the instance's default name in place.
                        if (name != String.Empty) {
                            newObject.name = name;
                        }
                    }

                    // Apply properties
                    XmlNode properties = getNamedChild(tileNode, "properties");
                    if (properties != null) {
                        foreach (XmlNode property in properties) {
                            processObjectProperty(newObject, property.Attributes["name"].Value, property.Attributes["value"].Value);
                        }
                    }

                    tiledObjectProperties property_o = newObject.GetComponent<tiledObjectProperties>();
                    if (property_o == null)
                        property_o = newObject.AddComponent<tiledObjectProperties>();

                    // Row-major cell index from the world position: pos (4.5, 6) with tileSize 3
                    // and mapWidth 10 gives 6 / 3 * 10 + 4.5 / 3 = 21.5, truncated to 21.
                    int index_map = (int)((pos.y / this.tileSize) * mapWidth + (pos.x / this.tileSize));
                    property_o.SetIndex(index_map);
                    property_o.SetTileId(objectTa.id);

                    object_map.Add(property_o);

                    // Add to master list
                    Array.Resize(ref outObjects, outObjects.Length + 1);
                    // outObjects grew by one just above; as a ref parameter, the caller's variable
                    // holds every object placed so far, even if a later one throws.
                    outObjects[outObjects.Length - 1] = newObject;
                }
            }
        }
        catch {
            // Every exception type lands here and nothing created so far is destroyed.
            Debug.LogError("There was an error in placing the objects. An exception was caught. ");
            return false;
        }

        return true;
    }

    public bool loadTMXTileLayer(string _pathToMap, string _layerName, ref GameObject[] outTiles)
    {
        return loadTMXTileLayer(_pathToMap, _layerName, tileSize, ref outTiles);        
    }

    public bool loadTMXTileLayer(string _pathToMap, string _layerName)
    {
        GameObject[] go = null;
        return loadTMXTileLayer(_pathToMap, _layerName, tileSize, ref go);
    }

    /// <summary>
    /// Decodes one base64 tile layer and instantiates a prefab per non-zero gid. outTiles is
    /// replaced with one slot per cell in row-major order, null for empty cells. While it runs, the
    /// tileX/tileZ/tileNum cursor advances, so tileVariant hooks called from placeLevelTile can
    /// read the current cell through the getters.
    /// </summary>
    public bool loadTMXTileLayer(string _pathToMap, string _layerName, float _tileSize, ref GameObject[] outTiles)
    {
        if (!loadDoc(_pathToMap))
            return false;

        XmlNode node = null;
        if (!getNamedType(_layerName, "layer", ref node)) {
            Debug.LogError("Could not place tiles. There was a problem getting the tile layer '" + _layerName + "'");
            return false;
        }

        // Make sure this element contains the "data" element
        if (node.FirstChild.Name != "data") {
            // Reached when the layer's first child node is not data, for instance when another
            // element comes before it.
            Debug.LogError("Could not place tiles. The " + _layerName + " layer has no 'data' attribute.");
            return false;
        }

        if (node.FirstChild.Attributes["encoding"] == null || node.FirstChild.Attributes["encoding"].Value != "base64") {
            Debug.LogError("Could not place tiles because the map was not saved with base64 encoding.");
            return false;
        }

        // Keep track of dimensions of final map
        mapWidth = Convert.ToInt32(node.Attributes["width"].Value);
        // Both sizes are stored before the data is validated, so a layer rejected below still
        // changes mapWidth and mapHeight.
        mapHeight = Convert.ToInt32(node.Attributes["height"].Value);

        // Create a String, which is a set of tiles wich will then be turned into an array
        string mapLayerData = node.FirstChild.InnerText;
        byte[] MapStringToByteArray = Convert.FromBase64String(mapLayerData);

        // Four bytes per cell: a 10 x 8 layer must decode to exactly 320 bytes.
        if ((mapWidth * mapHeight * 4) != MapStringToByteArray.GetLength(0)) {
            Debug.LogError("Could not place tiles because it's data has the wrong size! Should be: " + (mapWidth * mapHeight * 4) + " but found: " + MapStringToByteArray.GetLength(0));
            return false;
        }

        // Convert array of bytes into an array of tile id's            

        //This is the array to be loaded and used in the world.
        int [] tileArray = new int[mapWidth * mapHeight];
        int byteArrayCollected = 0;

        // Each cell is a little-endian 32-bit gid: bytes 05 00 00 00 give 5, and bytes 00 01 00 00
        // give 256.
        for (int i = 0; i < MapStringToByteArray.GetLength(0); i += 4)
            {
            tileArray[byteArrayCollected] =
                MapStringToByteArray[i] | MapStringToByteArray[i + 1] << 8 | MapStringToByteArray[i + 2] << 16 | MapStringToByteArray[i + 3] << 24;

            byteArrayCollected++;
            }

        // TileArray is now a decoded version of the ID's 
        outTiles = new GameObject[(mapWidth * mapHeight)];

        // Go through every piece of raw tile data and place a tile
        tileX = 0;
        tileZ = 0;
        tileNum = 0;
        foreach (int currentTileArrayInt in tileArray) {

            // Find a tile association that matches this tile id
            tileAssociation ta = getTileFromGID(currentTileArrayInt);

            // The map is asking us to place a tile we don't have an association for?? Abort
            if (ta == null && currentTileArrayInt != 0) {
                // An unknown non-zero gid aborts the layer; tiles placed before it remain
                // instantiated and recorded in TileMap and Children.
                Debug.LogError("Aborting tile placement.  The map is asking for tiles that the 'tileLoader' component doesn't have: tile gid " + currentTileArrayInt);
                return false;
            }

            // Construct
            GameObject tileObject = null;
            if (ta != null) {

                //Record the position of the tile so the map can be reconstructed

                FenvatiaTileMap placed_tile = new FenvatiaTileMap ();

                int index_map = (tileZ * mapWidth) + tileX; 
                placed_tile.Index_map = index_map;
                // Stored as gid minus one: gid 5 becomes Tile_ID 4.
                placed_tile.Tile_ID = ta.gid - 1; 

                TileMap.Add (placed_tile);

                // placeLevelTile also runs the instance's tileVariant hooks, while the cursor
                // still points at this cell.
                tileObject = placeLevelTile(ta);

                if (tileObject != null) {
                    // Row 2, column 3 with size 3 lands at (6, 0, 9).
                    tileObject.transform.localPosition = new Vector3 (tileZ * _tileSize, 0, tileX * _tileSize);
                    CHILDREN_MAP child_comp = new CHILDREN_MAP ();
                    // Every tile recorded here gets layer identifier 0, whichever layer it came
                    // from.
                    child_comp.IdentifiantLayer = 0;
                    child_comp.OwnGameObject = tileObject;
                    child_comp.IndexMap = index_map;
                    child_comp.IdentifierTileset = ta.id;
                    Children.Add (child_comp);
                } else {
                    //Child won't be added. Will give an error.
                    Debug.LogError ("Aborting tile placement.  Could not place tile " + ta.displayName + " gid: " + ta.gid + " at z:" + tileZ + " x:" + tileX);
                    return false;
                }
            }

            // The cursor advances for every cell, placed or empty, wrapping to the next row at
            // mapWidth.
            tileX++;
            if (tileX >= mapWidth) {
                tileX = 0;
                tileZ++;
            }

            outTiles[tileNum] = tileObject;
            tileNum++;

        }

        //if we have the component, search these things in the layer
        if (GetComponent<LAYER_HUB> () != null) 
        {
            // Called once after the whole layer is placed, and only when a LAYER_HUB sits on this
            // same GameObject.
            GetComponent<LAYER_HUB> ().SearchTheObjectInLayer (); 
        }


        // The cursor goes back to -1 only on success; the early returns above leave it at the
        // failing cell.
        tileX = -1;
        tileZ = -1;
        tileNum = -1;

        return true;
    }

    /// <summary>
    /// Returns false for an empty path or a missing file; otherwise parses the file into doc unless
    /// path equals lastLoadedDoc. A parse failure logs and returns false, leaving doc as a fresh
    /// empty XmlDocument.
    /// </summary>
    public bool loadDoc(string path)
    {
        if (path == String.Empty) {
            Debug.Log("Tried to load .tmx file using tileLoader component in: " + this.name + ", but the file path has not been set.");
            return false;
        }

        if (!File.Exists(path)) {
            Debug.LogError("The file: '" + path + "' does not exist.");
            return false;
        }

        if (lastLoadedDoc == path)
            return true;

        doc = new XmlDocument();
        // With no resolver, external resources referenced from the file, such as DTDs or external
        // entities, are not fetched during Load.
        doc.XmlResolver = null;
        try {
            doc.Load(path);
            return true;
        }
        catch {
            Debug.LogError("Error reading XML file. Check syntax.");
            return false;
        }
    }


    /// <summary>
    /// Turns one association into a scene instance. A standIn prefab is swapped for its
    /// sourcePrefab, and a tileVariant on that prefab picks a weighted variant and a random y turn.
    /// The result is parented to this loader with its angles snapped to multiples of 90. A null
    /// return makes loadTMXTileLayer abort.
    /// </summary>
    private GameObject placeLevelTile(tileAssociation ta)
    {
        if (ta == null) {
            Debug.LogError("An invalid tile association was provided.");
            return null;
        }

        // Ignore if the prefab is not assigned (this is deprecated, but may prevent errors later on)
        if (ta.prefab == null) {
            Debug.LogWarning("Ignoring tile id: " + ta.id + " in tileset " + ta.tileset + " (gid: " + ta.gid + ").  It's corresponding prefab '" + ta.prefabName + "' is missing. Try running step 2 again and then running loadTMX() again?");
            return null;
        }

        // Get prefab
        GameObject standInPrefab = null;
        standIn standIn_comp = ta.prefab.GetComponent<standIn>();

        if (standIn_comp != null) {
            // This is a rotated variant of another prefab
            if (standIn_comp.sourcePrefab == null) {
                Debug.LogError("The tile standIn prefab: " + ta.prefab.name + " is missing its source prefab!  You must designate this Tile as a rotated variant again, because it's source was somehow lost.");
                return null;
            }

            standInPrefab = standIn_comp.sourcePrefab;
        } else {
            standInPrefab = ta.prefab;
        }

        // Check for tileVariant component, pick any variants available
        tileVariant standInPrefab_tv = standInPrefab.GetComponent<tileVariant>();
        // Read from the pre-variant prefab; this component, not the chosen variant's, also
        // supplies the random turn applied further down.
        if (standInPrefab_tv != null) {
            standInPrefab = standInPrefab_tv.chooseVariant();
        }
            
        // construct prefab, noting whether or not we're supposed to rotate it dynamically
        GameObject newTile = (GameObject)Instantiate(standInPrefab); //Instantiate the prefab

        // Apply rotation
        Quaternion rotation = newTile.transform.rotation;

        // if the prefab has a rotated Variant
        rotatedVariant standInPrefab_rv = newTile.GetComponent<rotatedVariant>();
        // rotation starts as the new instance's own rotation and is replaced by
        // rotatedVariant.baseRotation when that component is present.
        if (standInPrefab_rv != null) {
            rotation = standInPrefab_rv.baseRotation;
        }

        // parent
        newTile.transform.parent = this.transform;  //maky gameobject children of this gameobject
        // Set after parenting, so the rotation is relative to this loader's transform.
        newTile.transform.localRotation = rotation; //the rotation of the game object

        // Apply rotation offset of the standIn
        if (standIn_comp != null) {
            // Turns accumulate about local y: the standIn offset first, then the tileVariant turn.
            newTile.transform.Rotate(0, standIn_comp.rotationOffset, 0);
        }

        // Check for tileVariant
        if (standInPrefab_tv != null) {
            // Apply rotation of tileVariant
            newTile.transform.Rotate(0, standInPrefab_tv.chooseRotation(), 0);     
        }

        // Round to increments of 90 degrees to stay aligned with the grid

        // Euler angles for rotation of newTile
        Vector3 rotNewTile = newTile.transform.localEulerAngles;

        // Each angle snaps to the nearest multiple of 90: 137 becomes round(1.52) * 90 = 180. This
        // also applies to turns from a free rotation type.
        rotNewTile.x = Mathf.Round(rotNewTile.x / 90) * 90;
        rotNewTile.y = Mathf.Round(rotNewTile.y / 90) * 90;
        rotNewTile.z = Mathf.Round(rotNewTile.z / 90) * 90;
        
        // Apply the calculated rotation
        newTile.transform.localRotation = Quaternion.Euler(rotNewTile);

        // Call tileVariant's extra functions
        standInPrefab_tv = newTile.GetComponent<tileVariant>();
        // Looked up again on the instance, since the chosen variant may carry a different
        // tileVariant or none; its hooks receive this loader.
        if (standInPrefab_tv != null) {
            standInPrefab_tv.onTilePlacement(this);
            standInPrefab_tv.variateChildren(this);
        }

        return newTile;
    }

    /// <summary>
    /// Reads a named property from the properties child of the single map element; zero or several
    /// map elements fail, and value is only written on success.
    /// </summary>
    public bool getMapProperty(string property, ref string value)
    {
        XmlNodeList mapNode = doc.GetElementsByTagName("map");

        if (mapNode.Count < 1) {
            Debug.LogError("There was an error getting a property for the map because the map element could not be found.");
            return false;
        }

        if (mapNode.Count > 1) {
            Debug.LogError("There was an error getting a property for the map because there is more than 1 'map' element.");
            return false;
        }

        // check its child nodes for a "properties" element
        if (getNodeProperty(mapNode[0], property, ref value)) {
            return true;
        }
        else {
            Debug.LogWarning("Could not find the property '" + property + "' in the <map> element.");
            return false;
        }
    }

    /// <summary>
    /// Finds the tileset by name, then its tile child with the matching id attribute via an XPath
    /// query relative to that tileset, then the named property. Empty tileset or property names
    /// fail before doc is touched.
    /// </summary>
    public bool getTileProperty(string tilesetName, int tileID, string property, ref string value)
    {
        if (tilesetName == String.Empty) {
            Debug.LogError("Could not get property because the tileset name has not been specified.");
            return false;
        }

        if (property == String.Empty) {
            Debug.LogError("Could not get property because the property name has not been specified.");
            return false;
        }

        // retrieve the tileset node
        XmlNode tileset = null;
        if (!getNamedType(tilesetName, "tileset", ref tileset)) {
            Debug.LogError("Could not get tile property because the tileset " + tilesetName + " was not found.");
            return false;
        }

        // retrieve the tile element we're looking for
        XmlNode tileNode = tileset.SelectSingleNode("tile[@id='" + tileID + "']");
        if (tileNode == null) {
            Debug.LogError("Could not get tile property because the tileID is out of range.");
            return false;
        }

        if (getNodeProperty(tileNode, property, ref value)) {
            return true;
        }

        Debug.LogError("The property " + property + " could not be found for tile " + tileID + " in " + tilesetName);
        return false;
    }

    /// <summary>
    /// Puts into output the first element of the given tag whose name attribute matches exactly;
    /// output is left untouched on false.
    /// </summary>
    protected bool getNamedType(string name, string type, ref XmlNode output)
    {
        if (name == String.Empty) {
            Debug.LogError("Failed because the " + type + " name has not been specified.");
            return false;
        }

        XmlNodeList types = doc.GetElementsByTagName(type);
        if (types.Count < 1) {
            return false;
        }

        // find layer by name
        for (int i = 0; i < types.Count; i++) {
            if (types[i].Attributes["name"].Value == name) {
                output = types[i];
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Only direct children are scanned, and the first with a matching name wins.
    /// </summary>
    public static XmlNode getNamedChild(XmlNode parent, string childName)
    {
        foreach (XmlNode node in parent.ChildNodes) {
            if (node.Name == childName)
                return node;
        }

        return null;
    }

    /// <summary>
    /// Searches each direct properties child of node for an element with the matching name
    /// attribute and copies its value attribute; the first match wins, and value is untouched
    /// otherwise.
    /// </summary>
    public static bool getNodeProperty(XmlNode node, string property, ref string value)
    {
        foreach (XmlNode child in node.ChildNodes) {
            if (child.Name == "properties") {
                foreach (XmlNode c in child.ChildNodes) {
                    if (c.Attributes["name"].Value == property) {
                        value = c.Attributes["value"].Value;
                        return true;                  
                    }
                }
            }
        }
        return false;
    }


    /// <summary>
    /// Moves the given corner by half the tile diagonal toward the angle rotation - 45. With
    /// rotation 0 and tileSize 3, the offset is 2.121 * (cos -45, sin -45) = (+1.5, -1.5); with
    /// rotation 90 it becomes (+1.5, +1.5).
    /// </summary>
    private static Vector2 getObjectCenter(float givenX, float givenY, float givenRotation, float tileSize)
    {
        float totalWidth = Mathf.Sqrt(2) / 2 * tileSize;
        givenRotation -= 45;

        givenX += totalWidth * Mathf.Cos(givenRotation * Mathf.Deg2Rad);
        givenY += totalWidth * Mathf.Sin(givenRotation * Mathf.Deg2Rad);

        return new Vector2(givenX, givenY);
    }

    /// <summary>
    /// Default handler for one object property: stores the pair on a tiledObjectProperties
    /// component, adding one if the object has none. It is virtual so subclasses can interpret
    /// properties differently.
    /// </summary>
    public virtual void processObjectProperty(GameObject o, string property, string value)
    {
        tiledObjectProperties to = o.GetComponent<tiledObjectProperties>();

        if (to == null)
            to = o.AddComponent<tiledObjectProperties>();

        to.addKey(property, value);
    }

} // End of class

/// <summary>
/// Serializable key/value pair; each instance also allocates its own FenvatiaTileMap in
/// position_properties.
/// </summary>
[Serializable]
public class tiledKeyPair  
{    
    public string key;
    public string value;

    public FenvatiaTileMap position_properties = new FenvatiaTileMap();

    public tiledKeyPair(string _key, string _val)
    {
        key = _key;
        value = _val;
    }
}
