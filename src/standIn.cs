using UnityEngine;

/// <summary>
/// Placeholder prefab that stands for another one: the source prefab is placed instead, turned by the rotation offset.
/// </summary>
public class standIn : MonoBehaviour
{
	public GameObject sourcePrefab;
	public float rotationOffset;
}
