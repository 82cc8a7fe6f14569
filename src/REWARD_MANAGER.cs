/*
 * Keeps the list of locks registered in the current scene and closes or opens them by identifier.
 * The list is replaced with an empty one each time the game controller starts loading a scene,
 * which drops registrations from earlier scenes. RegisterLock relies on that handler having run
 * once, since the list starts out null.
 */
using UnityEngine;
using System.Collections.Generic;

public class REWARD_MANAGER : MonoBehaviour 
{
	public List<REWARD_LOCK> LockArray { get; private set; }
	public string SaveFileName { get; private set; }
//-----------------------------------------------------------------------------
	public void CloseLock(int lock_identifier)
	{
		// FindAll returns every matching lock, so locks sharing an identifier switch together, and
		// an unknown identifier does nothing.
		List<REWARD_LOCK> locks = LockArray.FindAll(x => x.LockIdentifier == lock_identifier);
		foreach(REWARD_LOCK l in locks)
		{
			l.Lock();
		}
	}
//-----------------------------------------------------------------------------
	public void OpenLock(int lock_identifier)
	{
		List<REWARD_LOCK> locks = LockArray.FindAll(x => x.LockIdentifier == lock_identifier);
		foreach(REWARD_LOCK l in locks)
		{
			l.Unlock();
		}
	}
	//-----------------------------------------------------------------------------
	public void RegisterLock(REWARD_LOCK new_lock)
	{
		// No duplicate check is made, so a lock registered twice is locked or unlocked twice per
		// call.
		LockArray.Add(new_lock);
	}
//-----------------------------------------------------------------------------
	void GameController_OnSceneLoadStarted()
	{
		LockArray = new List<REWARD_LOCK>();
	}
//-----------------------------------------------------------------------------
	void Start()
	{
		GAMEOBJECT_MANAGER.GameController.OnSceneLoadStarted += GameController_OnSceneLoadStarted;
	}
//-----------------------------------------------------------------------------
}
