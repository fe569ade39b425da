using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json.Linq;
using UnityEngine;

// Launch options, economy and day list. The values below are those of a normal game; the
// settings file Resources/GameSettings.json overrides any of them by name, and a key missing
// from the file keeps the value written here.
public static class GameSettings
{
	// Launch
	public static bool SkipSplash = false;
	public static bool CustomLaunchSettings = false;
	public static int CustomStartDay = 1;
	// HHMM; 0 means the regular start of the day (800).
	public static int CustomStartTime = 0;
	public static bool SkipBriefing = false;
	public static bool FastBriefing = false;
	public static bool ExpoMode = false;
	public static int DemoDays = 0;
	public static bool Console = false;
	public static string LocaleID = "en-us";
	// Language name -> locale code; only these codes may be picked from the device locale.
	public static Dictionary<string, string> Languages = new Dictionary<string, string>()
	{
		{ "English", "en-us" },
		{ "Polish", "pl" }
	};

	// Days: the data folder number of each campaign day, in play order (day 1 first).
	public static List<int> Days = new List<int>() { 1, 2, 3, 4, 5 };
	public static bool IgnoreDay0 = false;

	// Economy and debrief
	public static int InitialMoney = 200;
	public static int Paycheck = 100;
	public static float MoneyBonus = 0.5f;
	public static float MoneyPenalty = 0.3f;
	public static int TicketQuotaPoliceBonus = 5;
	public static int NoTicketQuotaPolicePenalty = -5;
	public static int InvalidTicketPolicePenalty = -2;
	public static float InvalidTicketReportChance = 0.2f;
	public static float PeopleTicketModifierThreshold = 100f;
	public static float PeopleGoodStandingsTicketChanceModifier = -0.1f;
	public static float PeopleBadStandingsTicketChanceModifier = 0.2f;
	public static List<int> NoTicketCheckDays = new List<int>() { 1 };

	// Debug
	public static bool MuteSounds = false;
	public static bool RecordingMode = false;
	public static bool EmitFlags = false;
	public static bool EnableDebugKeys = false;
	public static bool DisableCrowd = false;
	public static bool DisablePassingTraffic = false;

	static GameSettings()
	{
		TextAsset json = Resources.Load<TextAsset>("GameSettings");
		if (json == null)
		{
			Debug.LogWarning("[Game Settings] GameSettings file not found - defaults used");
			return;
		}
		Load(json.text);
	}

	// Index 0 is day 0 (the everyday data), then one entry per campaign day, so the list is
	// indexed by Globals.CurrentDay.
	public static List<int> GetDaysList()
	{
		List<int> list = new List<int>() { 0 };
		list.AddRange(Days);
		return list;
	}

	// Sets every field named in the JSON object; unknown keys are logged and skipped.
	public static void Load(string json)
	{
		JObject settings = JObject.Parse(json);
		foreach (JProperty property in settings.Properties())
		{
			FieldInfo field = typeof(GameSettings).GetField(property.Name, BindingFlags.Public | BindingFlags.Static);
			if (field == null)
			{
				Debug.LogWarning("[Game Settings] Unknown setting: " + property.Name);
				continue;
			}
			field.SetValue(null, property.Value.ToObject(field.FieldType));
		}
		Debug.Log("[Game Settings] " + settings.Count + " settings loaded");
	}
}
