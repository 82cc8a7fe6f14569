// Stand-in for the Steamworks.NET sample SteamManager: a MonoBehaviour that starts the Steam client on Awake, runs its callbacks every Update and shuts it down on OnDestroy.
using Steamworks;
using UnityEngine;

public class SteamManager : MonoBehaviour
{
	static SteamManager s_instance;
	bool m_bInitialized;

	public static bool Initialized
	{
		get
		{
			return s_instance != null && s_instance.m_bInitialized;
		}
	}

	void Awake()
	{
		if (s_instance != null)
		{
			return;
		}
		s_instance = this;
		m_bInitialized = SteamAPI.Init();
	}

	void Update()
	{
		if (!m_bInitialized)
		{
			return;
		}
		SteamAPI.RunCallbacks();
	}

	void OnDestroy()
	{
		if (!ReferenceEquals(s_instance, this))
		{
			return;
		}
		s_instance = null;
		if (m_bInitialized)
		{
			m_bInitialized = false;
			SteamAPI.Shutdown();
		}
	}
}
