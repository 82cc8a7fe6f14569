/*
 * Holds a locked flag under an integer identifier, and every Lock or Unlock call raises OnLock or
 * OnUnlock, even when the flag does not change. Awake sets the flag from LockOnStart without
 * raising events. Start then registers the lock with the reward manager, which can close or open
 * all locks sharing an identifier. Start also hooks map loading, so each loaded map reapplies
 * LockOnStart through Lock or Unlock and raises the matching event.
 */
using UnityEngine;

public class REWARD_LOCK : REWARD
{
	public int LockIdentifier;
	public bool LockOnStart = true;
	public bool ItIsLocked { get; private set; }
	//-------------------------------------------------------------
	public delegate void OnLockEventHandler();
	public event OnLockEventHandler OnLock;
	//-------------------------------------------------------------
	public delegate void OnUnlockEventHandler();
	public event OnUnlockEventHandler OnUnlock;
	//-------------------------------------------------------------
	public void Lock()
	{
		ItIsLocked = true;
		// The event is null when nothing has subscribed, so it is only invoked when a handler
		// exists.
		if(OnLock != null)
		{
			OnLock();
		}
	}
	//-------------------------------------------------------------
	public void Unlock()
	{
		ItIsLocked = false;
		if(OnUnlock != null)
		{
			OnUnlock();
		}
	}
//-----------------------------------------------------------------------------
	protected override void ActivateAfterDelay(bool it_is_after_reload)
	{
	}
//-----------------------------------------------------------------------------
	void Awake()
	{
		// Awake runs before any Start, so the flag is valid before registration or the first
		// map-load handler.
		ItIsLocked = LockOnStart;
	}
//-----------------------------------------------------------------------------	
	void Start()
	{
		GAMEOBJECT_MANAGER.TileManagerLayer.OnMapLoaded += TileManagerLayer_OnMapLoaded;
		GAMEOBJECT_MANAGER.RewardManager.RegisterLock(this);
	}
//-----------------------------------------------------------------------------
	void TileManagerLayer_OnMapLoaded ()
	{
		if(LockOnStart)
		{
			Lock();
		}
		else
		{
			Unlock();
		}
	}
//-----------------------------------------------------------------------------
}
