/*
 * Asks the Google Play connection singleton to connect whenever the gaming platform manager
 * reports it is not initialized.
 */
using SA.Common.Pattern;
using UnityEngine;
using TelteVel;

public class GooglePlayReconnector : MonoBehaviour
{
	private void Start()
	{
	}

	private void Check()
	{
		if (!GamingPlatformManager.Initialized)
		{
			Debug.Log("RECONNECTOR");
			Singleton<GooglePlayConnection>.Instance.Connect();
		}
	}
}
