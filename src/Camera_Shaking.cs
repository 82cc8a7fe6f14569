/*
 * Jitters the object's local position by random offsets up to the intensity each unpaused frame
 * until the duration passes, then restores the saved position.
 */
using UnityEngine;

public class Camera_Shaking : MonoBehaviour
{
	float ShakeTime;
	float ShakeIntensity;

	float ShakeTimer;

	public bool ItIsShaking { get; private set; }
	public Vector3 OriginalCameraPosition { get; private set; }
	
	public void CameraShake(float duration, float intensity)
	{
		ShakeTime = duration;
		ShakeTimer = 0.0f;

		ShakeIntensity = intensity;

		// A shake started mid-shake keeps the first rest position instead of saving a displaced
		// one.
		if (ItIsShaking == false)
			OriginalCameraPosition = transform.localPosition;
		ItIsShaking = true;
	}

	void Update()
	{
		if (GAMEOBJECT_MANAGER.GameController != null && GAMEOBJECT_MANAGER.GameController.GameIsPaused == true)
			return;

		if (ItIsShaking == true)
		{
			ShakeTimer += Time.deltaTime;

			transform.localPosition = OriginalCameraPosition + Random.insideUnitSphere * ShakeIntensity;
		
			// The comparison is strict, so a duration of 0 still shows one shaken frame.
			if (ShakeTimer > ShakeTime)
			{
				transform.localPosition = OriginalCameraPosition;
				ItIsShaking = false;
			}
		}
	}
}
