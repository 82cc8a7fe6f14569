/*
 * Counts down a random delay between IntervalMin and IntervalMax each frame, fires the animator's
 * "Jump" trigger when it runs out, then draws a new delay.
 */
using UnityEngine;

public class EFFECT_CRITTER_FISH : MonoBehaviour
{
	#region Public Members

	public float IntervalMin;
	public float IntervalMax;

	#endregion

	#region Private Members

	private float NextJumpTime;
	private Animator FishAnimator;

	#endregion

	#region MonoBehaviour

	// Use this for initialization
	void Awake()
	{
		FishAnimator = GetComponent<Animator>();
		NextJumpTime = Random.Range(IntervalMin, IntervalMax);
	}

	void Update()
	{
		NextJumpTime -= Time.deltaTime;

		if (NextJumpTime <= 0f)
		{
			FishAnimator.SetTrigger("Jump");
			// Time left over past zero is dropped, so each gap lasts at least the drawn delay.
			NextJumpTime = Random.Range(IntervalMin, IntervalMax);
		}

	}

	#endregion
}
