/*
 * Defines a collectible that, when activated, adds RewardAmount inspiration at its own position,
 * hides its graphic and shows a collection effect that follows the player. About 1.15 s later it
 * shakes the camera briefly, and after 3 s it destroys itself. Awake subscribes to the
 * controller's OnSceneWillLoad event. If a scene load or application quit comes before collection,
 * a pickup that has a SpawnerIdentifier reports itself to the tile manager as used and destroys
 * itself. Every path that destroys the object first removes the event handler.
 */
using UnityEngine;

public class REWARD_PICKUP : REWARD
{
	public int RewardAmount;
	
	private GameObject CollectableGraph;
	private GameObject GetCollectibleEffect;
	
	private bool IsActive;
	private float Timer;
//-----------------------------------------------------------------------------
	protected override void ActivateAfterDelay (bool it_is_after_reload)
	{
		// The guard keeps repeated activations from adding the score twice or restarting the
		// effect.
		if(IsActive)
		{
			return;
		}
		
		GAMEOBJECT_MANAGER.ScoreManager.AddInspiration(RewardAmount, transform.position);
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
			// The effect is moved every frame, so it stays one unit above the player while the
			// player moves.
			GetCollectibleEffect.transform.position = GAMEOBJECT_MANAGER.Player.transform.position + new Vector3(0.0f, 1.0f, 0.0f);
			
			
			Timer += Time.deltaTime;
			// CameraShake is called on every frame whose timer falls inside this 0.15 s window,
			// not just once.
			if(Timer > 1.15f && Timer < 1.3f)
			{
				Camera.main.GetComponent<Camera_Shaking>().CameraShake(0.2f, 0.15f);
			}
			
			if(Timer > 3.0f)
			{
				// The handler is removed before Destroy so the controller's event does not keep
				// calling a destroyed object.
				GAMEOBJECT_MANAGER.GameController.OnSceneWillLoad -= GameController_OnSceneWillLoad;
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
		// Only uncollected pickups with a spawner identifier are removed here. A collected one is
		// left to finish its own 3 s timer.
		if(SpawnerIdentifier != null && !IsActive)
		{
			GAMEOBJECT_MANAGER.TileManagerLayer.RemoveUsedInteractable(SpawnerIdentifier);
			GAMEOBJECT_MANAGER.GameController.OnSceneWillLoad -= GameController_OnSceneWillLoad;
			Destroy(gameObject);
		}
	}
//-----------------------------------------------------------------------------
	void GameController_OnSceneWillLoad (string scene_name)
	{
		// Unsubscribing first means the handler runs at most once, even when BeforeUnloadProcess
		// does not destroy the object. The second removal inside that method is harmless.
		GAMEOBJECT_MANAGER.GameController.OnSceneWillLoad -= GameController_OnSceneWillLoad;
		BeforeUnloadProcess();
	}
//-----------------------------------------------------------------------------
	void OnApplicationQuit()
	{
		BeforeUnloadProcess();
	}
//-----------------------------------------------------------------------------
}
