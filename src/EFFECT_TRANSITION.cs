/*
 * Plays a one-shot transition movie taken from the diffuse texture of the RawImage material and
 * raises OnFinishedPlaying when it ends. Play activates the object and starts the movie. Update
 * waits for playback to stop, fires the event, then stops the movie and deactivates the object.
 */
using UnityEngine;
using UnityEngine.UI;

public class EFFECT_TRANSITION : MonoBehaviour
{
	public delegate void VoidHandler();
	public event VoidHandler OnFinishedPlaying;

	MovieTexture TransitionMovie;
	bool ItIsActive;

	internal void Play()
	{
		gameObject.SetActive(true);

		if (TransitionMovie == null)
		{
			TransitionMovie = (MovieTexture)GetComponent<RawImage>().material.GetTexture("_DiffuseTex");
			TransitionMovie.loop = false;
		}
		
		ItIsActive = true;
		TransitionMovie.Play();	
	}
	
	void Awake()
	{
		TransitionMovie = (MovieTexture)GetComponent<RawImage>().material.GetTexture("_DiffuseTex");
		TransitionMovie.loop = false;
	}
	
	void Update()
	{
		if (ItIsActive)
		{
			if (!TransitionMovie.isPlaying)
			{
				ItIsActive = false;
				
				if (OnFinishedPlaying != null)
					OnFinishedPlaying();
				
				TransitionMovie.Stop();
				gameObject.SetActive(false);
			}
		}
	}
}
