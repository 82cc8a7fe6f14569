/*
 * Builds a per-tileset index of tiles from this object's tileLoader children and links each tile
 * to the map and element objects, found by tag, that share its IndexMap. It then flattens the
 * index into the three parallel lists of the TILE_ORGANIZER on the object tagged AllTile.
 */
using UnityEngine;
using System.Collections.Generic;

public class LAYER_HUB : MonoBehaviour {
    public int IDLAYER;
    GameObject[] MapArray;
    GameObject[] ElementArray;
    GameObject TileManager;

    Dictionary<int, Dictionary<int, TILE_DESCRIPTION>> TileArray = new Dictionary<int, Dictionary<int, TILE_DESCRIPTION>>();

    public void SearchTheObjectInLayer() {
        MapArray = GameObject.FindGameObjectsWithTag("Map");
        ElementArray = GameObject.FindGameObjectsWithTag("Element");

        TileManager = GameObject.FindGameObjectWithTag("AllTile");

        TILE_ORGANIZER TileOrganizer = TileManager.GetComponent<TILE_ORGANIZER>();

        Dictionary<int, TILE_DESCRIPTION> DicoOfTile = null;

        if (TileArray == null) {
            TileArray = new Dictionary<int, Dictionary<int, TILE_DESCRIPTION>>();
        }

        // Tiles are grouped by IdentifierTileset and then keyed by IndexMap; a repeated IndexMap
        // within one tileset makes Dictionary.Add throw.
        foreach (CHILDREN_MAP childs in GetComponent<tileLoader>().Children) {
            if (!TileArray.TryGetValue(childs.IdentifierTileset, out DicoOfTile)) {
                TileArray.Add(childs.IdentifierTileset, new Dictionary<int, TILE_DESCRIPTION>());
                DicoOfTile = TileArray[childs.IdentifierTileset];
            }

            DicoOfTile.Add(childs.IndexMap, new TILE_DESCRIPTION(childs.IndexMap, childs.IdentifierTileset));
        }

        foreach (int key in TileArray.Keys) {
            
            Dictionary<int, TILE_DESCRIPTION> DicoOfTileAux = null;

            DicoOfTileAux = TileArray[key];

            foreach (GameObject map in MapArray) {
                foreach (CHILDREN_MAP childs in map.GetComponent<tileLoader>().Children) {
                    TILE_DESCRIPTION TileDescriPtr = null;

                    // Matching uses IndexMap only, so a map child is linked into every tileset
                    // that has a tile with that index. If several map children match, the last one
                    // found stays.
                    if (DicoOfTileAux.TryGetValue(childs.IndexMap, out TileDescriPtr)) {
                        TileDescriPtr.TileGameObject = childs.OwnGameObject;
                    }
                }
            }

            foreach (GameObject element in ElementArray) {
                foreach (CHILDREN_MAP childs in element.GetComponent<tileLoader>().Children) {
                    TILE_DESCRIPTION TileDescriPtr = null;

                    if (DicoOfTileAux.TryGetValue(childs.IndexMap, out TileDescriPtr)) {
                        // Element objects collect in a list that is created on the first match,
                        // while a map match replaces a single reference.
                        if (TileDescriPtr.ObjectGameObjectArray == null) {
                            TileDescriPtr.ObjectGameObjectArray = new List<GameObject>();
                        }

                        TileDescriPtr.ObjectGameObjectArray.Add(childs.OwnGameObject);
                    }
                }
            }
        }

        TileOrganizer.TileKeyArray = new List<int>();
        TileOrganizer.TileValueArray = new List<TILE_DESCRIPTION>();
        TileOrganizer.TileAmountArray = new List<int>();

        // Keys and values come from one pass over the same dictionaries, so the lists stay
        // aligned. For example, tileset 3 with two tiles and tileset 7 with one give keys [3,7]
        // and amounts [2,1] in enumeration order, plus three values; the tiles for key i start at
        // the sum of the amounts before it.
        foreach (KeyValuePair<int, Dictionary<int, TILE_DESCRIPTION>> pair in TileArray) {
            int ValueAmount = 0;

            TileOrganizer.TileKeyArray.Add(pair.Key);

            foreach (KeyValuePair<int, TILE_DESCRIPTION> tile_pair in pair.Value) {
                TileOrganizer.TileValueArray.Add(tile_pair.Value);
                ++ValueAmount;
            }

            TileOrganizer.TileAmountArray.Add(ValueAmount);
        }
    }
}
