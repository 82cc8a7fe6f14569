/// <summary>
/// Difficulty levels, ordered from Easy (0) through Medium to Hard (2).
/// </summary>
public enum DIFFICULTY_PRESET
{
	Easy,
	Medium,
	Hard
}
