/*
 * Writes platform messages to the Unity console under a shared "[Gaming Platform]" prefix.
 */
using UnityEngine;

namespace TelteVel.Utils
{
	public static class GamingPlatformLogger
	{
		public static void Log(string text)
		{
			Debug.Log("[Gaming Platform] " + text);
		}

		public static void LogError(string text)
		{
			Debug.LogError("[Gaming Platform] " + text);
		}
	}
}
