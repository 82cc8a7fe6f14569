using UnityEngine;

public static class TRANSFORM_EXTENSIONS
{
	/// <summary>
	/// Puts the transform back at its parent's origin: local position zero, no local rotation, unit local scale.
	/// </summary>
	public static void Reset(this Transform transform)
	{
		transform.localPosition = Vector3.zero;
		transform.localRotation = Quaternion.identity;
		transform.localScale = Vector3.one;
	}
}
