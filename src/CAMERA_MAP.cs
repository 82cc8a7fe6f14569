/*
 * Keeps this object over the player, copying its x and z but not its height, and freezes while the
 * game is paused.
 */
using UnityEngine;

public class CAMERA_MAP : MonoBehaviour
{
	Transform TargetTransform;

	void Start()
	{
		TargetTransform = GAMEOBJECT_MANAGER.Player.transform;
	}

	void Update()
	{
		if (GAMEOBJECT_MANAGER.GameController != null && GAMEOBJECT_MANAGER.GameController.GameIsPaused == true)
			return;

		transform.position = new Vector3(TargetTransform.position.x, transform.position.y, TargetTransform.position.z);
	}
}
