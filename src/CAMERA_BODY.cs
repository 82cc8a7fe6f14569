using UnityEngine;

/// <summary>
/// Camera body component, initialized by the LEVEL_MANAGER of a level.
/// </summary>
public class CAMERA_BODY : MonoBehaviour
{
}
