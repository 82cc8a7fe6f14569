using UnityEngine;

/// <summary>
/// Rotation a tile is placed with instead of its prefab's own rotation.
/// </summary>
public class rotatedVariant : MonoBehaviour
{
	public Quaternion baseRotation = Quaternion.identity;
}
