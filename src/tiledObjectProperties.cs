using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Custom properties of an object placed from a .tmx object layer, with its cell in the map and its tile id.
/// </summary>
public class tiledObjectProperties : MonoBehaviour
{
	public List<tiledKeyPair> keys = new List<tiledKeyPair>();
	public FenvatiaTileMap position_properties = new FenvatiaTileMap();

	public void addKey(string property, string value)
	{
		keys.Add(new tiledKeyPair(property, value));
	}

	public void SetIndex(int index_map)
	{
		position_properties.Index_map = index_map;
	}

	public void SetTileId(int id)
	{
		position_properties.Tile_ID = id;
	}
}
