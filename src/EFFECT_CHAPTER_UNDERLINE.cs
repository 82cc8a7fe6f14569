/*
 * Widens the object's local X scale linearly from zero toward finalXScale over timeToExpand
 * seconds, then removes this component so the last scale stays.
 */
using UnityEngine;

public class EFFECT_CHAPTER_UNDERLINE : MonoBehaviour
{
	#region Public Members

	public float timeToExpand = 3f;
	public float finalXScale = 1;

	#endregion

	#region Private Members

	private float currentTime;
	private bool isExpanding;

	#endregion

	#region Unity Methods

	void Start()
	{
		isExpanding = true;
	}

	void Update()
	{
		if (isExpanding == true)
		{
			if (currentTime >= timeToExpand)
			{
				Destroy(this);
			}

			else
			{
				currentTime += Time.deltaTime;

				ExpandUnderline();
			}
		}
	}

	#endregion

	#region Private Methods

	private void ExpandUnderline()
	{
		// Time is added before scaling, so the last frame can overshoot: 2.99 + 0.02 = 3.01
		// seconds gives 1.0033 × finalXScale.
		transform.localScale = new Vector3(currentTime / timeToExpand * finalXScale, transform.localScale.y, transform.localScale.z);
	}

	#endregion
}
