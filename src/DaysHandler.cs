/*
 * Loads per-day settings from the Resources TextAsset "Beat Cop Data/DaysDB" into a static
 * dictionary keyed by day. Most accessors load it lazily when the dictionary is empty. Text
 * accessors return localized strings from Strings.GetString, with the JSON text as fallback.
 * SetupDay resets daily counters in Globals and stores start-of-day values. InitiallyParked and
 * GetRandoms index the dictionary without loading or checking, so they need a loaded table that
 * has the day.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using System;

public static class DaysHandler
{
	/// <summary>
	/// An empty dictionary means "not loaded", so a missing or empty JSON makes each lazy accessor
	/// try loading again.
	/// </summary>
	static Dictionary<int, DayData> days = new Dictionary<int, DayData>();

	/// <summary>
	/// Property names match the JSON field names of each row.
	/// </summary>
	public class DaysRow
	{
		public int DAY { get; set; }
		public int TIME { get; set; }
		public string MOTD { get; set; }
		public string DESCRIPTION { get; set; }
		public int INIT_PARKED { get; set; }
		public List<int> CAR_RANDOM { get; set; }
		public string STRING_ID { get; set; }
		public string DESC_STRING_ID { get; set; }
	}

	public class DayData
	{
		public int time;
		public string motd;
		public string description;
		public int initiallyParked;
		public CarRandoms carRandoms;
		public string stringID;
		public string descStringID;
	}

    static List<DaysRow> loadedDays;
    
	/// <summary>
	/// Filled from CAR_RANDOM in order: tires first, lights second.
	/// </summary>
	public struct CarRandoms
	{
		public int tires;
		public int lights;
	}

	////////

	static void InitializeDays ()
	{
        TextAsset json = Resources.Load("Beat Cop Data/DaysDB") as TextAsset;

        if (json == null)
        {
            Debug.LogError("[Day Handler] Error loading DayDB JSON data");
            return;
        }

        loadedDays = JsonConvert.DeserializeObject<List<DaysRow>>(json.text);

        foreach (DaysRow row in DaysHandler.loadedDays)
        {
            DaysHandler.DayData dayDataTmp = new DaysHandler.DayData();
            dayDataTmp.time = row.TIME;
            dayDataTmp.motd = row.MOTD;
            dayDataTmp.description = row.DESCRIPTION;
            dayDataTmp.initiallyParked = row.INIT_PARKED;

            // Any count other than two logs an error and uses 33 for both values.
            if (row.CAR_RANDOM.Count != 2)
            {
                Debug.LogError("[Day Handler] CAR_RANDOM requires exactly two values");
                dayDataTmp.carRandoms.tires = 33;
                dayDataTmp.carRandoms.lights = 33;
            }
            else
            {
                dayDataTmp.carRandoms.tires = row.CAR_RANDOM[0];
                dayDataTmp.carRandoms.lights = row.CAR_RANDOM[1];
            }

            dayDataTmp.stringID = row.STRING_ID;
            dayDataTmp.descStringID = row.DESC_STRING_ID;

            // Assigning by index lets a later row with the same DAY replace an earlier one.
            DaysHandler.days[row.DAY] = dayDataTmp;
        }

        Debug.Log("[Days Handler] " + DaysHandler.days.Count + " days data loaded");
	}

	public static string DayInLanguage (int day = 0)
	{
		string dayTitle = string.Empty;

		if (days.Count == 0) {
			InitializeDays();
		}

		string buf = string.Empty;

		int search;
		// Day 0 stands for the current day.
		if (day == 0) {
			search = Globals.CurrentDay;
		} else {
			search = day;
		}

		if (days.ContainsKey(search)) {

			buf = Strings.GetString(days[search].stringID, days[search].motd);
        
			dayTitle = string.Empty;
			// Keeps only the text before the first newline: "A\nB" gives "A". Text with no newline
			// is kept whole, and an unknown day gives an empty string.
			foreach (Char c in buf) { 
				if (c == '\n') {
					break;
				}
				dayTitle += c;
			}

			Debug.Log("[Days Handler] MOTD: " + dayTitle);
		}

		return dayTitle;
	}

    public static string GetMOTD(int day = 0)
    {
        string dayMOTD = string.Empty;

        if (days.Count == 0)
        {
            InitializeDays();
        }

        int search = (day == 0 ? Globals.CurrentDay : day);

        if (days.ContainsKey(search))
        {
            // Unlike DayInLanguage, returns the whole text, newlines included.
            dayMOTD = Strings.GetString(days[search].stringID, days[search].motd);
            Debug.Log("[Days Handler] MOTD: " + dayMOTD);
        }

        return dayMOTD;
    }

	public static int InitiallyParked ()
	{
		// Throws if the current day is missing, including when nothing has been loaded yet.
		return days[Globals.CurrentDay].initiallyParked;
	}

	public static string GetDescription (int dayNum)
	{
		string dayDescription = string.Empty;
		
		if (days.Count == 0) {
			InitializeDays();
		}

		if (days.ContainsKey(dayNum)) {
			dayDescription = Strings.GetString(days[dayNum].descStringID, days[dayNum].description);
			Debug.Log(string.Format("[Days Handler] DESC: {0}", dayDescription));
		}
		
		return dayDescription;
	}

	public static CarRandoms GetRandoms (int dayNum)
	{
		return days[dayNum].carRandoms;
	}

	//// actions

	public static void SetupDay() {

		if (days.Count == 0) {
			InitializeDays();
		}

		Debug.Log("[Days Handler] Current day: " + Globals.CurrentDay);

		// Day 1 sets money to the initial amount. A custom start day after day 1 adds it to the
		// money carried over.
		if (Globals.CurrentDay == 1)
		{
			Globals.Money = GameSettings.InitialMoney;
		} else if (GameSettings.CustomLaunchSettings && (Globals.CurrentDay == GameSettings.CustomStartDay)) {
			Globals.Money += GameSettings.InitialMoney;
		}

		// beats

		Globals.Goals["any"] = 0;
		// Goal and ticket counters restart at zero each day; Tickets has no "tow" entry, since
		// towing is counted in Towed.
		Globals.Goals["tires"] = 0;
		Globals.Goals["lights"] = 0;
		Globals.Goals["parking"] = 0;
		Globals.Goals["tow"] = 0;

		Globals.TicketsRequired = 0;
		Globals.TicketsIssued = 0;

		Globals.Tickets["any"] = 0;
		Globals.Tickets["tires"] = 0;
		Globals.Tickets["lights"] = 0;
		Globals.Tickets["parking"] = 0;

		Globals.Towed = 0;

		// social

		Globals.GameVariables["gang_day_start"] = Globals.Gang;
		// Stores the start-of-day gang, mafia, people and police values, plus money after the
		// adjustment above.
		Globals.GameVariables["mafia_day_start"] = Globals.Mafia;
		Globals.GameVariables["people_day_start"] = Globals.People;
		Globals.GameVariables["police_day_start"] = Globals.Police;
		Globals.GameVariables["money_day_start"] = Globals.Money;

    }

    public static int GetTotalDays()
    {
        if (days.Count == 0) {
            InitializeDays();
        }
        // Returns the count from GameSettings.Days, not from the loaded table; the load here only
        // fills the dictionary.
        return GameSettings.Days.Count;
    }

    public static int GetDayTime()
    {
        if (days.Count == 0) {
            InitializeDays();
        }
        // Throws if the current day has no entry.
        int mt = days[Globals.CurrentDay].time;
        return mt;
    }
}
