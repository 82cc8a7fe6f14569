/// <summary>
/// Dungeons that can be completed: the values 0..7 index PLAYER_PREFERENCE.DungeonCompletionArray.
/// </summary>
public enum COMPLETABLE_DUNGEON
{
	FireCave,
	Forest,
	WaterSpring,
	IceMountain,
	LightCity,
	DarkMine,
	WindIslands,
	Desert,
	None
}
