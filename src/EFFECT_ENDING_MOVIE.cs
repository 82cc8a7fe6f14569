using UnityEngine;

public class EFFECT_ENDING_MOVIE : MonoBehaviour 
{
	private MovieTexture EndingMovie;

	// Use this for initialization
	void Start () 
	{
		EndingMovie = (MovieTexture)GetComponentInChildren<UnityEngine.UI.RawImage> ().mainTexture;
		EndingMovie.Play();
	}
	
	// Update is called once per frame
	void Update () 
	{
		if(!EndingMovie.isPlaying)
		{
			transform.parent.FindChild("Background").gameObject.SetActive(true);
			transform.parent.FindChild("Credits").gameObject.SetActive(true);
			gameObject.SetActive(false);
		}
	}
}
