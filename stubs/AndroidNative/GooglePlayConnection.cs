// Stand-in for Stan's Assets GooglePlayConnection: signing in connects a local player, no credentials.
using System;
using UnityEngine;

public enum GPConnectionState
{
	STATE_CONNECTING,
	STATE_CONNECTED,
}

public class GooglePlayConnection : SA.Common.Pattern.Singleton<GooglePlayConnection>
{
	public static event Action<GPConnectionState> ActionConnectionStateChanged;

	private bool connected;

	public void Connect()
	{
		if (!connected)
		{
			Raise(GPConnectionState.STATE_CONNECTING);
			GooglePlayManager.Instance.player = new GooglePlayerTemplate("local", "Player");
			connected = true;
			Debug.Log("[Google Play] Local player connected");
		}
		// Fires at once on every call, unlike the plugin, which reports sign-in later.
		Raise(GPConnectionState.STATE_CONNECTED);
	}

	private static void Raise(GPConnectionState state)
	{
		if (ActionConnectionStateChanged != null)
		{
			ActionConnectionStateChanged(state);
		}
	}
}
