/*
 * Fades an Image's alpha between 0 and 1 over a given time and lets raycasts hit it only while it
 * is shown or appearing. StartFadeIn and StartFadeOut set a target state and reset the timer.
 * Update then interpolates the alpha each frame until the target is reached, commits it and raises
 * OnTransitionFinished.
 */
using UnityEngine;
using UnityEngine.UI;

public class INTERFACE_FADER : INTERFACE_BASE, ICanvasRaycastFilter
{
	private enum TRANSITION_STATE
	{
		FadeIn,
		FadeOut,
		Pulse,
		Count,
		None,
	}

	private Color BaseColor;
	private TRANSITION_STATE CurrentState;
	private TRANSITION_STATE NextState;

	private float FadeTimer;
	private float TransitionTime;

	private Image ImageComponent;

	public bool IsFadedIn()
	{
		return CurrentState == TRANSITION_STATE.FadeIn;
	}

	/// <summary>
	/// The image catches pointer hits whenever it is faded in or fading in, even at low alpha.
	/// Otherwise hits pass through.
	/// </summary>
	public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera)
	{
		return NextState == TRANSITION_STATE.FadeIn || CurrentState == TRANSITION_STATE.FadeIn;
	}

	public void StartFadeIn(float time)
	{
		// Reversing a fade-out in progress swaps CurrentState so that Update interpolates from 0
		// to 1. Because the timer is reset, the alpha restarts from 0.
		if (CurrentState == TRANSITION_STATE.FadeIn && NextState == TRANSITION_STATE.FadeOut)
		{
			CurrentState = TRANSITION_STATE.FadeOut;
		}
		NextState = TRANSITION_STATE.FadeIn;
		FadeTimer = 0.0f;
		TransitionTime = time;
	}

	public void StartFadeOut(float time)
	{
		if (CurrentState == TRANSITION_STATE.FadeOut && NextState == TRANSITION_STATE.FadeIn)
		{
			CurrentState = TRANSITION_STATE.FadeIn;
		}
		NextState = TRANSITION_STATE.FadeOut;
		FadeTimer = 0.0f;
		TransitionTime = time;
	}

	private void Start()
	{
		ImageComponent = GetComponent<Image>();
		BaseColor = ImageComponent.color;

		CurrentState = TRANSITION_STATE.FadeOut;
		NextState = TRANSITION_STATE.FadeOut;
		FadeTimer = 0.0f;
	}

	private void Update()
	{
		if (CurrentState != NextState)
		{
			FadeTimer += Time.deltaTime;

			if (CurrentState == TRANSITION_STATE.FadeIn && NextState == TRANSITION_STATE.FadeOut)
			{
				// Mathf.Lerp clamps its factor, so the alpha ends at exactly 0. For example, with
				// time 0.5, after 0.25 s the alpha is 0.5.
				BaseColor.a = Mathf.Lerp(1.0f, 0.0f, FadeTimer / TransitionTime);
			}
			else if (CurrentState == TRANSITION_STATE.FadeOut && NextState == TRANSITION_STATE.FadeIn)
			{
				BaseColor.a = Mathf.Lerp(0.0f, 1.0f, FadeTimer / TransitionTime);
			}

			ImageComponent.color = BaseColor;

			if (FadeTimer >= TransitionTime)
			{
				CurrentState = NextState;
				if (OnTransitionFinished != null)
				{
					OnTransitionFinished();
				}
			}
		}
	}

	public event VoidHandler OnTransitionFinished;
}
