/*
 * Runs the day's story events. Start loads the event list from the Story component, and while the
 * component is enabled CallUpdate repeats every 0.2 s: it retires finished events, then, whenever
 * the game time has changed or time is paused, scans part of the pending list and starts each
 * event whose conditions hold through a starter chosen by event type. Events backed by a StoryNPC
 * stay in activeEvents until that NPC reports Finished. The NPC is then either parked in reusable
 * for a later wait or idle action, or despawned, and its done rewards are paid. On the first scan,
 * car events start first and, when InGameSaveManager.tryToLoad is set, fire, timer, wanted, NPC,
 * walker and wait events are rebuilt from the saved data. Event numbers collected in
 * InGameSaveManager.doneEvents keep consumed events from being started again, and a static crowd
 * list plus a chat cooldown gate chat events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BehaviorDesigner.Runtime;
using UnityEngine;
using DG.Tweening;
using VibrationSystem;


/// <summary>
/// Story manager class
/// </summary>
public class StoryManager: MonoBehaviour
{
    /// <summary>
    /// Signature for OnReusableChanged handlers; RemoveEvents passes the reusable field itself, so
    /// handlers see the live list rather than a snapshot.
    /// </summary>
    public delegate void ReusableListAction(List<GameObject> list);

    /// <summary>
    /// StartChat only starts a chat when the crowd member closest to the player is nearer than this
    /// many world units.
    /// </summary>
    public const float MIN_CHAT_RANGE = 25;
    /// <summary>
    /// Once the person chatting is farther than this, the end of StartEvents stops the chat.
    /// Because of the gap between 25 and 75, a chat started at 20 units keeps running until the
    /// person passes 75.
    /// </summary>
    public const float MAX_CHAT_RANGE = 75;
    /// <summary>
    /// Source of actor definitions and spawned person objects for every NPC-based starter.
    /// </summary>
    public People people;
    public SpawnPointsPool spawnPool;
    /// <summary>
    /// One StoryNPC shared by every Radio and Comment event; StartRadioEvent rewires it each time,
    /// and radioInUse keeps a second radio event from starting while it is busy.
    /// </summary>
    public StoryNPC radioNPC;
    int activeArrestables = 0;
    public List<Transform> ActiveNPCs = new List<Transform>();
    public static event ReusableListAction OnReusableChanged;
    /// <summary>
    /// The setter clamps below zero, so lowering the count from 0 by one stores 0, not -1.
    /// </summary>
    public int ActiveArrestables
    {
        get
        {
            return activeArrestables;
        }
        set
        {
            this.activeArrestables = value;
            if (this.activeArrestables < 0)
            {
                this.activeArrestables = 0;
            }
        }
    }
    /// <summary>
    /// Created in Awake and kept free of duplicates by AddActiveArrestable; nothing in this class
    /// links it to the ActiveArrestables counter.
    /// </summary>
    public List<GameObject> activeArrestableList { get; private set; }
    /// <summary>
    /// NPC objects whose finished event counted as reusable under Story.NPCIsReusable.
    /// StartNPCEvent and StartGuideEvent look them up by GameObject name equal to the event's actor
    /// and take them out when they reuse them.
    /// </summary>
    public List<GameObject> reusable = new List<GameObject>();
    /// <summary>
    /// Story events list
    /// </summary>
    public List<Story.Event> events = new List<Story.Event>();
    /// <summary>
    /// Started events whose component is a StoryNPC (NPC, radio, comment, car and trigger events);
    /// RemoveEvents casts every component here to StoryNPC and polls its Finished state.
    /// </summary>
    private List<Story.Event> activeEvents = new List<Story.Event>();
    /// <summary>
    /// Walkers are added here for saving only; RemoveEvents does not poll them.
    /// </summary>
    private List<WalkerNPC> activeWalkers = new List<WalkerNPC>();
    private List<WaitNPC> activeWaitEvents = new List<WaitNPC>();
    private TrafficManager trafficManager;
    private Game game;
    private Story story;
    /// <summary>
    /// Static, so it is shared by every instance and outlives a single scene; Awake replaces it
    /// with an empty list.
    /// </summary>
    private static List<Transform> crowd = new List<Transform>();
    /// <summary>
    /// SkipTime reuses this one instance on every call, overwriting its fields before handing it to
    /// a new SkipTime object.
    /// </summary>
    private static Story.Event _event = new Story.Event();
    /// <summary>
    /// RPG Tree behaviours
    /// </summary>
    private Dictionary<string, BehaviorDesigner.Runtime.ExternalBehaviorTree> trees;
    /// <summary>
    /// Set when StartChat opens a chat; the end of StartEvents stops that chat and clears this once
    /// the person moves beyond MAX_CHAT_RANGE.
    /// </summary>
    private Transform closestPersonToPlayer;

    /// <summary>
    /// When true, an event started by StartEvents stays in the events list. The loop resets it to
    /// false at the end of every pass, so it covers only the event processed in that pass.
    /// </summary>
    public bool repeatEvent = false;

    /// <summary>
    /// Set in Start; the first StartEvents call does the car-first pass and the save restore, then
    /// clears it.
    /// </summary>
    private bool firstRun = false;

    /// <summary>
    /// Game time of the last scan; CallUpdate compares it with the current time to decide whether
    /// to scan again.
    /// </summary>
    private int time;
    /// <summary>
    /// ChatCooldown sets this to 10 and CallUpdate subtracts 0.2 per call. At the 0.2 s repeat it
    /// falls back to zero after about 50 calls, roughly ten seconds, and CanStartEvent lets Chat
    /// events through only at exactly zero.
    /// </summary>
    private float chatCooldown;
    private const float CHAT_COOLDOWN = 10f;
    /// <summary>
    /// Actions that run on an NPC already in the scene: StartNPCEvent takes the actor from reusable
    /// for these instead of spawning a new person.
    /// </summary>
    private List<string> reusableNPCActions = new List<string>() { "npc_wait_stay", "npc_wait_leave", "npc_wait_despawn", "npc_idle_leave" };

    /// <summary>
    /// Hands out the live list for saving; assigning a list replaces the one RemoveEvents polls and
    /// StartEvents appends to.
    /// </summary>
    public List<Story.Event> ActiveEventsToSave
    {
        get { return activeEvents; }
        set { activeEvents = value; }
    }

    public List<WalkerNPC> ActiveWalkersToSave
    {
        get { return activeWalkers; }
        set { activeWalkers = value; }
    }
    public List<WaitNPC> ActiveWaitEventsToSave
    {
        get { return activeWaitEvents; }
        set { activeWaitEvents = value; }
    }

    /// <summary>
    /// Set by StartRadioEvent and cleared when RemoveEvents sees a Radio or Comment NPC finish;
    /// Comment, Radio, Shoplifter, RadioThief and CarThief events are held back while it is true.
    /// </summary>
    public bool radioInUse = false;

    [HideInInspector]
    public bool testPayWall = false;

    /// <summary>
    /// When set, StartPayWallEvent returns without fading to the paywall, as it does when the full
    /// game is owned.
    /// </summary>
    [HideInInspector]
    public bool testGameWithoutPaywall = false;

    private string BeatCopRateUrl = "https://play.google.com/store/apps/details?id=com.ralvivo.beatcop";

    #region INIT
    /// <summary>
    /// If Game.Instance is missing, the component disables itself, so Unity skips OnEnable and
    /// Start and CallUpdate is not scheduled; the remaining setup lines still run.
    /// </summary>
    private void Awake()
    {
        if (Game.Instance == null)
        {
            this.enabled = false;
        }

        // Emptied here so the chat search does not see people from an earlier scene.
        crowd = new List<Transform>();
        trafficManager = GameObject.FindObjectOfType<TrafficManager>();

        activeArrestableList = new List<GameObject>();

        // The Story component must sit on the same GameObject, because Start reads the day's
        // events from it.
        story = this.GetComponent<Story>();
    }
    /// <summary>
    /// Registers this instance with InGameSaveManager, loads the day's events and resets time to 0.
    /// If the game time is also 0 and not paused, the first CallUpdate sees no change and skips the
    /// scan.
    /// </summary>
    private void Start()
    {
        InGameSaveManager.SM = this;
        game = Game.Instance;
        events = story.GetStories();
        radioInUse = false;
        trees = Game.Instance.trees.trees;
        time = 0;
        firstRun = true;
        Debug.Log("[Story Manager] " + events.Count + " events ready for current day");
    }
    #endregion
    
    #region ACTIVE ARRESTABLES
    /// <summary>
    /// The Contains check keeps each object in the list at most once; neither list method changes
    /// the ActiveArrestables counter.
    /// </summary>
    public void AddActiveArrestable(GameObject go)
    {
        if (!activeArrestableList.Contains(go))
        {
            activeArrestableList.Add(go);
        }
    }

    /// <summary>
    /// Removing an object that is not in the list does nothing.
    /// </summary>
    public void RemoveActiveArrestable(GameObject go)
    {
        if (activeArrestableList.Contains(go))
        {
            activeArrestableList.Remove(go);
        }
    }
    #endregion
    
    #region CROWD

    /// <summary>
    /// Returns the list itself, so callers read and can change the same list the chat search uses.
    /// </summary>
    public static List<Transform> GetCrowd()
    {
        return crowd;
    }

    /// <summary>
    /// No duplicate check is made: adding the same informer twice lists it twice, and one
    /// RemoveFromCrowd call then removes only the first entry.
    /// </summary>
    public static void AddToCrowd(GameObject informer)
    {
        crowd.Add(informer.transform);
    }

    public static void RemoveFromCrowd(GameObject informer)
    {
        crowd.Remove(informer.transform);
    }

    /// <summary>
    /// Walks from the end so that RemoveAt does not shift entries still to be visited. Members
    /// spawned from the People pool are despawned back to it; any others are only dropped from the
    /// list.
    /// </summary>
    public static void ClearCrowd()
    {
        for (int i = crowd.Count - 1; i >= 0; i--)
        {
                if (PathologicalGames.PoolManager.Pools["People"].IsSpawned(crowd[i]))
                PathologicalGames.PoolManager.Pools["People"].Despawn(crowd[i]);
            crowd.RemoveAt(i);
        }
    }
    #endregion

    #region CHAT
    /// <summary>
    /// Called for each started chat; CanStartEvent rejects Chat events until CallUpdate has worn
    /// this back down to zero.
    /// </summary>
    public void ChatCooldown()
    {
        this.chatCooldown = CHAT_COOLDOWN;
    }
    #endregion

    #region NPC HELPERS
    /// <summary>
    /// Spawns the event's marker from the Markers pool, parents it under the actor at the actor's
    /// bubble anchor, stores it on the StoryNPC and leaves it inactive. If the pool returns null,
    /// the error is logged and the NPC gets no marker, but callers go on starting the event.
    /// </summary>
    private void AttachMarkerToActor(Story.Event _event, GameObject obj, StoryNPC npc)
    {
        // Attach a spawned marker to a spawned actor
        Transform marker = PathologicalGames.PoolManager.Pools["Markers"].Spawn(_event.marker);

        if (marker == null)
        {
            Debug.LogError("[Story Manager] Invalid marker name: " + _event.marker);
            return;
        }

        marker.parent = obj.transform;
        Actor actorInfo = obj.GetComponent<Actor>();
        marker.localPosition = actorInfo.GetBubbleAnchor();
        npc.marker = marker;
        marker.gameObject.SetActive(false);
    }
    #endregion

    #region NPC
    /// <summary>
    /// Starts NPC event
    /// </summary>
    /// <param name="_event">Event</param>
    private bool StartNPCEventFromReusable(Story.Event _event, int index = -1)
    {
        // Rebuilds a saved reusable NPC event. With index set, the actor name comes from
        // InGameSaveManager.DataToSave.RE[index] rather than from the event, and a fresh person is
        // spawned. Once the event is registered, that record's SNTS and BTTS values are applied to
        // the StoryNPC, its tree and its position. No spawn point, tree variables or conditions
        // are set up and Activate is not called, unlike StartNPCEvent.
        Debug.Log("[Story Manager] rebuilding Reusable event: " + _event.name);
        StoryNPC npc;
        string action = _event.action;
        // An action with no entry in trees fails the rebuild before any person is spawned.
        if (!trees.ContainsKey(action))
        {
            Debug.LogError("[Story Manager] Invalid action: " + action);
            return false;
        }
        People.ActorDefinition actor;
        // An index of -1 means there is no save record, so the actor name comes from the event
        // itself.
        if (index != -1)
        {
            actor = people.GetActor(InGameSaveManager.DataToSave.RE[index].SNTS.actorName);
        }
        else
        {
            actor = people.GetActor(_event.actor);
        }
        if (actor == null)
        {
            Debug.LogErrorFormat("[Story Manager] Actor definition not found: {0} in event: {1}", _event.actor, _event.name);
            return false;
        }
        GameObject obj = people.GetPerson(actor);
        obj.name = actor.name;

        if (obj == null)
        {
            Debug.LogError("[Story Manager] Invalid actor model: " + actor.model);
            return false;
        }
        PolyNavAgent agent = obj.GetComponent<PolyNavAgent>();
        agent.enabled = true;
        npc = (StoryNPC)obj.GetComponent(typeof(StoryNPC));

        ExternalBehaviorTree tree = trees[action];

        // The event is added to activeEvents whether or not its number is already in doneEvents,
        // so RemoveEvents polls it either way; the else branch only adds logging.
        _event.component = npc;
        if(!InGameSaveManager.doneEvents.Contains(_event.no))
        {
        activeEvents.Add(_event);
        }
        else
        {
            Debug.LogError("nie zaczynaj");
            activeEvents.Add(_event);
            foreach (var item in _event.conversations)
            {
                Debug.LogError(item);
            }
        }
        // TransformStoryNPC's result replaces npc, and then the tree and the position are set from
        // the same RE[index] record, after the event is already registered.
        if (index != -1)
        {
            npc = InGameSaveManager.TransformStoryNPC(npc, InGameSaveManager.DataToSave.RE[index].SNTS);
            npc.tree = InGameSaveManager.TransformBehaviourTree(npc.tree, InGameSaveManager.DataToSave.RE[index].BTTS);
            npc.gameObject.transform.position = InGameSaveManager.DataToSave.RE[index].SNTS.sNPCPosition;
        }

        return true;
    }
    /// <summary>
    /// Starts an NPC event in three stages. First it obtains the actor: a parked object from
    /// reusable for wait and idle actions, otherwise a new person at a spawn point. Next it copies
    /// the event's conversations and conditions onto the StoryNPC. Last it fills the behaviour
    /// tree's goal, despawn and speed variables according to the action. With index set, the NPC's
    /// state is then overwritten from AE[index]. A missing tree, actor, spawn, goal or despawn
    /// returns false, and the event is not added to activeEvents.
    /// </summary>
    private bool StartNPCEvent(Story.Event _event, int index = -1)
    {
        Debug.Log("[Story Manager] Processing NPC event: " + _event.name);
        StoryNPC npc;
        BehaviorTree tree = null;
        // Starts as the event actor's speed; each spawning branch overwrites it with the speed of
        // the actor it actually used, so only a reused parked object keeps this value.
        float speed = people.GetActor(_event.actor).speed;
        string action = _event.action;

        if (!trees.ContainsKey(action))
        {
            Debug.LogError("[Story Manager] Invalid action: " + action);
            return false;
        }

        // The first object in reusable whose name equals the event's actor is reused and gets a
        // new marker.
        if (reusableNPCActions.Contains(action))
        {
            // Action to be used on existing NPC object in scene
            npc = null;
            GameObject obj = null;
            for (int i = 0; i < reusable.Count; ++i)
            {
                GameObject tmp = reusable[i];
                if (tmp.name == _event.actor)
                {
                    npc = tmp.GetComponent<StoryNPC>();
                    tree = tmp.GetComponent<BehaviorTree>();
                    obj = tmp;
                    AttachMarkerToActor(_event, obj, npc);
                    break;
                }
            }
            // With no parked object, a restore from save (index set) spawns a new person from the
            // saved actor name instead, while a live start fails.
            if (obj == null)
            {
                Debug.LogErrorFormat("[Story Manager] Object not found for reuse: {0} in event: {1}", _event.actor, _event.name);
                if (index != -1)
                {
                    People.ActorDefinition actor = people.GetActor(InGameSaveManager.DataToSave.AE[index].SNTS.actorName);
                    if (actor == null)
                    {
                        Debug.LogErrorFormat("[Story Manager] Actor definition not found: {0} in event: {1}", _event.actor, _event.name);
                        return false;
                    }
                    obj = people.GetPerson(actor);
                    obj.name = actor.name;

                    if (obj == null)
                    {
                        Debug.LogError("[Story Manager] Invalid actor model: " + actor.model);
                        return false;
                    }
                    PolyNavAgent agent = obj.GetComponent<PolyNavAgent>();
                    agent.enabled = true;
                    speed = actor.speed;
                    npc = (StoryNPC)obj.GetComponent(typeof(StoryNPC));

                    npc.enabled = true;
                    AttachMarkerToActor(_event, obj, npc);

                    tree = npc.tree;
                    tree.enabled = true;
                }
                else return false;
            }
            else
            {
                // Taken out of reusable so that no later event picks up the same object.
                reusable.Remove(obj);
            }
        }
        else
        {
            // Non-reusable actions always spawn a new person; when restoring, the actor name comes
            // from the AE[index] record.
            People.ActorDefinition actor;
            if (index != -1)
            {
                actor = people.GetActor(InGameSaveManager.DataToSave.AE[index].SNTS.actorName);
            }
            else
            {
                actor = people.GetActor(_event.actor);
            }
            if (actor == null)
            {
                Debug.LogErrorFormat("[Story Manager] Actor definition not found: {0} in event: {1}", _event.actor, _event.name);
                return false;
            }
            GameObject obj = people.GetPerson(actor);
            obj.name = actor.name;

            if (obj == null)
            {
                Debug.LogError("[Story Manager] Invalid actor model: " + actor.model);
                return false;
            }
            PolyNavAgent agent = obj.GetComponent<PolyNavAgent>();
            agent.enabled = true;
            speed = actor.speed;
            npc = (StoryNPC)obj.GetComponent(typeof(StoryNPC));

            // A spawned NPC needs at least one spawn name. If there is none, the new person is
            // handed back to People.DisposePerson before failing.
            if (_event.spawns.Count == 0)
            {
                Debug.LogError("[Story Manager] Spawn name not specified for event: " + _event.name);
                People.DisposePerson(obj);
                return false;
            }

            // Globals.RandomElement picks one of the listed spawn names; a name SpawnPointsPool
            // does not know disposes the person and fails the start.
            string spawnName = Globals.RandomElement(_event.spawns);
            Transform spawnPoint;
            // The assignment inside the condition relies on UnityEngine.Object's bool conversion,
            // which is false for a null or destroyed Transform.
            if (spawnPoint = SpawnPointsPool.GetSpawn(spawnName))
            {
                npc.transform.position = spawnPoint.position;
                npc.slot = spawnPoint.gameObject;
            }
            else
            {
                Debug.LogError("[Story Manager] Invalid spawn name: " + spawnName);
                People.DisposePerson(obj);
                return false;
            }

            npc.enabled = true;
            AttachMarkerToActor(_event, obj, npc);
            tree = npc.tree;
            tree.enabled = true;
        }

        // Behavior tree setup
        npc.AttachedEvent = _event;
        npc.conversations = _event.conversations;
        // The |= makes AutoActivate true if either the start or the activate conditions call for
        // it under Globals.AutoSet, so the second check cannot clear the first.
        npc.AutoActivate = Globals.AutoSet(_event.conditionsStart);
        npc.AutoActivate |= Globals.AutoSet(_event.conditionsActivate);
        npc.ConditionsActivate = _event.conditionsActivate;
        npc.ConditionsLeave = _event.conditionsLeave;
        npc.ConditionsFail = _event.conditionsFail;

        // StartWhenEnabled and ExternalBehavior are set before EnableBehavior below, so the tree
        // runs the external tree stored for this action.
        tree.StartWhenEnabled = true;
        ExternalBehaviorTree bTree = trees[action];
        tree.ExternalBehavior = bTree;

        string spawn, goal, despawn;
        // Each case fills only the variables its group of actions reads: goal, despawn and speed;
        // despawn and speed; goal and speed; or none. An action that has a tree but no case here
        // fails after the NPC has already been enabled and given its marker.
        switch (action)
        {
            // Behaviors with goals and despawns
            case "npc_goto_idle_leave":
            case "npc_goto_repeat_leave":
            case "npc_goto_wait_leave":
                goal = Globals.RandomElement(_event.goals);
                Transform goalPoint;
                if (goalPoint = SpawnPointsPool.GetSpawn(goal))
                    tree.GetVariable("goal").SetValue(goalPoint.position);
                else
                {
                    Debug.LogError("[Story Manager] Invalid goal name: " + goal);
                    return false;
                }

                despawn = Globals.RandomElement(_event.despawns);
                Transform despawnPoint;
                if (despawnPoint = SpawnPointsPool.GetSpawn(despawn))
                    tree.GetVariable("despawn").SetValue(despawnPoint.position);
                else
                {
                    Debug.LogError("[Story Manager] Invalid despawn name: " + despawn);
                    return false;
                }

                tree.GetVariable("speed").SetValue(speed);
                break;
            // Behaviors with despawns only
            case "npc_wait_leave":
            case "npc_idle_leave":
            case "npc_spawn_wait_leave":
                despawn = Globals.RandomElement(_event.despawns);
                Transform despn;
                if (despn = SpawnPointsPool.GetSpawn(despawn))
                    tree.GetVariable("despawn").SetValue(despn.position);
                else
                {
                    Debug.LogError("[Story Manager] Invalid despawn name: " + despawn);
                    return false;
                }

                tree.GetVariable("speed").SetValue(speed);
                break;
            // Behaviours with goals only
            case "npc_goto_wait_stay":
            case "npc_goto_wait_despawn":
                goal = Globals.RandomElement(_event.goals);
                Transform go;

                if (go = SpawnPointsPool.GetSpawn(goal))
                    tree.GetVariable("goal").SetValue(go.position);
                else
                {
                    Debug.LogError("[Story Manager] Invalid goal name: " + goal);
                    return false;
                }

                tree.GetVariable("speed").SetValue(speed);
                break;
            // Behaviors without goals and despawns
            case "npc_wait_stay":
            case "npc_wait_despawn":
            case "npc_spawn_wait_stay":
            case "npc_spawn_wait_despawn":
                break;
            default:
                Debug.LogError("[Story Manager] Unknown action specified:" + action);
                return false;
        }

        // The NPC is activated and its tree enabled before the event goes into activeEvents for
        // RemoveEvents to poll.
        npc.Activate();
        Debug.Log("===---===" + _event.name + " start");
        tree.EnableBehavior();
        Debug.Log("===---===" + _event.name + " end");
        _event.component = npc;
        activeEvents.Add(_event);
        Debug.LogFormat("[Story Manager] NPC {0} spawned with action: {1}", npc.name, action);
        // Save overrides come after EnableBehavior, so the restored state, including position,
        // replaces what the fresh start set.
        if (index != -1)
        {
            npc = InGameSaveManager.TransformStoryNPC(npc, InGameSaveManager.DataToSave.AE[index].SNTS);
            npc.tree = InGameSaveManager.TransformBehaviourTree(npc.tree, InGameSaveManager.DataToSave.AE[index].BTTS);
            npc.gameObject.transform.position = InGameSaveManager.DataToSave.AE[index].SNTS.sNPCPosition;
        }
        return true;
    }
    #endregion

    #region RADIO & STORY ITEM
    /// <summary>
    /// Starts radio event
    /// </summary>
    /// <param name="_event">Event</param>
    private bool StartRadioEvent(Story.Event _event)
    {
        // Every Radio and Comment event reuses radioNPC. It renames it, gives it this event's
        // conversations and the npc_radio tree, moves it to the world point under the radio belt,
        // registers the event and switches game.PC to EventRadioCalled. radioInUse stays true
        // until RemoveEvents sees this NPC finish. The method has a single return, which gives
        // true.
        Debug.Log("[Story Manager] Starting story radio event: " + _event.name);

        StoryNPC npc = radioNPC;
        npc.enabled = true;
        npc.name = "radio npc";
        npc.conversations = _event.conversations;
        npc.AttachedEvent = _event;

        BehaviorTree tree = npc.gameObject.GetComponent<BehaviorTree>();
        tree.StartWhenEnabled = true;
        ExternalBehaviorTree bTree = trees["npc_radio"];
        tree.ExternalBehavior = bTree;
        npc.tree = tree;
        // The belt element's transform position is treated as a screen point and converted into
        // world space with the main camera.
        Vector3 wSpeakerPos = Camera.main.ScreenToWorldPoint(game.PC.radioSpeakerBelt.transform.position);
        npc.transform.position = wSpeakerPos;
        tree.EnableBehavior();
        _event.component = npc;
        activeEvents.Add(_event);
        game.PC.Other = npc.gameObject;
        game.PC.ChangeState(PlayerState.EventRadioCalled);
        radioInUse = true;
        VibrationManager.Vibrate(VibrationType.DrawRadio);
        return true;
    }

    /// <summary>
    /// Spawns the StoryItems pool entry named by the event's actor at the item spawn named by the
    /// first spawns entry, so spawns must not be empty. The event is recorded in specialEvents and
    /// marked done as soon as the item spawns. It is not put in activeEvents; StoryItem.GetReady
    /// handles it from there.
    /// </summary>
    public void StartFindEvent(Story.Event _event)
    {
        Debug.Log("[Story Manager] Spawning story item:" + _event.actor);

        Transform spawn = SpawnPointsPool.GetItemSpawn(_event.spawns[0]);
        Transform obj = PathologicalGames.PoolManager.Pools["StoryItems"].Spawn(_event.actor, spawn.position, Quaternion.identity);
        StoryItem item = obj.GetComponent<StoryItem>();
        if (item != null)
        {
            // Stored with an empty actor record (null object and transform, default definition,
            // index 0) next to the event's save data.
            InGameSaveManager.specialEvents.Add(new PersonEvent(new ActorToSaveStruct(null, null, new People.ActorDefinition(), 0, new PassingNPCToSave(), new SpectatorNPCToSave(), new DriverNPCToSave()), InGameSaveManager.GetEventToSave(_event)));
            if (!InGameSaveManager.doneEvents.Contains(_event.no)) InGameSaveManager.doneEvents.Add(_event.no);
            
            Debug.Log("===---===STORY ITEM===---===");
            item.AttachedEvent = _event;
            item.GetReady();
        }
        else
        {
            Debug.LogError("[Story Manager] No StoryItem component found");
        }
    }
    #endregion

    #region ATTRACTIONS
    /// <summary>
    /// Creates a new GameObject named after the event and carrying an Attraction, which Init hands
    /// the event to. The event's daily flag is set at once, and the event is not tracked in
    /// activeEvents.
    /// </summary>
    private void StartAttractionEvent(Story.Event _event)
    {
        Debug.Log("[Story Manager] Starting attraction event: " + _event.name);

        GameObject go = new GameObject(_event.name);
        Attraction attraction = go.AddComponent<Attraction>();

        attraction.Init(_event);
        Globals.SetDailyFlag(_event.name);
        
    }
    #endregion

    #region FIRE
    /// <summary>
    /// Same pattern as attractions: a new GameObject with a Fire component is initialised with the
    /// event, and the daily flag is set at once.
    /// </summary>
    private void StartFireEvent(Story.Event _event)
    {
        Debug.Log("[Story Manager] Starting fire event: " + _event.name);
        GameObject go = new GameObject(_event.name);
        Fire fire = go.AddComponent<Fire>();

        fire.Init(_event);
        Globals.SetDailyFlag(_event.name);
    }

    /// <summary>
    /// Reads the event again from FireStructur and starts it normally, then restores the building
    /// from the save. Each window of Fire.CurrentFireBuilding is matched to saved windows by
    /// individualNumber, and matches overwrite its state. CFW becomes the window numbered
    /// currentFireWindowNumber, and NBW is rebuilt from nonBurntWindowsNumbers. Windows with no
    /// saved match keep the state the new fire gave them.
    /// </summary>
    private void StartFireEventFromSave(Story.Event _event)
    {
        var savedEvent = InGameSaveManager.GetStoryEvent(InGameSaveManager.DataToSave.FireStructur.storyEvent);
        StartFireEvent(savedEvent);
        foreach (var window in Fire.CurrentFireBuilding.windows)
        {
            foreach (var newWindow in InGameSaveManager.DataToSave.FireStructur.buildingStruct.windows)
            {
                if(window.individualNumber == newWindow.individualNumber)
                {
                    window.overrideFromSave(newWindow);
                }
            }
        }
        foreach (var window in Fire.CurrentFireBuilding.windows)
        {
            if(window.individualNumber == InGameSaveManager.DataToSave.FireStructur.buildingStruct.currentFireWindowNumber)
            {
                Fire.CurrentFireBuilding.CFW = window;
            }
        }
        // NBW is cleared first, so afterwards it holds only the windows whose numbers appear in
        // the save, once per listed number.
        Fire.CurrentFireBuilding.NBW.Clear();
        foreach (var window in Fire.CurrentFireBuilding.windows)
        {
            foreach (var newWindowsNumber in InGameSaveManager.DataToSave.FireStructur.buildingStruct.nonBurntWindowsNumbers)
            {
                if (window.individualNumber == newWindowsNumber)
                {
                    Fire.CurrentFireBuilding.NBW.Add(window);
                }
            }
        }
        InGameSaveManager.WholeFire.firetruckDelay = InGameSaveManager.DataToSave.FireStructur.firetruckDelay;
    }
    #endregion

    #region CARS
    /// <summary>
    /// Drives the one scene object tagged CarTalk. Its StoryNPC gets AutoActivate, the event's
    /// conversations and the npc_car tree, and game.PC.Other points at the car. When RemoveEvents
    /// sees it finish, TrafficManager releases the squad car and the rewards are paid.
    /// </summary>
    private void StartCarEvent(Story.Event _event)
    {
        Debug.Log("[Story Manager] Starting car event: " + _event.name);

        GameObject car = GameObject.FindGameObjectWithTag("CarTalk");

        // The bool cast uses Unity's object check, so a missing tag logs and returns without
        // starting; StartEvents still removes the event unless repeatEvent is set.
        if (!(bool)car)
        {
            Debug.LogError("[Story Manager] CarTalk object not found");
            return;
        }

        StoryNPC npc = car.GetComponent<StoryNPC>();
        npc.enabled = true;
        npc.AutoActivate = true;
        npc.conversations = _event.conversations;
        npc.AttachedEvent = _event;

        BehaviorTree tree = npc.gameObject.GetComponent<BehaviorTree>();
        tree.StartWhenEnabled = true;
        ExternalBehaviorTree bTree = trees["npc_car"];
        tree.ExternalBehavior = bTree;
        npc.tree = tree;
        tree.EnableBehavior();
        _event.component = npc;
        activeEvents.Add(_event);
        game.PC.Other = npc.gameObject;
    }
    #endregion
    #region TRIGGER
    /// <summary>
    /// Creates a bare "trigger npc" object under this manager, with a StoryNPC running the "empty"
    /// tree. That gives the event a component for RemoveEvents to poll; when it finishes,
    /// RemoveEvents pays the rewards and destroys the object. The event name is also passed to
    /// Globals.SetActive.
    /// </summary>
    private bool StartTriggerEvent(Story.Event _event)
    {
        Debug.Log("[Story Manager] Starting trigger event: " + _event.name);

        GameObject obj = new GameObject();
        obj.name = "trigger npc";
        StoryNPC npc = obj.AddComponent<StoryNPC>();
        obj.transform.SetParent(transform);

        BehaviorTree tree = npc.gameObject.GetComponent<BehaviorTree>();
        tree.StartWhenEnabled = true;
        ExternalBehaviorTree bTree = trees["empty"];
        tree.ExternalBehavior = bTree;
        npc.tree = tree;
        npc.AttachedEvent = _event;
        _event.component = npc;
        activeEvents.Add(_event);

        Globals.SetActive(_event.name);
        return true;
    }
    #endregion

    #region TAGGER
    /// <summary>
    /// Random.Range with int arguments excludes the upper bound, so the draw is 1 to 4 and the
    /// actor is one of m_tagger1 to m_tagger4. The TaggerNPC added here takes the event through
    /// Init, and the event is not tracked in activeEvents.
    /// </summary>
    private void StartTaggerEvent(Story.Event _event)
    {
        Debug.Log("[Story Manager] Starting tagger event: " + _event.name);

        // Pick a random tagger from a pool
        int femaleTagger = UnityEngine.Random.Range(1, 5);
        People.ActorDefinition actor = people.GetActor("m_tagger" + femaleTagger);

        GameObject obj = people.GetPerson(actor);
        TaggerNPC npc = obj.AddComponent<TaggerNPC>();
        npc.enabled = true;
        _event.component = npc;
        npc.Init(_event, actor);
        Globals.SetDailyFlag(_event.name);
    }
    #endregion

    #region PREACHER
    /// <summary>
    /// Unlike the other starters, this one is public and returns the spawned object. GetPerson gets
    /// true as its second argument here. The event is recorded in specialEvents with the real
    /// object, transform and InGameSaveManager.actorIndex, and marked done at once.
    /// </summary>
    public GameObject StartPreacherEvent(Story.Event _event)
    {
        Debug.Log("[Story Manager] Starting preacher event: " + _event.name);

        People.ActorDefinition actor = people.GetActor(_event.actor);
        GameObject obj = people.GetPerson(actor, true);
        PreacherNPC npc = obj.AddComponent<PreacherNPC>();
        npc.enabled = true;
        _event.component = npc;
        npc.Init(_event, actor);
        Globals.SetDailyFlag(_event.name);
        InGameSaveManager.specialEvents.Add(new PersonEvent(new ActorToSaveStruct(obj, obj.transform, actor, InGameSaveManager.actorIndex, new PassingNPCToSave(), new SpectatorNPCToSave(), new DriverNPCToSave()), InGameSaveManager.GetEventToSave(_event)));
        if (!InGameSaveManager.doneEvents.Contains(_event.no)) InGameSaveManager.doneEvents.Add(_event.no);
        return obj;
    }
    #endregion
    #region WALKERS
    /// <summary>
    /// The WalkerNPC goes into activeWalkers for saving; this class removes walkers from that list
    /// only by clearing it in LoadWalkerEvents.
    /// </summary>
    private void StartWalkerEvent(Story.Event _event)
    {
        Debug.Log("[Story Manager] Starting walker event: " + _event.name);

        People.ActorDefinition actor = people.GetActor(_event.actor);
        GameObject obj = people.GetPerson(actor);
        WalkerNPC npc = obj.AddComponent<WalkerNPC>();
        npc.enabled = true;
        _event.component = npc;
        npc.Init(_event, actor);
        Globals.SetDailyFlag(_event.name);
        activeWalkers.Add(npc);
    }

    /// <summary>
    /// Replaces activeWalkers with walkers rebuilt from AWS. Each Walker-type record gets a new
    /// person and a WalkerNPC whose Init receives the record. Records of other types are only
    /// logged.
    /// </summary>
    private void LoadWalkerEvents()
    {
        if (InGameSaveManager.DataToSave.AWS != null)
        {
            if (activeWalkers != null)
            {
                activeWalkers.Clear();
            }
            else activeWalkers = new List<WalkerNPC>();
            foreach (WalkerToSave item in InGameSaveManager.DataToSave.AWS)
            {
                if (item.ETS.type == Story.EventTypes.Walker)
                {
                    // Only records with day 0 or the current day load; on day 3, records for days
                    // 0 and 3 are rebuilt and a day 2 record is skipped without a log.
                    if (item.ETS.day == 0 || item.ETS.day == Globals.CurrentDay)
                    {
                        var _event = InGameSaveManager.GetStoryEvent(item.ETS);
                        Debug.Log("[Story Manager] Starting walker event: " + _event.name);

                        People.ActorDefinition actor = people.GetActor(_event.actor);
                        GameObject obj = people.GetPerson(actor);
                        WalkerNPC npc = obj.AddComponent<WalkerNPC>();
                        npc.enabled = true;
                        _event.component = npc;
                        npc.Init(_event, actor, item);
                        Globals.SetDailyFlag(_event.name);
                        activeWalkers.Add(npc);
                    }
                }
                else Debug.Log("<color=\"red\">[FORCEEVENT] tego eventu nie obslugujesz" + item.ETS.type + "</color>");
            }
        }

    }
    #endregion
    #region RADIO THIEF
    /// <summary>
    /// Draws 1 to 4 like the tagger and uses actor m_thief plus that number; thiefNum keeps the
    /// drawn value, for example 3 for m_thief3.
    /// </summary>
    private void StartRadioThiefEvent(Story.Event _event)
    {
        Debug.Log("[Story Manager] Starting radio thief event: " + _event.name);

        // Pick a random thief from a pool
        int thief = UnityEngine.Random.Range(1, 5);

        People.ActorDefinition actor = people.GetActor("m_thief" + thief);
        GameObject obj = people.GetPerson(actor);
        RadioThiefNPC npc = obj.AddComponent<RadioThiefNPC>();
        npc.enabled = true;
        npc.thiefNum = thief;
        _event.component = npc;
        npc.Init(_event, actor);
        Globals.SetDailyFlag(_event.name);
    }
    #endregion

    #region GUIDE
    /// <summary>
    /// Works only on an object already parked in reusable under the event's actor name. It takes
    /// that object out of reusable and gives it a GuideNPC if it has none. Without a match the
    /// error is logged and nothing starts, and StartEvents still drops the event unless repeatEvent
    /// is set.
    /// </summary>
    private void StartGuideEvent(Story.Event _event)
    {
        Debug.Log("[Story Manager] Starting Guide event: " + _event.name);

        GameObject obj = null;
        for (int i = 0; i < reusable.Count; ++i)
        {
            GameObject tmp = reusable[i];
            if (tmp.name == _event.actor)
            {
                obj = tmp;
                break;
            }
        }

        if (obj == null)
        {
            Debug.LogErrorFormat("[Story Manager] Object not found for reuse: {0} in event: {1}", _event.actor, _event.name);
            return;
        }

        reusable.Remove(obj);
        GuideNPC npc = obj.GetComponent<GuideNPC>();
        if(npc == null)
        {
            npc = obj.AddComponent<GuideNPC>();
        }
        
        npc.enabled = true;
        _event.component = npc;
        npc.Init(_event);
        Globals.SetDailyFlag(_event.name);
    }
    #endregion
    #region CAR THIEF
    /// <summary>
    /// Draws the same m_thief1 to m_thief4 actors as the radio thief, but renames the spawned
    /// object THIEF and stores the number in thiefNum.
    /// </summary>
    private void StartCarThiefEvent(Story.Event _event)
    {
        Debug.Log("[Story Manager] Starting car thief event: " + _event.name);

        // Pick a random thief from a pool
        int thief = UnityEngine.Random.Range(1, 5);

        People.ActorDefinition actor = people.GetActor("m_thief" + thief);
        GameObject obj = people.GetPerson(actor);
        obj.name = "THIEF";
        CarThiefNPC npc = obj.AddComponent<CarThiefNPC>();
        npc.enabled = true;
        npc.thiefNum = thief;
        _event.component = npc;
        npc.Init(_event, actor);
        Globals.SetDailyFlag(_event.name);
    }
    #endregion
    #region SHOPLIFTER
    /// <summary>
    /// Also draws from m_thief1 to m_thief4; thiefNumber keeps the drawn value. StartEvents starts
    /// this only while the radio is free and game.PC.CanTalk is true.
    /// </summary>
    private void StartShoplifterEvent(Story.Event _event)
    {
        // Pick a random shoplifter from a pool
        int femaleShoplifter = UnityEngine.Random.Range(1, 5);

        People.ActorDefinition actor = people.GetActor("m_thief" + femaleShoplifter);
        GameObject obj = people.GetPerson(actor);
        ShoplifterNPC npc = obj.AddComponent<ShoplifterNPC>();
        npc.enabled = true;
        npc.thiefNumber = femaleShoplifter;
        _event.component = npc;
        npc.Init(_event, actor);
        Globals.SetDailyFlag(_event.name);
    }
    #endregion

    #region HITMANS
    /// <summary>
    /// Places the hitman at whichever of the "left" and "right" spawn points is farther from
    /// game.PC's AvatarTransform. With the avatar 10 units from left and 30 from right, it spawns
    /// right; on an exact tie it spawns left. The PolyNavAgent is enabled with the actor's speed.
    /// </summary>
    private void StartHitmanEvent(Story.Event _event)
    {
        People.ActorDefinition actor = people.GetActor("hitman");
        GameObject obj = people.GetPerson(actor);

        Transform left = SpawnPointsPool.GetSpawn("left");
        Transform right = SpawnPointsPool.GetSpawn("right");

        if (Vector3.Distance(Game.Instance.PC.AvatarTransform.position, left.position) < Vector3.Distance(Game.Instance.PC.AvatarTransform.position, right.position))
        {
            Debug.Log("[Story Manager] Hitman NPC spawned right");
            obj.transform.position = right.position;
        }
        else
        {
            Debug.Log("[Story Manager] Hitman NPC spawned left");
            obj.transform.position = left.position;
        }


        HitmanNPC npc = obj.AddComponent<HitmanNPC>();
        npc.enabled = true;
        npc._event = _event;
        _event.component = npc;
        PolyNavAgent polynavAgent = obj.GetComponent<PolyNavAgent>();
        polynavAgent.enabled = true;
        polynavAgent.maxSpeed = actor.speed;
        Globals.SetDailyFlag(_event.name);
    }
    #endregion

    #region PARKING
    /// <summary>
    /// Each aux value is passed to ParkingSlotManager.ForceClearSlot in order. An empty aux list
    /// logs an error and returns before the daily flag is set.
    /// </summary>
    private void StartClearParkingEvent(Story.Event _event)
    {
        Debug.Log("[Story Manager] Starting clear parking event: " + _event.name);
        if (_event.aux.Count == 0)
        {
            Debug.LogError("[Story Manager] Clear Parking event requires field 'aux'");
            return;
        }
        for (int i = 0; i < _event.aux.Count; i++)
        {
            ParkingSlotManager.Instance.ForceClearSlot(_event.aux[i]);
            Debug.LogWarning("CLEAR SLOT " + _event.aux[i]);
        }
        Globals.SetDailyFlag(_event.name);
    }
    #endregion

    #region ROBBERY
    /// <summary>
    /// The Robbery component goes on this manager's own GameObject rather than a new one, so it is
    /// destroyed with the manager.
    /// </summary>
    private void StartRobberyEvent(Story.Event _event)
    {
        Debug.Log("[Story Manager] Starting robbery event: " + _event.name);

        Robbery robbery = this.gameObject.AddComponent<Robbery>();
        robbery.Init(_event);
        Globals.SetDailyFlag(_event.name);
    }
    #endregion

    #region WANTED
    /// <summary>
    /// Only one wanted NPC may exist: while WantedNPC.Instance is set, a further Wanted event is
    /// dropped with a warning. Otherwise the new WantedNPC is also stored in game.PC.wanted.
    /// </summary>
    private void StartWantedEvent(Story.Event _event)
    {
        if (WantedNPC.Instance != null)
        {
            Debug.LogWarning("[StoryManager] There can be only one WantedNPC at the same time");
            return;
        }

        People.ActorDefinition actor = people.GetActor(_event.actor);
        GameObject obj = people.GetPerson(actor);
        WantedNPC npc = obj.AddComponent<WantedNPC>();
        npc.attachedEvent = _event;
        npc.enabled = true;
        _event.component = npc;
        npc.Init(_event, actor);
        Globals.SetDailyFlag(_event.name);

        Game.Instance.PC.wanted = npc;
    }
    #endregion

    /// <summary>
    /// Checks if event can be started
    /// </summary>
    /// <param name="_event">Event</param>
    /// <returns>True if event should be started</returns>
    public bool CanStartEvent(Story.Event _event)
    {
        // The game time must have reached event.time. Chat events also need their start conditions
        // and a cooldown of exactly zero; every other type needs its start conditions, except
        // Check events. For example, at time 500 a Check event with time 480 and failing
        // conditions returns true, and StartEvents then chooses penalties for it.
        if (Game.CurrentGameTime() < _event.time)
        {
            return false;
        }
        if (_event.type == Story.EventTypes.Chat)
        {
            return Globals.CheckConditions(_event.conditionsStart) && this.chatCooldown == 0;
        }
        return Globals.CheckConditions(_event.conditionsStart) || _event.type == Story.EventTypes.Check;
    }

    /// <summary>
    /// Starts chat
    /// </summary>
    /// <returns></returns>
    private bool StartChat(Story.Event _event)
    {
        // Only the crowd member closest to the player is considered, and only within
        // MIN_CHAT_RANGE. A fail condition that is met returns true, so the caller drops the event
        // without a chat. A group actor needs the person in that group; otherwise a non-empty
        // actor must be a prefix of the person's name, and an empty actor matches anyone.
        if (crowd.Count != 0)
        {
            Transform person = Game.GetClosest(Game.PlayerTransform, crowd);
            if (Vector3.Distance(person.position, Game.PlayerTransform.position) < MIN_CHAT_RANGE)
            {
                if (Globals.CheckFailConditions(_event.conditionsFail))
                {
                    return true;
                }

                if (Game.Instance.people.IsGroup(_event.actor))
                {
                    if (!Game.Instance.people.InGroup(_event.actor, person.name))
                    {
                        return false;
                    }
                }
                else if (_event.actor != string.Empty && !person.name.StartsWith(_event.actor))
                {
                    return false;
                }

                this.ChatCooldown();
                closestPersonToPlayer = person;
                game.conversations.Chat(person.gameObject, Globals.RandomElement(_event.conversations));

                // aux[0] is the base delay and aux[1] the number of chats left. The next allowed
                // time is now plus a value from 0.75·aux[0] up to but not including 1.25·aux[0];
                // with aux[0] = 40 that is 30 to 49. Only when the count reaches 0 does this
                // return true and the event leave the list.
                int randomTime = UnityEngine.Random.Range((int)(0.75f * _event.aux[0]), (int)(1.25f * _event.aux[0]));
                _event.time = Game.CurrentGameTime() + randomTime;

                _event.aux[1]--;

                return _event.aux[1] == 0;
            }
        }

        return false;
    }
    /// <summary>
    /// Fills the shared static event as "conversation_skip_time", with aux holding only the time to
    /// skip, no conversations and empty reward, penalty and done lists, then runs it through
    /// StartSkipTime. Globals.Sleep is set before the SkipTime object exists.
    /// </summary>
    public void SkipTime(int time)
    {
        Globals.Sleep = 4500; // set 'sleep' to player state - make player inactive
        _event.aux = new List<int>() { time };
        _event.conversations = null;
        _event.name = "conversation_skip_time";
        _event.rewards = new List<string>();
        _event.penalties = new List<string>();
        _event.done = new List<string>();
        this.StartSkipTime(_event);
    }
    /// <summary>
    /// Each call creates a new child object whose SkipTime component runs the event; this class
    /// does not track it afterwards.
    /// </summary>
    private void StartSkipTime(Story.Event _event)
    {
        Debug.Log("[Story Manager] Starting skip time event: " + _event.name);
        GameObject obj = new GameObject();
        obj.name = "Skip Time Object";
        SkipTime skipTime = obj.AddComponent<SkipTime>();
        obj.transform.SetParent(this.transform);

        skipTime.attachedEvent = _event;
        skipTime.Run();
    }

    /// <summary>
    /// Creates a child "Wait NPC" object and runs it, and keeps its WaitNPC in activeWaitEvents for
    /// saving; RemoveEvents does not poll it.
    /// </summary>
    private void StartWaitNPC(Story.Event _event)
    {
        Debug.Log("[Story Manager] Starting wait event: " + _event.name);
        GameObject obj = new GameObject();
        obj.name = "Wait NPC";
        WaitNPC wait = obj.AddComponent<WaitNPC>();
        obj.transform.SetParent(this.transform);
        
        wait.attachedEvent = _event;
        wait.Run();
        
        activeWaitEvents.Add(wait);
    }

    /// <summary>
    /// Wait events are rebuilt from the save under the same type and day rules as walkers. The
    /// rebuilt ones are added to activeWaitEvents.
    /// </summary>
    private void LoadWaitNPCEvents()
    {
        if (InGameSaveManager.DataToSave.WES != null)
        {
            if (activeWaitEvents != null)
            {
                activeWaitEvents.Clear();
            }
            else activeWaitEvents = new List<WaitNPC>();
            foreach (WaitEventSave item in InGameSaveManager.DataToSave.WES)
            {
                if (item.ETS.type == Story.EventTypes.Wait)
                {
                    if (item.ETS.day == 0 || item.ETS.day == Globals.CurrentDay)
                    {
                        var _event = InGameSaveManager.GetStoryEvent(item.ETS);
                        Debug.Log("[Story Manager] Starting wait event: " + _event.name);
                        GameObject obj = new GameObject();
                        obj.name = "Wait NPC";
                        WaitNPC wait = obj.AddComponent<WaitNPC>();
                        obj.transform.SetParent(this.transform);
                        wait.attachedEvent = _event;
                        // Run receives the saved record here, while StartWaitNPC calls Run with no
                        // argument.
                        wait.Run(item);
                        activeWaitEvents.Add(wait);
                    }
                }
                else Debug.Log("<color=\"red\">[FORCEEVENT] tego eventu nie obslugujesz" + item.ETS.type + "</color>");
            }
        }
    }
    #region TIMER

    /// <summary>
    /// time defaults to -1 for a fresh start, and the load path passes the saved time. The event
    /// and its TimerNPC are appended to InGameSaveManager's timer lists, and the belt's watch
    /// element blinks each time a timer starts.
    /// </summary>
    private void StartTimerNPC(Story.Event _event, int time = -1)
    {
        Debug.Log("[Story Manager] Starting timer event: " + _event.name);
        GameObject obj = new GameObject();
        obj.name = "Timer NPC";
        TimerNPC wait = obj.AddComponent<TimerNPC>();
        InGameSaveManager.timerEvents.Add(_event);
        InGameSaveManager.timerNPCs.Add(wait);
        obj.transform.SetParent(this.transform);

        wait.attachedEvent = _event;
        wait.Run(time);
        // BLINK BELT
        Belt.Instance.Blink(Belt.BeltElement.Watch);
    }
    #endregion

    #region RTC
    /// <summary>
    /// Coroutine for one RTC event. It waits aux[0] seconds of scaled time, then polls every 0.5 s
    /// until game.PC.CanTalk. If a fail condition holds at that point, only penalties are paid;
    /// otherwise the daily flag is set and rewards and done are paid. With aux[0] = 30 and talking
    /// blocked until 34 s, it resolves at the first 0.5 s poll from about 34 s on.
    /// </summary>
    IEnumerator RTCTimeout(Story.Event _event)
    {
        float delayTime = _event.aux[0];
        yield return new WaitForSeconds(delayTime);
        while (!Game.Instance.PC.CanTalk)
        {
            yield return new WaitForSeconds(0.5f);
        }
        if (Globals.CheckFailConditions(_event.conditionsFail))
        {
            Debug.Log("[Story Manager] RTC event failed: " + _event.name);
            Globals.Rewards(_event.penalties);
            yield break;
        }
        Debug.Log("[Story Manager] RTC event timeout: " + _event.name);
        Globals.SetDailyFlag(_event.name);
        Globals.Rewards(_event.rewards);
        Globals.Rewards(_event.done);
        yield break;
    }

    /// <summary>
    /// RTC events are not added to activeEvents; the coroutine alone finishes them, and
    /// DisableUpdate's StopAllCoroutines cancels any that are still waiting.
    /// </summary>
    private void StartRTC(Story.Event _event)
    {
        Debug.LogFormat("[Story Manager] Starting RTC event: {0} with timeout: {1}", _event.name, _event.aux[0]);
        StartCoroutine(RTCTimeout(_event));
    }
    #endregion

    #region WWISE EVENT
    /// <summary>
    /// Posts every conversations entry as a Wwise event on the object at the first spawn point, or
    /// on game.PC's object when spawns is empty. No flags or rewards are set.
    /// </summary>
    private void StartWwise(Story.Event _event)
    {
        GameObject where = Game.Instance.PC.gameObject;
        if(_event.spawns.Count != 0)
            where = SpawnPointsPool.GetSpawn(_event.spawns[0]).gameObject;

        for (int i = 0; i < _event.conversations.Count; ++i)
        {
            Debug.LogFormat("[Story Manager] Starting Wwise event: {0}", _event.conversations[i]);
            Sounds.PostEvent(_event.conversations[i], where);
        }
    }
    #endregion

    #region PAYWALL
    /// <summary>
    /// Returns at once when the platform manager reports the FullGame DLC as purchased or
    /// testGameWithoutPaywall is set; otherwise it asks GameLevelController to fade to the paywall.
    /// StartEvents removes the event either way unless repeatEvent is set.
    /// </summary>
    void StartPayWallEvent(Story.Event _event)
    {
        if(TelteVel.GamingPlatformManager.InAppPurchases.IsDlcPurchased("FullGame") || testGameWithoutPaywall)
        {
            return;
        }

        Debug.LogError("PayWall Event Start");
        GameLevelController.Instance.PayWallForceFade();


    }
    #endregion

    #region RATEGAME
    /// <summary>
    /// Shows the rating pop-up at most once per event name: a PlayerPrefs key equal to the event's
    /// name is set to 1 on the first show. A stored BCRated of 1 or 0 suppresses it for good.
    /// REMIND leaves BCRated unset, so a rate event with another name can show it again.
    /// </summary>
    private void StartRateGameEvent(Story.Event _event)
    {

        int n = PlayerPrefs.GetInt(_event.name, -1);
        int score = PlayerPrefs.GetInt("BCRated", -1);

        if (score == 1)
        {
            Debug.Log("StoryManager.StartRateGameEvent Game rated");
            return;
        }
        else if (score == 0)
        {
            Debug.Log("StoryManager.StartRateGameEvent Dont rate game");
            return;
        }

        if (n == -1)
        {
            //first time that day
            Debug.Log("StoryManager.StartRateGameEvent First occurance of rategame pop up day " + _event.name);
            PlayerPrefs.SetInt(_event.name, 1);
            this.RateGame();

        }
        else
        {
            Debug.Log("StoryManager.StartRateGameEvent Another occurance of rategame pop up day " + _event.name);
            //another occurance that day
            return;
        }

    }

    /// <summary>
    /// Pauses the game, strips the font and size tags from each localized string so that the dialog
    /// text has no markup, and opens the Android rate pop-up; OnRatePopUpClose undoes the pause.
    /// </summary>
    public void RateGame()
    {
        Game.Instance.SetPause(true, false);

        //for now, we'll just use those - in future we may swap them with new ones
        string headerText = Strings.GetCodeString("RATE_US").Replace("<font=russian>", string.Empty).Replace("<font=ko>", string.Empty).Replace("<size=12>", string.Empty).Replace("<size=10>", string.Empty).Replace("<font=cn>", string.Empty).Replace("<font=ja>", string.Empty).Replace("<font=ja>", string.Empty);
        string mainText = Strings.GetCodeString("RATE_APP_TEXT").Replace("<font=russian>", string.Empty).Replace("<font=ko>", string.Empty).Replace("<size=12>", string.Empty).Replace("<size=10>", string.Empty).Replace("<font=cn>", string.Empty).Replace("<font=ja>", string.Empty).Replace("<font=ja>", string.Empty);
        string buttonText = Strings.GetCodeString("RATE_APP_TEXT").Replace("<font=russian>", string.Empty).Replace("<font=ko>", string.Empty).Replace("<size=12>", string.Empty).Replace("<size=10>", string.Empty).Replace("<font=cn>", string.Empty).Replace("<font=ja>", string.Empty).Replace("<font=ja>", string.Empty);
        string declineText = Strings.GetCodeString("LATER_TEXT").Replace("<font=russian>", string.Empty).Replace("<font=ko>", string.Empty).Replace("<size=12>", string.Empty).Replace("<size=10>", string.Empty).Replace("<font=cn>", string.Empty).Replace("<font=ja>", string.Empty).Replace("<font=ja>", string.Empty);
        string cancelineText = Strings.GetCodeString("NO_THANKS_TEXT").Replace("<font=russian>", string.Empty).Replace("<font=ko>", string.Empty).Replace("<size=12>", string.Empty).Replace("<size=10>", string.Empty).Replace("<font=cn>", string.Empty).Replace("<font=ja>", string.Empty).Replace("<font=ja>", string.Empty);

        AndroidRateUsPopUp popUp = AndroidRateUsPopUp.Create(mainText, headerText, BeatCopRateUrl, buttonText, declineText, cancelineText);
        popUp.ActionComplete += OnRatePopUpClose;
    }

    /// <summary>
    /// RATED stores 1 and DECLINED stores 0 under BCRated, which StartRateGameEvent checks; REMIND
    /// stores nothing. The pause is lifted for every result, including any that has no case.
    /// </summary>
    private void OnRatePopUpClose(AndroidDialogResult result)
    {
        switch (result)
        {
            case AndroidDialogResult.RATED:
                PlayerPrefs.SetInt("BCRated", 1);
                Debug.Log("RATED button pressed");
                break;
            case AndroidDialogResult.REMIND:
                Debug.Log("REMIND button pressed");
                break;
            case AndroidDialogResult.DECLINED:
                PlayerPrefs.SetInt("BCRated", 0);
                Debug.Log("DECLINED button pressed");
                break;
        }
        Game.Instance.SetPause(false, false);
    }
    #endregion
    /// <summary>
    /// Remove NPC from scene with specific name. 
    /// Condition: NPC must be linked to an event.
    /// </summary>
    public void RemoveNPC(string name)
    {
        // Only the first active NPC-type event whose component object has this name is changed:
        // its action becomes npc_spawn_wait_stay and the StoryNPC gets ForcedBreak, which it is
        // left to act on. Further events whose objects share the name are untouched.
        for (int i = 0; i < activeEvents.Count; ++i)
        {
            Story.Event ev = activeEvents[i];
            if (ev.component != null)
            {
                if (ev.component.gameObject.name == name && ev.type == Story.EventTypes.NPC)
                {
                    StoryNPC npc = (StoryNPC)ev.component;
                    ev.action = "npc_spawn_wait_stay";
                    npc.ForcedBreak = true;
                    Debug.Log("[Story Manager] NPC forced break: " + name);
                    break;

                }
            }
        }
    }
    
    /// <summary>
    /// Runs every 0.2 s while enabled. Finished events are retired before new ones start, so
    /// reusable and radioInUse are current for this scan. New events are scanned when the integer
    /// game time has moved since the last scan, or on every call while time is paused. The chat
    /// cooldown drops by 0.2 on every call.
    /// </summary>
    public void CallUpdate()
    {
        if (!Globals.ProcessingEnabled)
        {
            return;
        }
        Notebook.AutoDone();
        RemoveEvents();
        int now = Game.CurrentGameTime();
        if (now != time || Game.Instance.TimePaused)
        {
            StartEvents();
            time = now;
        }
        this.chatCooldown = Mathf.Max(0, this.chatCooldown - 0.2f);
    }
    /// <summary>
    /// Walks activeEvents backwards so RemoveAt keeps the unvisited indexes valid. A Finished NPC
    /// whose event is reusable is told to Stay and parked in reusable, and OnReusableChanged is
    /// raised. Otherwise radio and comment events free the radio, car events release the squad car
    /// and pay rewards, trigger events pay rewards and destroy their object, pooled people are
    /// despawned, and then done rewards are paid. Either way the event's number is added to
    /// doneEvents.
    /// </summary>
    private void RemoveEvents()
    {
        Story.Event _event;
        StoryNPC npc;
        for (int i = activeEvents.Count - 1; i >= 0; --i)
        {
            _event = activeEvents[i];
            npc = (StoryNPC)_event.component;
            if(npc == null)
            {
                Debug.Log("===---" + _event.name);
            }
            if (npc.Finished == StoryNPC.Result.Finished)
            {
                if (Story.NPCIsReusable(_event))
                {
                    Debug.Log("[Story Manager] Storing for reuse: " + npc.gameObject.name);
                    npc.Stay();
                    reusable.Add(npc.gameObject);
                    OnReusableChanged(reusable);
                }
                else
                {
                    Debug.LogFormat("[Story Manager] Removing NPC: {0} for event: {1}", npc.gameObject.name, npc.AttachedEvent.name);
                    if (npc.AttachedEvent.type == Story.EventTypes.Radio || npc.AttachedEvent.type == Story.EventTypes.Comment)
                    {
                        radioInUse = false;
                    }
                    else if (npc.AttachedEvent.type == Story.EventTypes.Car)
                    {
                        trafficManager.ReleaseSquadCar();
                        Globals.Rewards(npc.AttachedEvent.rewards);
                    }
                    else if (npc.AttachedEvent.type == Story.EventTypes.Trigger)
                    {
                        Globals.Rewards(npc.AttachedEvent.rewards);
                        GameObject.Destroy(npc.gameObject);
                    }
                    else if (PathologicalGames.PoolManager.Pools["People"].IsSpawned(npc.transform))
                    {
                        PathologicalGames.PoolManager.Pools["People"].Despawn(npc.transform);
                    }
                    Globals.Rewards(npc.AttachedEvent.done);
                }
                InGameSaveManager.doneEvents.Add(activeEvents[i].no);
                activeEvents.RemoveAt(i);
            }
        }
    }
    /// <summary>
    /// Checks if event failed
    /// </summary>
    /// <param name="_event">Event</param>
    /// <returns>True if event failed</returns>
    private bool EventFailed(Story.Event _event)
    {
        // An empty conditionsFail list short-circuits to false before CheckConditions is called.
        return _event.conditionsFail.Count > 0 && Globals.CheckConditions(_event.conditionsFail);
    }
    /// <summary>
    /// Index where the next scan starts, moving toward 0; a value below 0 wraps to the last event.
    /// </summary>
    int eventPointer = 0;
    /// <summary>
    /// Event count at the last slice-size calculation; a different count triggers a new
    /// calculation.
    /// </summary>
    int lastEventCount = 0;
    /// <summary>
    /// Slice size: half the events, rounded up, so 7 events give 4.
    /// </summary>
    int currentPartCount = 0;
    /// <summary>
    /// Starts events
    /// </summary>
    private void StartEvents()
    {
        // The first call starts car events whose conditions pass, ahead of every other event, and
        // removes them from the list. Then, if tryToLoad is set, it restores in order the saved
        // fire, timers, wanted NPC, reusable NPCs, active NPC events, walkers, wait events and
        // event cars. Every call then scans one slice of the list backwards, starting what may
        // start.
        if (firstRun)
        {
            // Start all car events
            for (int i = events.Count - 1; i >= 0; --i)
            {
                Story.Event _event = events[i];
                if (_event.type == Story.EventTypes.Car && CanStartEvent(_event))
                {
                    Debug.Log("[Story Manager] Hard execute car event first");
                    if (!InGameSaveManager.doneEvents.Contains(_event.no))
                    {
                        InGameSaveManager.doneEvents.Add(_event.no);
                        StartCarEvent(_event);
                    }
                    events.RemoveAt(i);
                }
            }
            Debug.Log("===---===Proboje wczytac rzeczy z save'a");
            if (InGameSaveManager.tryToLoad == true)
            {
                Debug.Log("===---===DONE");

                //fire
                if (InGameSaveManager.DataToSave.FireStructur.storyEvent != null)
                {
                    // Only building fires are restored from the save; other fire types are only
                    // logged.
                    if (InGameSaveManager.DataToSave.FireStructur.type == Fire.Firetype.Building)
                    {
                        StartFireEventFromSave(InGameSaveManager.GetStoryEvent(InGameSaveManager.DataToSave.FireStructur.storyEvent));
                    }
                    else Debug.LogError("Nie obsluguje");
                }
                //timers
                if (InGameSaveManager.GetTimerEventFromLoad() != null)
                {
                    // Saved timer events and saved times are paired by position, so the two lists
                    // from the save must have the same length.
                    for (int i = 0; i < InGameSaveManager.GetTimerEventFromLoad().Count; i++)
                    {
                        StartTimerNPC(InGameSaveManager.GetTimerEventFromLoad()[i], InGameSaveManager.GetTimerTimeFromLoad()[i]);
                    }
                }
                //wanted
                if (InGameSaveManager.DataToSave.Wanted.IsActive)
                {
                    var newWanted = InGameSaveManager.DataToSave.Wanted;
                    if (newWanted.attachedEvent.type == Story.EventTypes.Wanted)
                    {
                        if (newWanted.attachedEvent.day == 0 || newWanted.attachedEvent.day == Globals.CurrentDay)
                        {
                            StartWantedEvent(InGameSaveManager.GetStoryEvent(newWanted.attachedEvent));
                            WantedNPC.Instance.gameObject.transform.position = newWanted.position;
                            WantedNPC.IsActive = newWanted.IsActive;
                            WantedNPC.IsReported = newWanted.IsReported;
                            WantedNPC.Instance.IN = newWanted.isNoticed;
                            WantedNPC.Instance.SD = newWanted.stayDuration;
                            WantedNPC.Instance.WantedState = newWanted.currentState;
                            if (WantedNPC.IsReported)
                            {
                                WantedNPC.Instance.SetIcon(WantedNPC.WantedIcon.Green);
                                WantedNPC.Instance.CancelInvoke("CheckReportRange");
                            }
                        }
                    }
                }
                //reusable
                if (InGameSaveManager.DataToSave.RE != null)
                {
                    foreach (NPCEventToSave item in InGameSaveManager.DataToSave.RE)
                    {
                        if (item.ETS.type == Story.EventTypes.NPC)
                        {
                            if (item.ETS.day == 0 || item.ETS.day == Globals.CurrentDay)
                            {
                                // The record's position in RE is passed as index, so the rebuild
                                // reads that record's actor and saved state.
                                StartNPCEventFromReusable(InGameSaveManager.GetStoryEvent(item.ETS), InGameSaveManager.DataToSave.RE.IndexOf(item));
                            }
                            else
                            {
                                Debug.LogError(item.ETS.day + " " + Globals.CurrentDay);
                            }
                        }
                        else Debug.Log("<color=\"red\">[FORCEEVENT] tego reusable eventu nie obslugujesz" + item.ETS.type + "</color>");
                    }
                }
                //activeEvents

                if (InGameSaveManager.DataToSave.AE != null)
                {

                    foreach (NPCEventToSave item in InGameSaveManager.DataToSave.AE)
                    {
                        if (item.ETS.type == Story.EventTypes.NPC)
                        {
                            if (item.ETS.day == 0 || item.ETS.day == Globals.CurrentDay)
                            {
                                // Same day rule as reusable records, but a record from another day
                                // is skipped without a log.
                                StartNPCEvent(InGameSaveManager.GetStoryEvent(item.ETS), InGameSaveManager.DataToSave.AE.IndexOf(item));
                            }
                        }
                        else Debug.Log("<color=\"red\">[FORCEEVENT] tego eventu nie obslugujesz" + item.ETS.type + "</color>");
                    }
                }
                //walkers
                LoadWalkerEvents();
                //wait npc
                LoadWaitNPCEvents();
                InGameSaveManager.LoadSpecificEventCars(InGameSaveManager.DataToSave.SEC);
            }
            else
            {
                Debug.Log("===---===NOPE");
            }
            firstRun = false;
            eventPointer = events.Count-1;
        }
        // Recomputed only when the count differs from the last calculation, because events are
        // removed during scans.
        if (lastEventCount != events.Count)
        {
            currentPartCount = Mathf.CeilToInt(events.Count / 2f);
            lastEventCount = events.Count;
        }
        // Round-robin scan over the event list, walking backwards from eventPointer. When the
        // pointer goes below 0, it wraps to the last index. This assignment also resets
        // eventPointer itself.
        int newEventPointer = (eventPointer < 0) ? eventPointer = (events.Count-1) : eventPointer;
        int start = newEventPointer;
        // end is clamped to 0, and the loop includes both start and end, so an unclamped slice
        // covers currentPartCount + 1 events. With 10 events and a part size of 5, the first scan
        // covers 9 to 4, the next 3 to 0, and then the pointer wraps to 9.
        int end = (start - currentPartCount <= 0) ? 0 : start - currentPartCount;
        // The next call resumes just below this slice; a value of -1 triggers the wrap.
        eventPointer = end - 1;
        for (int i = start; i >= end; i--)
        {
            bool removed = false;
            Story.Event _event = events[i]; // Events order is important here either for failing conditions or rewards, penalties
            if (_event.name == "r_13_posters2_done" || _event.name == "r_13_posters1_done")
            {
                Debug.LogError(_event.name);
            }
            // An event whose number is already done is removed and the break ends this scan at
            // once; the slice's lower events wait until the pointer comes back to them.
            // r_15_wanted is the exception and carries on through the checks below.
            if (InGameSaveManager.doneEvents.Contains(_event.no))
            {
                if(_event.name != "r_15_wanted")
                {
                    events.RemoveAt(i);
                    removed = true;
                    break;
                }
            }
            
            // Failed Wwise, Radio, Comment, Rewards and Chat events are dropped. Failed events of
            // other types stay in the list and can still start below.
            if (EventFailed(_event))
            {
                switch (_event.type)
                {
                    case Story.EventTypes.Wwise:
                    case Story.EventTypes.Radio:
                    case Story.EventTypes.Comment:
                    case Story.EventTypes.Rewards:
                    case Story.EventTypes.Chat:
                        {
                            Debug.LogFormat("[Story Manager] Removing event: {0} because of fail condition", _event.name);
                            events.RemoveAt(i);
                            removed = true;
                            break;
                        }
                }
            }
            // Called for every event that reaches this point, whether or not it starts.
            InGameSaveManager.ForceSave(_event);
            // removed blocks starting an event just taken out of the list, since index i no longer
            // refers to it.
            if ((CanStartEvent(_event)) && !removed)
            {
                switch (_event.type)
                {

                    case Story.EventTypes.Wwise:
                        {
                            StartWwise(_event);
                            if (!repeatEvent) events.RemoveAt(i);
                            break;
                        }
                    case Story.EventTypes.RTC:
                        {
                            StartRTC(_event);
                            if (!repeatEvent) events.RemoveAt(i);
                            break;
                        }
                    case Story.EventTypes.NPC:
                        {
                            StartNPCEvent(_event);
                            if (!repeatEvent) events.RemoveAt(i);
                            else
                            {
                                Debug.LogError(_event.name);
                            }
                            break;
                        }
                    case Story.EventTypes.Guide:
                        {
                            StartGuideEvent(_event);
                            if (!repeatEvent) events.RemoveAt(i);
                            break;
                        }
                    case Story.EventTypes.Chat:
                        {
                            // A Chat event stays in the list until StartChat reports that its chat
                            // count is used up or its fail condition is met.
                            if (game.PC.CanTalk && StartChat(_event))
                            {
                                if (!repeatEvent) events.RemoveAt(i);
                            }
                            break;
                        }
                    case Story.EventTypes.Comment:
                        {
                            // Comment and Radio events wait while the radio is busy or
                            // game.PC.CanTalk is false, and are retried on later scans.
                            if (!radioInUse && game.PC.CanTalk)
                            {
                                StartRadioEvent(_event);
                                if (!repeatEvent) events.RemoveAt(i);
                            }
                            break;
                        }
                    case Story.EventTypes.Radio:
                        {
                            if (!radioInUse && game.PC.CanTalk)
                            {
                                StartRadioEvent(_event);
                                if (!repeatEvent) events.RemoveAt(i);
                            }
                            break;
                        }
                    case Story.EventTypes.Rewards:
                        {
                            Debug.Log("[Story Manager] Rewards event: " + _event.name);
                            // Rewards events are marked done at once, because no component follows
                            // them.
                            Globals.Rewards(_event.rewards);
                            InGameSaveManager.doneEvents.Add(_event.no);
                            if (!repeatEvent) events.RemoveAt(i);
                            break;
                        }
                    case Story.EventTypes.Check:
                        {
                            // CanStartEvent lets Check events through whatever their conditions,
                            // so the conditions are tested again here: a pass pays rewards and a
                            // fail pays penalties.
                            if (Globals.CheckConditions(_event.conditionsStart))
                            {
                                Debug.LogFormat("[Story Manager] Check event: {0} passed", _event.name);
                                Globals.Rewards(_event.rewards);
                            }
                            else
                            {
                                Debug.LogFormat("[Story Manager] Check event: {0} failed", _event.name);
                                Globals.Rewards(_event.penalties);
                            }

                            if (!repeatEvent) events.RemoveAt(i);
                            break;
                        }
                    case Story.EventTypes.Trigger:
                        {
                            StartTriggerEvent(_event);
                            if (!repeatEvent) events.RemoveAt(i);
                            break;
                        }
                    case Story.EventTypes.Tagger:
                        {
                            StartTaggerEvent(_event);
                            if (!repeatEvent) events.RemoveAt(i);
                            break;
                        }
                    case Story.EventTypes.Preacher:
                        {
                            StartPreacherEvent(_event);
                            if (!repeatEvent) events.RemoveAt(i);
                            break;
                        }
                    case Story.EventTypes.Walker:
                        {
                            StartWalkerEvent(_event);
                            if (!repeatEvent) events.RemoveAt(i);
                            break;
                        }
                    case Story.EventTypes.Shoplifter:
                        {
                            // The three thief-type events wait, like radio events, for a free
                            // radio and for game.PC.CanTalk.
                            if (!radioInUse && game.PC.CanTalk)
                            {
                                StartShoplifterEvent(_event);
                                if (!repeatEvent) events.RemoveAt(i);
                            }
                            break;
                        }
                    case Story.EventTypes.RadioThief:
                        {
                            if (!radioInUse && game.PC.CanTalk)
                            {
                                StartRadioThiefEvent(_event);
                                if (!repeatEvent) events.RemoveAt(i);
                            }
                            break;
                        }
                    case Story.EventTypes.CarThief:
                        {
                            if (!radioInUse && game.PC.CanTalk)
                            {
                                StartCarThiefEvent(_event);
                                if (!repeatEvent) events.RemoveAt(i);
                            }
                            break;
                        }
                    case Story.EventTypes.Car:
                        {
                            // Cars that did not start in the first-run pass wait only for
                            // game.PC.CanTalk.
                            if (game.PC.CanTalk)
                            {
                                StartCarEvent(_event);
                                if (!repeatEvent) events.RemoveAt(i);
                            }
                            break;
                        }
                    case Story.EventTypes.Skip:
                        {
                            StartSkipTime(_event);
                            if (!repeatEvent) events.RemoveAt(i);
                            break;
                        }
                    case Story.EventTypes.Clearparking:
                        {
                            StartClearParkingEvent(_event);
                            if (!repeatEvent) events.RemoveAt(i);
                            break;
                        }
                    case Story.EventTypes.Robbery:
                        {
                            StartRobberyEvent(_event);
                            if (!repeatEvent) events.RemoveAt(i);
                            break;
                        }
                    case Story.EventTypes.Wanted:
                        {
                            StartWantedEvent(_event);
                            if (!repeatEvent) events.RemoveAt(i);
                            break;
                        }
                    case Story.EventTypes.Wait:
                        {
                            StartWaitNPC(_event);
                            if (!repeatEvent) events.RemoveAt(i);
                            break;
                        }
                    case Story.EventTypes.Timer:
                        {
                            StartTimerNPC(_event);
                            if (!repeatEvent) events.RemoveAt(i);
                            break;
                        }
                    case Story.EventTypes.Find:
                        {
                            StartFindEvent(_event);
                            if (!repeatEvent) events.RemoveAt(i);
                            break;
                        }
                    case Story.EventTypes.Attraction:
                        {
                            StartAttractionEvent(_event);
                            if (!repeatEvent) events.RemoveAt(i);
                            break;
                        }
                    case Story.EventTypes.Fire:
                        {
                            StartFireEvent(_event);
                            if (!repeatEvent) events.RemoveAt(i);
                            break;
                        }
                    case Story.EventTypes.Hitman:
                        {
                            StartHitmanEvent(_event);
                            if (!repeatEvent) events.RemoveAt(i);
                            break;
                        }
                    case Story.EventTypes.Paywall:
                        {
                            StartPayWallEvent(_event);
                            if (!repeatEvent) events.RemoveAt(i);
                            break;
                        }
                    case Story.EventTypes.RateGame:
                        {
                            StartRateGameEvent(_event);
                            if (!repeatEvent) events.RemoveAt(i);
                            break;
                        }
                    case Story.EventTypes.Random:
                        {
                            // aux[0] is a threshold capped at 100, and the capped value is written
                            // back into the event. The roll pays rewards when it is at most the
                            // threshold: with aux[0] = 30, a roll of 25 pays rewards and a roll of
                            // 31 pays penalties.
                            int rnd = Globals.Random();
                            if (_event.aux[0] > 100)
                            {
                                _event.aux[0] = 100;
                            }
                            Debug.LogFormat("[Story Manager] Random event: {0} random: {1} threshold: {2}", _event.name, rnd, _event.aux[0]);
                            if (rnd <= _event.aux[0])
                            {
                                Globals.Rewards(_event.rewards);
                            }
                            else
                            {
                                Globals.Penalties(_event.penalties);
                            }
                            if (!repeatEvent) events.RemoveAt(i);
                            break;
                        }

                    // Types with no case here stay in the list and are checked again on later
                    // scans.
                    default:
                        break;
                }
                // An event that its case removed from the list is recorded in doneEvents once;
                // with repeatEvent set it stays in the list and is not recorded.
                if (!events.Contains(_event))
                {
                    if (!InGameSaveManager.doneEvents.Contains(_event.no))
                    {
                        InGameSaveManager.doneEvents.Add(_event.no);
                    }
                }


            }
            repeatEvent = false;
        }
        // After each scan, a chat opened by StartChat is stopped once its person is farther than
        // MAX_CHAT_RANGE.
        if (closestPersonToPlayer != null && Vector3.Distance(closestPersonToPlayer.position, Game.PlayerTransform.position) > MAX_CHAT_RANGE)
        {
            Conversations.Instance.ChatStop();
            closestPersonToPlayer = null;
        }
    }
    /// <summary>
    /// Stops every coroutine on this component, including RTC timeouts that are still waiting, and
    /// cancels the repeating CallUpdate.
    /// </summary>
    public void DisableUpdate()
    {
        StopAllCoroutines();
        CancelInvoke("CallUpdate");
    }

    /// <summary>
    /// The first CallUpdate comes after 0.1 s and then one every 0.2 s; the cooldown step in
    /// CallUpdate uses the same 0.2.
    /// </summary>
    public void EnableUpdate()
    {
        InvokeRepeating("CallUpdate", 0.1f, 0.2f);
    }

    /// <summary>
    /// Enabling and disabling the component starts and stops the update loop through these two
    /// handlers.
    /// </summary>
    void OnEnable()
    {
        EnableUpdate();
    }

    void OnDisable()
    {
        DisableUpdate();
    }
}
