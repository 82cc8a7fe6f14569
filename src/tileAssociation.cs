using UnityEngine;

/// <summary>
/// Links a tile of a .tmx tileset (tileset name, id in the tileset, global id in the map) to the prefab placed for it.
/// </summary>
[System.Serializable]
public class tileAssociation
{
	public string displayName;
	public string tileset;
	public int id;
	public int gid;
	public string prefabName;
	public GameObject prefab;
}
