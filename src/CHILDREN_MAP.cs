using UnityEngine;

/// <summary>
/// A tile placed by a tileLoader: its game object, its cell in the map and its tile id in the tileset.
/// </summary>
[System.Serializable]
public class CHILDREN_MAP
{
	public int IdentifiantLayer;
	public int IdentifierTileset;
	public int IndexMap;
	public GameObject OwnGameObject;
}
