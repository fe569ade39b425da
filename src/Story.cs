/*
 * Builds the list of story events for the current day from JSON text resources. GetStories clears
 * the per-day table and calls LoadStories, which reads the day-0 file (unless day 0 is ignored)
 * and the current day's file. LoadStories turns each JSON row into an Event with lowercased,
 * precompiled conditions and rewards, checks it by type, and files the valid ones by day in
 * dayStories. GetStories then joins the everyday (day 0) events with the current day's and numbers
 * them from 1. NPCIsReusable and NPCIsRepeating classify NPC events by their lowercased action
 * string.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;

/// <summary>
/// Master class for all game stories.
/// </summary>
public class Story : MonoBehaviour {
    /// <summary>
    /// Story event kinds, chosen from the JSON TYPE text through the eventKeywords table; a TYPE
    /// not in that table leaves an event at the default value 0, which is NPC.
    /// </summary>
    public enum EventTypes {
        NPC,
        Radio,          // only chat option
        Comment,        // chat + radio option
        Rewards,
        Check,          // player status check
        Trigger,        // story trigger with comment and radio options
        Chat,           // trigger conversation between two NPCs
        Shoplifter,
        CarThief,
        RadioThief,
        Car,
        Skip,           // time skip - no conversation options, only aux param
        Wait,
        Timer,
        Tagger,
        Random,
        Preacher,       // religious loud speech
        Walker,         // pedestrian on a path
        Robbery,
        Wanted,
        Find,
        Attraction,
        Fire,           // fire the firemen
        Guide,
        Hitman,
        RTC,            // Real Time Conversation                   
        Wwise,          // play Wwise sound
        Clearparking,   // clear parking lot event
        Paywall,        // pay wall event
        RateGame,         // rate this game event

    };

    /// <summary>
    /// Per-event lifecycle state; LoadStories sets every loaded event to Ready.
    /// </summary>
    public enum EventStatus {
        Ready,
        Active,
        Done
    };

    // JSON load class
    private class StoryEventsRow {
        /// <summary>
        /// Filled by JsonConvert from one object of the story file's JSON array; a key absent from
        /// the JSON leaves its property null, or 0 for TIME.
        /// </summary>
        public string TYPE {get; set;}
        public int TIME {get; set;}
        public List<string> CONDITIONS_START {get; set;}
        public List<string> CONDITIONS_ACTIVATE {get; set;}
        public List<string> CONDITIONS_LEAVE {get; set;}
        public List<string> CONDITIONS_FAIL {get; set;}
        public string NAME {get; set;}
        public string ACTOR {get; set;}
        public List<string> SPAWNS {get; set;}
        public List<string> GOALS {get; set;}
        public List<string> DESPAWNS {get; set;}
        public string ACTION {get; set;}     
        public string MARKER {get; set;}     
        public List<string> CONVERSATIONS {get; set;}
        public List<int> AUX {get; set;}
        public List<string> REWARDS {get; set;}
        public List<string> PENALTIES {get; set;}
        public List<string> DONE {get; set;} 
    };

    // Single story event
    public class Event {
        /// <summary>
        /// Parsed runtime form of a StoryEventsRow, with names, conditions and rewards lowercased
        /// and precompiled during LoadStories.
        /// </summary>
        public EventTypes type;
        /// <summary>
        /// Index into the GameSettings days list that the event was loaded under, not the day
        /// number used in the file name.
        /// </summary>
        public int day;
        public int time;
        public string name;
        public List<string> conditionsStart;
        public List<string> conditionsActivate;
        public List<string> conditionsLeave;
        public List<string> conditionsFail;
        public string actor;
        public List<string> spawns;
        public List<string> goals;
        public List<string> despawns;
        public string action;             // story trigger
        public string marker;
        public List<string> conversations;
        public List<int> aux;
        public List<string> rewards;
        public List<string> penalties;
        public List<string> done;
        public Component component;     // runtime type specific object (i.e. NPC, Radio)
        public EventStatus status;      // runtime status
        public int no;                  // day story index
    };

    /// <summary>
    /// Holds the rows of the most recently read file only, since each file replaces it.
    /// </summary>
    private List<StoryEventsRow> loadedEvents = null;

    // All actual game stories to be used
    Dictionary<int, List<Event>> dayStories = new Dictionary<int, List<Event>>();

    // Keyword to event expression
    Dictionary<string, EventTypes> eventKeywords = new Dictionary<string, EventTypes> {
        {"npc", EventTypes.NPC},
        {"radio", EventTypes.Radio},
        {"comment", EventTypes.Comment},
        {"rewards", EventTypes.Rewards},
        {"check", EventTypes.Check},
        {"trigger", EventTypes.Trigger},
        {"chat", EventTypes.Chat},
        {"shoplifter", EventTypes.Shoplifter},
        {"radiothief", EventTypes.RadioThief},
        {"carthief", EventTypes.CarThief},
        {"wanted", EventTypes.Wanted},
        {"robbery", EventTypes.Robbery},
        {"car", EventTypes.Car},
        {"skip", EventTypes.Skip},
        {"wait", EventTypes.Wait},
        {"timer", EventTypes.Timer},
        {"tagger", EventTypes.Tagger},
        {"preacher", EventTypes.Preacher},
        {"walker", EventTypes.Walker},
        {"random", EventTypes.Random},
        {"find", EventTypes.Find},
        {"attraction", EventTypes.Attraction},
        {"guide", EventTypes.Guide},
        {"fire", EventTypes.Fire},
        {"rtc", EventTypes.RTC},
        {"wwise", EventTypes.Wwise},
        {"clearparking", EventTypes.Clearparking},
        {"hitman", EventTypes.Hitman},
        {"paywall", EventTypes.Paywall},
        {"rate", EventTypes.RateGame},
    };

	// Load and return all stories for a specific day.
    public List<Event> GetStories() {

        // LoadStories only adds to dayStories, so it is cleared first and each call holds a
        // single copy of the events for day 0 and the current day.
        dayStories.Clear();
        // Stories are loaded before conversations on every call, so each call rereads the
        // resources from scratch.
        LoadStories();
        Game.Instance.conversations.LoadConversations();

        List<Event> ret = new List<Event>();
        // Key 0 holds the everyday events, which go ahead of the day's own events so they get the
        // lowest numbers.
        if(dayStories.ContainsKey(0)) {
            Debug.Log("[Story] Adding everyday stories");
            ret.AddRange(dayStories[0]);
        }

        // dayStories is keyed by the index LoadStories looped over, which is compared with
        // CurrentDay, so this lookup uses the same index.
        int d = Globals.CurrentDay;
        if(dayStories.ContainsKey(d)) {
            Debug.LogFormat("[Story] Adding stories for day: {0}", d);
            ret.AddRange(dayStories[d]);
        } else {
            Debug.LogWarningFormat("[Story] No stories for day: {0}", d);
        }

        // Events are numbered 1..n in the order added, everyday stories first and then the current
        // day's. Event is a class, so this writes "no" into the objects kept in dayStories, and a
        // later call numbers freshly loaded objects.
        List<Event> tmp = new List<Event>();
        int i = 1;
        foreach(Event ev in ret) {
            Event tmpEv = ev;
            tmpEv.no = i;
            tmp.Add(tmpEv);
            i++;
        }

        return tmp;
    }

    // check conventions...
    public static bool NPCIsReusable(Event _event) {
        // Actions are lowercased at load, so the lowercase suffix matches whatever case the JSON
        // used, e.g. "NPC_Goto_Stay" becomes "npc_goto_stay" and counts as reusable.
        return _event.action.EndsWith("_stay");
    }
    public static bool NPCIsRepeating(Event _event) {
        // Only this exact lowercased action counts as repeating.
        return _event.action == "npc_goto_repeat_leave";
    }

	// Load all stories from text resources.
    void LoadStories() {
        
        Debug.Log("[Story] Loading stories...");
        // The list is walked by index; only index 0 and the index equal to CurrentDay are loaded.
        List<int> data = GameSettings.GetDaysList();
        for(int i=0; i< data.Count; i++) {
            
            // Setting IgnoreDay0 drops the everyday events entirely, leaving only the current
            // day's file.
            if ((!GameSettings.IgnoreDay0 && i == 0) || (i == Globals.CurrentDay)) {

                string fname;
                if(i==0) {
                    // For index 0 the file name uses 0 itself, giving "Beat Cop Data Day
                    // 000/StoryEvents000".
                    fname = string.Format("Beat Cop Data Day {0:D3}/StoryEvents{0:D3}", i); 
                } else {
                    // Other days use the list value at that index: with a days list of [0, 3, 5]
                    // and CurrentDay 2, {0:D3} pads 5 to three digits and "Beat Cop Data Day
                    // 005/StoryEvents005" is read, while its events are stored under day 2.
                    fname = string.Format("Beat Cop Data Day {0:D3}/StoryEvents{0:D3}", data[i]);
                }
                TextAsset bindata = Resources.Load(fname) as TextAsset;

                // no more days...
                if (bindata == null) {
                    // This stops the whole loop, not just this index, so a missing day-0 file also
                    // prevents the current day's file from being read.
                    break;
                }

                Debug.Log("[Story] Loaded data from: " + fname);
                loadedEvents = JsonConvert.DeserializeObject<List<StoryEventsRow>>(bindata.text);

                foreach(StoryEventsRow data_row in loadedEvents) {

                    bool err = false;
                    Event _event = new Event();

                    // common
                    string tt = data_row.TYPE.ToLower();
                    // TYPE is lowercased first, so "Radio" and "RADIO" both match "radio".
                    if(eventKeywords.ContainsKey(tt)) {
                        _event.type = eventKeywords[tt];
                    } else {
                        Debug.LogWarning("[Story] Invalid event type: " + tt);
                    }
                    // Events are keyed by index i so that GetStories finds them under CurrentDay.
                    _event.day = i;
                    // Each of the four condition lists goes through the same clean, precompile and
                    // check steps in that order.
                    _event.conditionsStart = Globals.CleanData(data_row.CONDITIONS_START);    //convert to lower case
                    Globals.PrecompileConditions(_event.conditionsStart);
                    Globals.CheckConditions(_event.conditionsStart);
                    _event.conditionsActivate = Globals.CleanData(data_row.CONDITIONS_ACTIVATE);
                    Globals.PrecompileConditions(_event.conditionsActivate);
                    Globals.CheckConditions(_event.conditionsActivate);
                    _event.conditionsLeave = Globals.CleanData(data_row.CONDITIONS_LEAVE);
                    Globals.PrecompileConditions(_event.conditionsLeave);
                    Globals.CheckConditions(_event.conditionsLeave);
                    _event.conditionsFail = Globals.CleanData(data_row.CONDITIONS_FAIL);
                    Globals.PrecompileConditions(_event.conditionsFail);
                    Globals.CheckConditions(_event.conditionsFail);
                    // Lowercasing actor and action here lets the later "idle", "_stay" and action
                    // comparisons ignore JSON case.
                    _event.actor = data_row.ACTOR.ToLower();
                    _event.action = data_row.ACTION.ToLower();
                    // An empty MARKER falls back to the NPC marker; otherwise the marker is
                    // prefixed, e.g. "Door" becomes "marker_door".
                    if(data_row.MARKER == string.Empty) {
                        _event.marker = "marker_npc";
                    } else {
                        _event.marker = "marker_" + data_row.MARKER.ToLower();
                    }
                    _event.conversations = data_row.CONVERSATIONS;
                    _event.name = data_row.NAME;
                    // A missing name is built from the type and first conversation: actor "cop"
                    // with first conversation "hello" on a non-chat, non-radio, non-comment,
                    // non-trigger event gives "cop.hello", and no conversations gives "unnamed".
                    if(_event.name == string.Empty) {
                        if(_event.type == EventTypes.Chat) {
                            _event.name = "chat." + _event.conversations[0];
                        } else if(_event.type == EventTypes.Radio) {
                            _event.name = "radio." + _event.conversations[0];
                        } else if(_event.type == EventTypes.Comment) {
                            _event.name = "comment." + _event.conversations[0];
                        } else if(_event.type == EventTypes.Trigger) {
                            _event.name = "trigger." + _event.conversations[0];
                        } else if(_event.conversations != null && _event.conversations.Count > 0) {
                            _event.name = _event.actor + "." + _event.conversations[0];
                        } else {
                            _event.name = "unnamed";
                        }
                    }
                    _event.time = data_row.TIME;
                    
                    // A failed time check marks the event but keeps processing, so every other
                    // problem with it is also logged before it is dropped.
                    if(!Game.ValidateTime(_event.time)) {
                        Debug.LogErrorFormat("[Story] Invalid start time for event {0} @{1}:{2} ", _event.name,_event.day, _event.time);
                        err = true;
                    }

                    { // checks
                        // These types need a first conversation that is neither null nor empty.
                        switch(_event.type) {
                        case EventTypes.Radio:
                        case EventTypes.Comment:
                        case EventTypes.Chat:
                        case EventTypes.Timer:
                        case EventTypes.Wwise:
                            if(_event.conversations.Count == 0 || string.IsNullOrEmpty(_event.conversations[0])) {
                                Debug.LogErrorFormat("[Story] Missing conversations for event: {0} @{1}:{2} ", _event.name,_event.day, _event.time);
                                err = true;
                            }
                            break;
                        case EventTypes.NPC: // some NPCs have no reactions triggered by player. stay in place NPCS are differently handled
                            // An NPC with no action is rejected; an NPC with an action may go
                            // without conversations only when the action contains "idle".
                            if(_event.action.Length == 0) {
                                Debug.LogErrorFormat("[Story] Missing action for event: {0} @{1}:{2} ", _event.name,_event.day, _event.time);
                                err = true;
                            } else if (_event.conversations.Count == 0 && !_event.action.Contains("idle")) {
                                Debug.LogErrorFormat("[Story] Missing conversations for event: {0} @{1}:{2} ", _event.name,_event.day, _event.time);
                                err = true;
                            }
                            break;
                        }
                    }

                    {   // optional 
                        // Spawn, goal, despawn and aux lists are taken as loaded and may stay null
                        // when absent.
                        _event.spawns = data_row.SPAWNS;
                        _event.goals = data_row.GOALS;
                        _event.despawns = data_row.DESPAWNS;
                        _event.aux = data_row.AUX;
                        // Rewards, penalties and done lists are cleaned and precompiled the same
                        // way.
                        _event.rewards = Globals.CleanData(data_row.REWARDS);    //convert to lower case
                        Globals.PrecompileRewards(_event.rewards);
                        _event.penalties = Globals.CleanData(data_row.PENALTIES);
                        Globals.PrecompileRewards(_event.penalties);
                        _event.done = Globals.CleanData(data_row.DONE);
                        Globals.PrecompileRewards(_event.done);
                    }

                    {   // parsing by type
                        // Aux counts are exact: Chat needs two values, while RTC, Random, Wait,
                        // Skip and Timer need one; a null or differently sized list rejects the
                        // event.
                        switch(_event.type) {
                            case EventTypes.RTC:
                                if(_event.aux==null || _event.aux.Count != 1) {
                                    Debug.LogErrorFormat("[Story] RTC event requires AUX paramater. Event: {0} @{1}:{2} ", _event.name,_event.day, _event.time);
				                    err = true;
                                }
                                break;
                            case EventTypes.Chat:
                                if(_event.aux==null || _event.aux.Count != 2) {
                                    Debug.LogErrorFormat("[Story] Chat event requires two AUX paramaters. Event: {0} @{1}:{2} ", _event.name,_event.day, _event.time);
                                    err = true;
                                }
                                break;
                            case EventTypes.Random:
                                if(_event.aux==null || _event.aux.Count != 1) {
                                    Debug.LogErrorFormat("[Story] Random event requires AUX paramater. Event: {0} @{1}:{2} ", _event.name,_event.day, _event.time);
				                    err = true;
                                }
                                break;
                            case EventTypes.Wait:
                                if(_event.aux==null || _event.aux.Count != 1) {
                                    Debug.LogErrorFormat("[Story] Wait event requires AUX paramater. Event: {0} @{1}:{2} ", _event.name,_event.day, _event.time);
                                    err = true;
                                }
                                break;
                            case EventTypes.Skip:
                                if(_event.aux==null || _event.aux.Count != 1) {
                                    Debug.LogErrorFormat("[Story] Skip event requires AUX paramater. Event: {0} @{1}:{2} ", _event.name,_event.day, _event.time);
                                    err = true;
                                }
                                break;
                            case EventTypes.Timer:
                                if(_event.aux == null || _event.aux.Count != 1) {
                                    Debug.LogErrorFormat("[Story] Timer event requires AUX paramater. Event: {0} @{1}:{2} ", _event.name,_event.day, _event.time);
                                    err = true;
                                }
                                break;
                            case EventTypes.Walker:    // path based
						    case EventTypes.NPC:
                            // Path-following Walker and NPC events need a named actor; an empty
                            // ACTOR string rejects them.
                            if(_event.actor == string.Empty) {
                                Debug.LogErrorFormat("[Story] Actor not specified. Event: {0} @{1}:{2} ", _event.name,_event.day, _event.time);
                                err = true;
                            }
						    break;
                        }
                    }

                    _event.status = EventStatus.Ready;

                    // A rejected event is left out of dayStories, while the rest of the file still
                    // loads.
                    if(err) {
                        Debug.LogErrorFormat("[Story] Event removed due to errors. Event: {0} @{1}:{2} ", _event.name,_event.day, _event.time);
                        continue;
                    }

				    // The list for a day is created on its first valid event, so a day with no
				    // valid events has no key and GetStories logs it as having no stories.
				    if(!dayStories.ContainsKey(_event.day)) {
					    dayStories[_event.day] = new List<Event>();
				    }
				    dayStories[_event.day].Add(_event);
                }
            }
        }

        // log initial overview
        foreach(var storyDay in dayStories) {
            // Reports how many valid events each loaded day ended up with.
            Debug.LogFormat("[Story] Day: {0} stories: {1}", storyDay.Key, storyDay.Value.Count);
        }
    }
}
