// Stand-in for UnityEngine.Analytics: a custom event is written to the log and nothing is sent.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace UnityEngine.Analytics
{
	public enum AnalyticsResult
	{
		Ok = 0,
	}

	public static class Analytics
	{
		public static AnalyticsResult CustomEvent(string customEventName)
		{
			return CustomEvent(customEventName, null);
		}

		public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
		{
			string data = eventData == null ? "" : " {" + string.Join(", ", eventData.Select(p => p.Key + "=" + Convert.ToString(p.Value, CultureInfo.InvariantCulture))) + "}";
			Debug.Log("[Analytics] " + customEventName + data);
			return AnalyticsResult.Ok;
		}
	}
}
