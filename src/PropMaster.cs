/*
 * Once, in Start, loads prop rows from the PropsDB JSON resource and groups them by lower-cased
 * NAME into lists of show/hide entries. Each direct child with a StoryProp then receives the list
 * whose key matches its lower-cased object name. Rows missing either condition list are logged and
 * dropped.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

public class PropMaster : MonoBehaviour
{
	public class PropsDBRow
	{
		public string ID { get; set; }

		public string NAME { get; set; }

		public List<string> CONDITIONS_SHOW { get; set; }

		public List<string> CONDITIONS_HIDE { get; set; }

		public string EVENT_SHOW { get; set; }

		public string EVENT_HIDE { get; set; }
	}

	public class PropData
	{
		public bool used;

		public List<string> showConditions { get; set; }

		public List<string> hideConditions { get; set; }

		public string showSoundEvent { get; set; }

		public string hideSoundEvent { get; set; }
	}

	private Dictionary<string, List<PropData>> data = new Dictionary<string, List<PropData>>();

	private void Start()
	{
		TextAsset textAsset = Resources.Load("Beat Cop Data/PropsDB") as TextAsset;
		if (textAsset == null)
		{
			Debug.LogError("[Cars] Error loading PropsDB JSON data");
			return;
		}
		// Rows sharing a name accumulate in file order, and StoryProp walks them in that order.
		List<PropsDBRow> list = JsonConvert.DeserializeObject<List<PropsDBRow>>(textAsset.text);
		foreach (PropsDBRow item in list)
		{
			PropData propData = new PropData();
			propData.showConditions = item.CONDITIONS_SHOW;
			propData.hideConditions = item.CONDITIONS_HIDE;
			propData.showSoundEvent = item.EVENT_SHOW;
			propData.hideSoundEvent = item.EVENT_HIDE;
			propData.used = false;
			// Lower-casing lets rows named "Bench" and "bench" share one list and match a child
			// named "BENCH".
			string key = item.NAME.ToLower();
			if (!data.ContainsKey(key))
			{
				// The list is created before validation. A name whose rows are all invalid still
				// gets an empty list, so its prop is activated with no entries instead of drawing
				// the missing-entry warning.
				data[key] = new List<PropData>();
			}
			if (propData.showConditions == null || propData.hideConditions == null || propData.showConditions.Count == 0 || propData.hideConditions.Count == 0)
			{
				Debug.LogError("[Prop Master] Both show and hide conditions need to set for:" + key);
			}
			else
			{
				data[key].Add(propData);
			}
		}
		// Enumerating the transform visits direct children only.
		foreach (Transform item2 in base.transform)
		{
			StoryProp component = item2.GetComponent<StoryProp>();
			if (!(component != null))
			{
				continue;
			}
			if (data.ContainsKey(component.name.ToLower()))
			{
				component.Activate(data[component.name.ToLower()]);
				continue;
			}
			Debug.LogWarning("[Prop Master] Prop without spreadsheet entry: " + component.name);
		}
	}
}
