using UnityEngine;

/// <summary>
/// Player body component, initialized by the LEVEL_MANAGER of a level.
/// </summary>
public class PLAYER_BODY : MonoBehaviour
{
}
