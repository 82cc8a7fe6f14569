/*
 * Reward that starts a camera path animation on the main camera, optionally with the fader.
 */
using UnityEngine;

public class REWARD_CAMERA_TRAVELLING : REWARD
{
	public CameraPathAnimator CameraTravellingAnimation;
	public bool ItUsesFader;

    protected override void ActivateAfterDelay(bool it_is_after_reload)
    {
		if (CameraTravellingAnimation != null)
		{
			GAMEOBJECT_MANAGER.MainCamera.StartAnimating(CameraTravellingAnimation, ItUsesFader);
		}
    }

	protected void Awake()
	{
		if (CameraTravellingAnimation != null)
		{
			CameraTravellingAnimation.AnimationCustomEvent += CameraTravellingAnimation_AnimationCustomEvent;
			// The path is bound to the main camera's transform when this reward loads.
			CameraTravellingAnimation.animationObject = GAMEOBJECT_MANAGER.MainCamera.transform;
			CameraTravellingAnimation.AnimationFinishedEvent += CameraTravellingAnimation_AnimationFinishedEvent;
		}
	}

	private void CameraTravellingAnimation_AnimationCustomEvent( string eventName )
	{
		// Each custom event name is looked up as a sibling of the path object, and every REWARD on
		// that object is activated as a fresh, non-reload activation.
		Transform ev_parent = CameraTravellingAnimation.transform.parent.Find(eventName);
		if (ev_parent != null)
		{
			REWARD[] component_array = ev_parent.GetComponents<REWARD>();
			foreach (var c in component_array)
			{
				c.Activate(false);
			}
		}
	}

	private void CameraTravellingAnimation_AnimationFinishedEvent()
	{
		// When the path ends, the main camera is told to stop animating.
		GAMEOBJECT_MANAGER.MainCamera.StopAnimating();
	}
}
