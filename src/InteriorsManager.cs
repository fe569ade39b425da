/*
 * Loads interior defaults and per-day interior events from JSON resources, registers the child
 * interior objects with their spawn hotspots, and runs a coroutine that attaches and detaches
 * events by game time, conditions and priority. Awake registers the interiors; Start builds
 * interiorDefaults, then events, optionally restores saved state, and only then starts
 * UpdateInteriors. When an intercom interior gets an event, its ten per-button conversation lists
 * go into the static intConversations table under row 0 or 1 by priority, which Intercom reads.
 * The static dictionaries are also read by the save code.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using UnityEngine;
using Newtonsoft.Json;

public class InteriorsManager : MonoBehaviour {
	/// <summary>
	/// Shape of one defaults row; property names match the JSON keys used by JsonConvert.
	/// </summary>
	private class InteriorsDBRow {
		public string NAME { get; set; }
		public string ACTOR { get; set; }
		public bool DARKEN { get; set; }
		public List<string> ENTER_REWARDS { get; set; }
		public List<string> EXIT_REWARDS { get; set; }
		public bool INTERCOM { get; set; }
		public string INTERCOM_1 { get; set; }
		public string INTERCOM_2 { get; set; }
		public string INTERCOM_3 { get; set; }
		public string INTERCOM_4 { get; set; }
		public string INTERCOM_5 { get; set; }
		public string INTERCOM_6 { get; set; }
		public string INTERCOM_7 { get; set; }
		public string INTERCOM_8 { get; set; }
		public string INTERCOM_9 { get; set; }
		public string INTERCOM_10 { get; set; }
	}

	public class InteriorDefaults {
		public string actor { get; set; }
		public bool darken { get; set; }
		public List<string> enterRewards { get; set; }
		public List<string> exitRewards { get; set; }
		public bool intercom { get; set; }

		/// <summary>
		/// Ten tenant names, slot i filled from INTERCOM_(i+1); left null when the interior has no
		/// intercom.
		/// </summary>
		public string[] tenants = new string[10];
	}

	private List<InteriorsDBRow> loadedDefaults;

	// ================ EVENTS ================ //
	private class InteriorsRow {
		public string NAME { get; set; }
		public string INTERIOR { get; set; }
		public int START_TIME { get; set; }
		public int END_TIME { get; set; }
		public int PRIORITY { get; set; }
		public int LEVEL { get; set; }
		public bool MULTIPLE { get; set; }
		public List<string> CONDITIONS { get; set; }
		public List<string> CONVERSATIONS { get; set; }
		public List<string> REWARDS { get; set; }
		public string ACTOR { get; set; }
		public string MIDDLE { get; set; }

		public List<string> INTERCOM_1 { get; set; }
		public List<string> INTERCOM_2 { get; set; }
		public List<string> INTERCOM_3 { get; set; }
		public List<string> INTERCOM_4 { get; set; }
		public List<string> INTERCOM_5 { get; set; }
		public List<string> INTERCOM_6 { get; set; }
		public List<string> INTERCOM_7 { get; set; }
		public List<string> INTERCOM_8 { get; set; }
		public List<string> INTERCOM_9 { get; set; }
		public List<string> INTERCOM_10 { get; set; }
	}

	public class InteriorEvent {
		// Event data
		public string name;
		public string interior;
		public int startTime;
		public int endTime;
		public int priority;
		public List<string> conditions;
		public List<string> conversations;
		public bool multiple;
		public int level;
		public List<string> rewards;
		public string actor;
		public string middle;

		/// <summary>
		/// Ten per-button lists, index i from INTERCOM_(i+1); stays null for interiors without an
		/// intercom.
		/// </summary>
		public List<string>[] intConversations;

		/// <summary>
		/// Sequential id in load order across all days; UpdateInteriors uses it to recognise the
		/// event already attached.
		/// </summary>
		public int no; // for sorting
	}

	public static Dictionary<string, InteriorDefaults> interiorDefaults = new Dictionary<string, InteriorDefaults>();
	public static Dictionary<string, InteriorNPC> interiors = new Dictionary<string, InteriorNPC>();
	public Dictionary<string, List<InteriorEvent>> events = new Dictionary<string, List<InteriorEvent>>();
	/// <summary>
	/// Per interior, two rows (priority 0, and any other priority), each holding the ten per-button
	/// lists of the last event activated with that kind of priority.
	/// </summary>
	public static Dictionary<string, List<string>[][]> intConversations = new Dictionary<string, List<string>[][]>();

	public static InteriorsManager Instance; // Singleton
	private List<InteriorsRow> loadedEvents;

	public List<FireBuilding> fireBuildings;

	public const string RANDOM_SPAWNS_PATH = "SpawnPoints/RandomSpawns/";


	void Awake() {
		Instance = this;

		// Register all the interiors
		foreach(Transform t in transform) {
			GameObject c = t.gameObject;
			InteriorNPC i = c.GetComponent<InteriorNPC>();
			i.attachedEvent = null;
			interiors[c.name] = i;

			//> find hotspot path to interior
			GameObject interiorSpawnHotspot = GameObject.Find(RANDOM_SPAWNS_PATH + i.gameObject.name);
			if (interiorSpawnHotspot != null) {
				interiorSpawnHotspot.isStatic = true;
				InteriorSpawnPoint interiorSpawn = interiorSpawnHotspot.AddComponent<InteriorSpawnPoint>();
				interiorSpawn.interior = i;
				CircleCollider2D interiorSpawnCollider2D = interiorSpawnHotspot.AddComponent<CircleCollider2D> ();
				
				// A trigger circle of radius 1 around the hotspot.
				interiorSpawnCollider2D.radius = 1f;
				interiorSpawnCollider2D.isTrigger = true;

				i.spawn = interiorSpawnHotspot.transform;
			}
		}
	}

	// needed for properly loading saved game-------------
	public Dictionary<string, List<InteriorEvent>> eventsToSave {
		// Exposes the same dictionary object, so saving and loading work on the live event lists.
		get{ return events; }
		set{ events = value; }
	}
	//-----------------

	void Start() {
		// Shared counter across all day files, giving every registered or dropped event a unique
		// no.
		int eventID = 0;

		// Load defaults
		TextAsset data = Resources.Load("Beat Cop Data/InteriorsDB") as TextAsset;
		// Returning here skips event loading and never starts the UpdateInteriors coroutine.
		if(data == null) {
			Debug.LogError("[Interiors Manager] Error loading InteriorsDB JSON data");
			return;
		}
		loadedDefaults = JsonConvert.DeserializeObject<List<InteriorsDBRow>>(data.text);
		interiorDefaults = new Dictionary<string, InteriorDefaults>();

		foreach(InteriorsDBRow row in loadedDefaults) {
			InteriorDefaults eID = new InteriorDefaults();
			eID.actor = row.ACTOR.ToLower();
			eID.darken = row.DARKEN;
			eID.enterRewards = Globals.CleanData(row.ENTER_REWARDS);
			Globals.PrecompileRewards(eID.enterRewards);
			eID.exitRewards = Globals.CleanData(row.EXIT_REWARDS);
			Globals.PrecompileRewards(eID.exitRewards);
			eID.intercom = row.INTERCOM;

			string interior = row.NAME.ToLower();
			if(eID.intercom) {
				// Ten columns are read through Globals.GetPropValue by name; "{0:d}" with i+1
				// yields INTERCOM_1 through INTERCOM_10.
				for(int i = 0; i < 10; i++) {
					string prop = string.Format("INTERCOM_{0:d}", i+1);
					string value = (string)(Globals.GetPropValue(row, prop));
					eID.tenants[i] = value;
				}
			}

			interiorDefaults[interior] = eID;
		}
		Debug.LogFormat("[Interiors Manager] Loaded defaults for {0} interiors", interiorDefaults.Count);

		// Load events for all the days
		int eventsTotal = 0;
		List<int> gameDays = GameSettings.GetDaysList();
		for(int day = 0; day < gameDays.Count; day++) {
			// && binds tighter than ||, so a day loads when it is day 0 and day 0 isn't ignored,
			// or when it is the current day; e.g. IgnoreDay0 false and CurrentDay 3 loads days 0
			// and 3.
			if(!GameSettings.IgnoreDay0 && day == 0 || day == Globals.CurrentDay) {
				string dataFolder;
				if(day == 0) {
					// D3 pads to three digits, e.g. 5 becomes "005"; day 0 uses 0 itself while
					// other days use their entry in gameDays.
					dataFolder = String.Format("Beat Cop Data Day {0:D3}/Interiors{0:D3}", day);
				} else {
					dataFolder = String.Format("Beat Cop Data Day {0:D3}/Interiors{0:D3}", gameDays[day]);
				}

				data = Resources.Load(dataFolder) as TextAsset;
				if(data == null) {
					// A missing file stops the loop for all later days, not just this one.
					break;
				}
				Debug.Log("[Interiors Manager] Loaded data from: " + dataFolder);
				loadedEvents = JsonConvert.DeserializeObject<List<InteriorsRow>>(data.text);

				foreach(InteriorsRow row in loadedEvents) {
					string interior = row.INTERIOR.ToLower();

					// Build event from data row
					InteriorEvent e = new InteriorEvent();
					if(String.IsNullOrEmpty(row.NAME)) {
						// Unnamed events are named interior:first-conversation; with an empty
						// CONVERSATIONS list the conversation part is left empty.
						e.name = row.INTERIOR.ToLower() + ":" + (row.CONVERSATIONS.Count > 0 ? row.CONVERSATIONS[0].ToLower() : "");
					} else {
						e.name = row.NAME.ToLower();
					}
					e.startTime = row.START_TIME;
					// Invalid times are only logged; the event is still kept.
					if(!Game.ValidateTime(e.startTime)) {
						Debug.LogError("[Interiors Manager] Invalid start time for event " + e.name);
					}

					e.endTime = row.END_TIME;
					if(!Game.ValidateTime(e.endTime)) {
						Debug.LogError("[Interiors Manager] Invalid end time for event " + e.name);
					}

					e.conversations = row.CONVERSATIONS;
					if(e.conversations.Count == 0) {
						Debug.LogError("[Interiors Manager] Conversation missing for event: " + e.name);
						// break, not continue: this row and every later row in the same file are
						// skipped.
						break;
					}

					e.priority = row.PRIORITY;
					e.conditions = Globals.CleanData(row.CONDITIONS);
					Globals.PrecompileConditions(e.conditions);
					Globals.CheckConditions(e.conditions);

					e.multiple = row.MULTIPLE;
					e.level = row.LEVEL;
					e.actor = row.ACTOR;
					e.middle = row.MIDDLE;
					e.rewards = Globals.CleanData(row.REWARDS);
					Globals.PrecompileRewards(e.rewards);
					e.interior = interior;
					e.no = eventID;
					eventID++;

					// Events for unknown interiors are logged and not registered, yet still
					// counted in eventsTotal.
					if(!interiorDefaults.ContainsKey(interior)) {
						Debug.LogError("[Interiors Manager] Invalid interior name: " + interior);
					} else {
						// Intercom conversations
						if(interiorDefaults[interior].intercom) {
							e.intConversations = new List<string>[10];
							for(int i = 0; i < 10; i++) {
								string prop = string.Format("INTERCOM_{0:d}", i+1);
								e.intConversations[i] = (List<string>)(Globals.GetPropValue(row, prop));
							}
						}

						// Register event
						if(!events.ContainsKey(interior)) {
							events[interior] = new List<InteriorEvent>();
						}
						events[interior].Add(e);
					}

					eventsTotal++;
				}
			}
		}
		Debug.LogFormat("[Interiors Manager] {0} interior events loaded", eventsTotal);

		// Load saved interiors state
		if(InGameSaveManager.tryToLoad)
		{
			// Runs after events load, so saved state is applied over the freshly loaded data.
			InGameSaveManager.LoadInteriors();
		}

		StartCoroutine(UpdateInteriors());
	}
		

		

	public void EnableInteriorNewcomers(bool isEnabled, string interiorName)
	{
		if(interiors.ContainsKey(interiorName))
		{
			InteriorNPC someInteriorNPC;
			if(interiors.TryGetValue(interiorName, out someInteriorNPC))
			{
				// Locking is the inverse of enabling.
				someInteriorNPC.isLockedForNewcomers = !isEnabled;
			}
		}
		else
		{
			Debug.LogWarning("[InteriorsManager] There is no interior such as " + interiorName);
		}


	}
	public void EnableInteriorPatrons(bool isEnabled, string interiorName)
	{
		if(interiors.ContainsKey(interiorName))
		{
			InteriorNPC someInteriorNPC;
			if(interiors.TryGetValue(interiorName, out someInteriorNPC))
			{
				someInteriorNPC.isLockedForPatrons = !isEnabled;
			}
		}
		else
		{
			Debug.LogWarning("[InteriorsManager] There is no interior such as " + interiorName);
		}
	}
	public InteriorNPC GetInterior(string interiorName)
	{
		InteriorNPC npc;
		// Returns null without a log when the name isn't registered.
		if(interiors.ContainsKey(interiorName) && interiors.TryGetValue(interiorName, out npc))
		{
			return npc;
		}
		return null;
	}

	IEnumerator UpdateInteriors() {
		while(true) {
			// While processing is disabled, the coroutine polls every 0.2 seconds.
			while(!Globals.ProcessingEnabled) {
				yield return new WaitForSeconds(0.2f);
			}

			// One time value is used for the whole pass over interiors and events.
			int time = Game.CurrentGameTime();

			// First deactivate ended or failed
			foreach (KeyValuePair<string, InteriorNPC> interiorKvp in interiors) {
				InteriorNPC interior = interiorKvp.Value;
				InteriorEvent e = interior.attachedEvent;

				// An interior that is interacting keeps its event even after the end time or when
				// conditions fail.
				if(e != null && !interior.interacting) {
					// Deactivate
					if(time >= e.endTime || !Globals.CheckConditions(e.conditions)) {
						
						Debug.LogFormat("[Interiors Manager] Deativated interior: {0} - {1}", interior.name, e.name);
						interior.attachedEvent = null;
						interior.SetCollider(false);
						interior.SetOptionalInteriorScript(false);
					}
				}

				// Yields after each interior, so a pass spreads over one frame per interior.
				yield return null;
			}

			// Activate
			foreach(KeyValuePair<string, List<InteriorEvent>> interiorKvp in events) {
				string interiorName = interiorKvp.Key;
				List<InteriorEvent> interiorEvents = interiorKvp.Value;

				// Interior
				if(!interiors.ContainsKey(interiorName)) {
					Debug.LogError("[Interiors Manager] Wrong interior name: " + interiorName);
					continue;
				}
				InteriorNPC interior = interiors[interiorName];

				// Find highest priority event for interior
				for(int i = 0; i < interiorEvents.Count; i++) {
					InteriorEvent e = interiorEvents[i];

					// The active window includes startTime and excludes endTime.
					if(time >= e.startTime && time < e.endTime && Globals.CheckConditions(e.conditions)) {
						// Check if we can switch
						if(interior.attachedEvent != null) {
							// A higher priority always replaces unless interacting. At equal
							// priority only a later start replaces: with priority 1 starting at
							// 600 attached, a priority 1 event starting at 700 replaces it, while
							// one starting at 500 does not.
							if(interior.interacting
								|| interior.attachedEvent.no == e.no 			// not itself
								|| e.priority < interior.attachedEvent.priority 	// lesser priority
								|| (e.priority == interior.attachedEvent.priority && e.startTime <= interior.attachedEvent.startTime) 	// same priority but can't start earlier
							) {
								continue;
							}
						}

						// Activate
						interior.attachedEvent = e;
						interior.SetCollider(true);
						interior.SetOptionalInteriorScript(true);

						if(interiorDefaults[e.interior].intercom) {
							// The table is created lazily with two null rows. Rows are overwritten
							// on activation and never cleared on deactivation, so a row keeps the
							// lists of the last event of that kind.
							int prio = (e.priority == 0) ? 0 : 1;
							if(!intConversations.ContainsKey(e.interior)) {
								intConversations[e.interior] = new List<string>[2][];
							}
							intConversations[e.interior][prio] = e.intConversations;
							Debug.LogFormat("[Interiors Manager] Activated interior with intercom: {0} - {1}", interiorName, e.name);
						} else {
							Debug.LogFormat("[Interiors Manager] Activated interior: {0} - {1}", interiorName, e.name);
						}
					}
				}

				// One frame per interior here as well.
				yield return null;
			}
		}
	}
}
