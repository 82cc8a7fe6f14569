using UnityEngine;

/// <summary>
/// Trigger volume that shifts the main camera offset while the player is inside it.
/// </summary>
public class CAMERA_CHANGER : MonoBehaviour
{
	#region Public Members

	/// <summary>Offset added to the camera offset while the player is inside</summary>
	public Vector3 NewOffset;
	/// <summary>Smooth time of the camera moving to its new offset</summary>
	public float OffsetSmoothDampValue = 0.25f;
	/// <summary>Maximum speed of the camera moving to its new offset</summary>
	public float OffsetMaximumChangingSpeed = 10.0f;

	#endregion

	#region MonoBehaviour

	private void OnTriggerEnter(Collider other)
	{
		if (other.CompareTag("Player"))
		{
			GAMEOBJECT_MANAGER.MainCamera.AddOffset(this);
		}
	}

	private void OnTriggerExit(Collider other)
	{
		if (other.CompareTag("Player"))
		{
			GAMEOBJECT_MANAGER.MainCamera.RemoveOffset(this);
		}
	}

	#endregion
}
