// Stand-in for the Facebook SDK (Facebook.Unity.FB): only the members the game calls.
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
	public static class FB
	{
		// The game never calls FB.Init, so the SDK never reports itself initialized.
		public static bool IsInitialized
		{
			get { return false; }
		}

		public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
		{
			string text = "[Facebook] App event: " + logEvent;
			if (valueToSum.HasValue)
			{
				text += " " + valueToSum.Value;
			}
			if (parameters != null)
			{
				foreach (KeyValuePair<string, object> pair in parameters)
				{
					text += " " + pair.Key + "=" + pair.Value;
				}
			}
			Debug.Log(text);
		}
	}
}
