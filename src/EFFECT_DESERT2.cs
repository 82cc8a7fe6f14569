using UnityEngine;

public class EFFECT_DESERT2 : EFFECT_BASE 
{
	private Animation Animation;
	private MeshRenderer[] ChildRenderer;
	private GameObject Waiting;
	private GameObject Active;
	
	public override void Die(bool after_reload)
	{
		Active.gameObject.SetActive (true);
		Waiting.gameObject.SetActive (false);
		Animation.Play("a_destructible_desert2_anim");
		Camera.main.GetComponent<Camera_Shaking>().CameraShake(0.15f, 0.25f);

		// Trick to have all particles going away at the same time. Otherwise they'll all hide themselves at a different time
		for (int i = 0; i < ChildRenderer.Length; i++)
		{
			Material[] mats = ChildRenderer[i].materials;
			
			for (int j = 0; j < mats.Length; j++)
			{
				mats[j].SetFloat("_IsActive", 0.0f);
			}
		}
	}

	// Use this for initialization
	void Awake ()
	{
		Waiting = transform.FindChild ("fx_waiting").gameObject;
		Active = transform.FindChild ("fx_active").gameObject;
		Animation = GetComponentInChildren<Animation>();
		ChildRenderer = GetComponentsInChildren<MeshRenderer>();
	}

	// Update is called once per frame
	void Update () 
	{
		#region Standard System Call
		if (GAMEOBJECT_MANAGER.GameController != null && 
		    GAMEOBJECT_MANAGER.GameController.GameIsPaused)
			return;
		#endregion

	}
}
