/*
 * Loads notebook entries from per-day JSON files into the static notes dictionary, keyed by
 * lowercased name, and looks them up by name. LoadNotes uses the same day selection as the
 * interior events. Each row's target is mapped to a notebook tab, and its done conditions are
 * cleaned, precompiled and checked.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

public class Notes
{
	public static Dictionary<string, Notebook.Entry> notes = new Dictionary<string, Notebook.Entry>();
	/// <summary>
	/// Accepted target strings, lowercase, because targets are lowercased before lookup.
	/// </summary>
	private static Dictionary<string, Notebook.Tabs> allowedTargets = new Dictionary<string, Notebook.Tabs>
    {
        { "notes", Notebook.Tabs.Notes },
        { "apb", Notebook.Tabs.APB },
        { "story", Notebook.Tabs.Story },
    };

	private class NotepadDBRow 
    {
        public string NAME { get; set; }
        public string TARGET { get; set; }
        public string TEXT { get; set; }
		public List<string> DONE_CONDITIONS { get; set; }
		public string STRING_ID { get; set; }
    }

    private static List<NotepadDBRow> loadedNotes;

    public static Notebook.Entry GetEntry(string name)
    {
        if (notes.ContainsKey(name))
        {
            // Keys are lowercased at load, so a lookup with capitals misses.
            return notes[name];
        }
        else
        {
            Debug.LogWarning("[Notes] Entry not found: " + name);
            return null;
        }
    }

	public static void LoadNotes()
	{
        List<int> actorsDays = GameSettings.GetDaysList();
        for(int day = 0; day < actorsDays.Count; day++)
        {
            
			// && binds before ||: day 0 loads unless ignored, plus the current day.
			if(!GameSettings.IgnoreDay0 && day == 0 || day == Globals.CurrentDay)
			{
				string dataFolder;
				if(day == 0)
				{
					dataFolder = String.Format("Beat Cop Data Day {0:D3}/Notes{0:D3}", day);
				} 
				else 
				{
	                dataFolder = String.Format("Beat Cop Data Day {0:D3}/Notes{0:D3}", actorsDays[day]);
				}

                TextAsset data = Resources.Load(dataFolder) as TextAsset;
                if(data == null) {
	                // A missing file stops loading for all later days.
	                break;
	            }
				Debug.Log("[Notes] Loaded data from: " + dataFolder);

				loadedNotes = JsonConvert.DeserializeObject<List<NotepadDBRow>>(data.text);
				

				foreach (NotepadDBRow row in loadedNotes)
				{
		            string name = row.NAME.ToLower();

		            Notebook.Entry e = new Notebook.Entry();
		            e.name = name;
		            string target = row.TARGET.ToLower();
		            if (!allowedTargets.ContainsKey(target))
		            {
		                Debug.LogWarningFormat("[Notes] Invalid target: {0} in note: {1}", target, e.name);
		                // An unknown target falls back to the Notes tab after a warning.
		                e.target = Notebook.Tabs.Notes;
		            }
		            else 
		            {
		                e.target = allowedTargets[target];
		            }
		            // Only Story entries are marked to keep.
		            e.keep = e.target == Notebook.Tabs.Story;
		            e.text = row.TEXT;
		            e.conditions = Globals.CleanData(row.DONE_CONDITIONS);
		            for (int i = 0; i < e.conditions.Count; i++)
		            {
		                // Any lua: condition on a Story note empties the whole list; the loop then
		                // sees Count 0 and ends.
		                if (e.target == Notebook.Tabs.Story && e.conditions[i].StartsWith("lua:")) 
		                {
		                    Debug.LogError("[Notes] Lua conditions not allowed for Story note: " + name);
		                    e.conditions = new List<string>();
		                }
		            }


		            Globals.PrecompileConditions(e.conditions);
		            Globals.CheckConditions(e.conditions);
					e.stringID = row.STRING_ID;

		            // notes is never cleared here, so a later day or a repeated call overwrites
		            // entries with the same name.
		            notes[name] = e;
		        }

	    	}
	    }
	    Debug.Log("[Notes] Number of entries loaded: " + notes.Count);
	}
}
