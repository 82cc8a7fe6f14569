/*
 * Serializable data holder that ties a map index and a layer identifier, both set by the
 * constructor, to a tile GameObject and a list of other GameObjects.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class TILE_DESCRIPTION
{
        public int IdentifiantLayer;
        public int IndexMap;
        public List<GameObject> ObjectGameObjectArray;
        public GameObject TileGameObject;

        public TILE_DESCRIPTION(int index_map, int identifiant_layer)
        {
                IndexMap = index_map;
                IdentifiantLayer = identifiant_layer;
        }
}
