/*
 * Holds app-wide mode flags: a first-launch flag persisted in PlayerPrefs, an online flag kept
 * only in memory, and read-only checks that ask the network tester and the GameSparks SDK for
 * their current state.
 */
using UnityEngine;
using GameSparks.Core;
using MELLENIA.Utils;

public class AppModes : Singleton<AppModes> {

	private const string IS_FIRST_LAUNCH_KEY = "b497b1a38d1f0365ee3615c582b5a7ab";

    private bool _isFirstLaunch = false;
	public bool IsFirstLaunch 
	{
		get
		{
			return _isFirstLaunch;
		}
		set
		{
			if (value != _isFirstLaunch)
			{
				_isFirstLaunch = value;
				Debug.LogFormat("IsFirstLaunch: {0}", _isFirstLaunch);
                // Writes -1 for true and 33 for false. The constructor counts any stored value at
                // or below zero as a first launch, so a stored 33 reads back as false. A missing
                // key returns the default -1, so a fresh install also reads as a first launch.
                PlayerPrefs.SetInt(IS_FIRST_LAUNCH_KEY, _isFirstLaunch ? -1 : 33);
                PlayerPrefs.Save();
			}
		}
	}

	private bool _isOnline = false;
	public bool IsOnline {
		get{ return _isOnline; }
		set{ Debug.Log("set online: " + value.ToString());  _isOnline = value; }
	}

	public AppModes ()
	{
        _isFirstLaunch = PlayerPrefs.GetInt(IS_FIRST_LAUNCH_KEY, -1) <= 0;
        Debug.LogFormat("IsFirstLaunch: {0}", _isFirstLaunch);
    }

	public bool IsInternetAvailable
	{
		get
		{
			return Singleton<NetworkConnectivityTester>.Instance.IsNetworkConnected;
		}
	}

	public bool IsGameSparksAvailable
	{
		get
		{
			return GS.Available;
		}
	}

	public bool IsGameSparksAvailableAndAuthenticated
	{
		get
		{
			return IsGameSparksAvailable && GS.Authenticated;
		}
	}
}
