/// <summary>
/// Position of a placed tile in the map (cell index) and its tile id, recorded so the map can be reconstructed.
/// </summary>
[System.Serializable]
public class FenvatiaTileMap
{
	public int Index_map;
	public int Tile_ID;
}
