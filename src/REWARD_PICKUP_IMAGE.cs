/*
 * A one-time pickup: activation adds RewardAmount inspiration at this position, shakes the main
 * camera, hides the collectable graphic and shows the pickup effect. Update then destroys the
 * object once the effect has run longer than EffectTime seconds. Awake finds both child objects by
 * name and subscribes to the scene-will-load event. When a scene is about to load or the
 * application quits, an uncollected pickup with a SpawnerIdentifier is reported to the tile
 * manager layer and destroyed, and the subscription is removed.
 */
using UnityEngine;

public class REWARD_PICKUP_IMAGE : REWARD
{
	public int RewardAmount;
	public float EffectTime = 3.0f;
	
	private GameObject CollectableGraph;
	private GameObject GetCollectibleEffect;
	
	private bool IsActive;
	private float Timer;
//-----------------------------------------------------------------------------
	protected override void ActivateAfterDelay (bool it_is_after_reload)
	{
		// IsActive stops a second activation during the effect from adding the reward again.
		if(IsActive)
		{
			return;
		}
		
		GAMEOBJECT_MANAGER.ScoreManager.AddInspiration(RewardAmount, transform.position);
		Camera.main.GetComponent<Camera_Shaking>().CameraShake(0.2f, 0.15f);
		IsActive = true;
		CollectableGraph.SetActive(false);
		GetCollectibleEffect.SetActive(true);
	}
//-----------------------------------------------------------------------------
	protected override void Update ()
	{
		base.Update();
		
		if(IsActive)
		{
			Timer += Time.deltaTime;	
			
			if(Timer > EffectTime)
			{
				Destroy(gameObject);
			}
		}	
	}
//-----------------------------------------------------------------------------
	void Awake()
	{
		IsActive = false;
		Timer = 0.0f;
		CollectableGraph = transform.FindChild("a_inspi_collectable").gameObject;
		GetCollectibleEffect = transform.FindChild("Get_collectible_effect").gameObject;
		GetCollectibleEffect.SetActive(false);
		
		GAMEOBJECT_MANAGER.GameController.OnSceneWillLoad += GameController_OnSceneWillLoad;
	}
//-----------------------------------------------------------------------------
	void BeforeUnloadProcess()
	{
		if(SpawnerIdentifier != null && !IsActive)
		{
			GAMEOBJECT_MANAGER.TileManagerLayer.RemoveUsedInteractable(SpawnerIdentifier);
			Destroy(gameObject);
		}
		GAMEOBJECT_MANAGER.GameController.OnSceneWillLoad -= GameController_OnSceneWillLoad;
	}
//-----------------------------------------------------------------------------
	void GameController_OnSceneWillLoad (string scene_name)
	{
		BeforeUnloadProcess();
	}
//-----------------------------------------------------------------------------
	void OnApplicationQuit()
	{
		BeforeUnloadProcess();
	}
//-----------------------------------------------------------------------------
}
