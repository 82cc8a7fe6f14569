/// <summary>
/// Properties of a loaded .tmx map (none are read by the scripts).
/// </summary>
[System.Serializable]
public class MapProperties
{
}
