/*
 * Plays a splash screen: the image brightens from black over fadeInTime, holds for displayTime,
 * fades its alpha out over fadeOutTime, then deactivates this object. Start deactivates the object
 * at once if no image is assigned.
 */
using UnityEngine;
using UnityEngine.UI;

public class EFFECT_SPLASH_SCREEN : MonoBehaviour
{
	public Image splashScreenImage;
	public float displayTime = 2.0f;
	public float fadeInTime = 2.0f;
	public float fadeOutTime = 1.0f;
	
	private float currentTime = 0.0f;
	
	void Start()
	{
		if (splashScreenImage == null)
		{
			Debug.LogWarning("There is no Splash Screen!");
			gameObject.SetActive(false);
		}
		else
		{
			splashScreenImage.enabled = true;
		}
	}

	void Update()
	{
		currentTime += Time.deltaTime;
		
		if (currentTime < fadeInTime)
		{
			float intensity = currentTime / fadeInTime;
			splashScreenImage.color = new Color(intensity, intensity, intensity, 1.0f);
		}
		else
		{
			if (currentTime < fadeInTime+displayTime)
			{

			}
			else
			{
				if (currentTime < fadeInTime + displayTime+fadeOutTime)
				{
					// With the defaults 2, 2 and 1, at 4.5 seconds the fraction is 0.5 and the
					// alpha is 0.5.
					float intensity = 1.0f - Mathf.Lerp(0.0f, 1.0f, (currentTime - (displayTime + fadeInTime))/fadeOutTime);
					splashScreenImage.color = new Color(1.0f, 1.0f, 1.0f, intensity);
				}
				else
				{
					gameObject.SetActive(false);
				}
			}
		}
	}
}
