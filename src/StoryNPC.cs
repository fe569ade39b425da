/*
 * Runs an NPC tied to a Story.Event. GetReady either starts an automatic approach or enables the
 * collider and marker and waits for a click. The event name is marked active in Globals. Update
 * watches for a reached trigger or for fail conditions, and ExitConversation or a failure calls
 * MarkDone, which applies rewards or penalties. MarkDone then either keeps the NPC for a repeat or
 * sets ContinueAction and despawns the marker. The Finished property turns these flags and the
 * BehaviorTree status into Running, Finished or Fail. Activate resets the flags for another run.
 */
using System;

using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using PathologicalGames;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(PolyNavAgent))]
[RequireComponent(typeof(BoxCollider2D))]
[RequireComponent(typeof(BehaviorTree))]
public class StoryNPC : InterfaceBase, ITalkable, IClickable, ISelectable
{
    [HideInInspector] public bool IsClickable { get; set; }
    [HideInInspector] public bool ContinueAction { get; set; }
    [HideInInspector] public bool ForcedBreak { get; set; }

    [HideInInspector] public Story.Event AttachedEvent { get; set; }
    [HideInInspector] public bool AutoActivate { get; set; }
    [HideInInspector] public  System.Collections.Generic.List<string> ConditionsActivate { get; set; }
    [HideInInspector] public  System.Collections.Generic.List<string> ConditionsLeave { get; set; }
    [HideInInspector] public  System.Collections.Generic.List<string> ConditionsFail { get; set; }
    [HideInInspector] public Transform marker;
    [HideInInspector] public GameObject slot;
    [HideInInspector] public System.Collections.Generic.List<string> conversations;

    /// <summary>
    /// Checked in order: a forced finish wins; trigger events finish only once the trigger is
    /// reached; other events finish when ContinueAction is set and the tree has stopped running,
    /// and report Fail if the fail conditions hold at that moment.
    /// </summary>
    [HideInInspector]
    public Result Finished
    {
        get
        {
            if (forcedFinish)
            {
                return Result.Finished;
            }

            if (AttachedEvent.type == Story.EventTypes.Trigger)
            {
                if (triggerReached)
                {
                    return Result.Finished;
                }

                return Result.Running;
            }

            // ContinueAction is set only by MarkDone's non-repeating path and is cleared by
            // Activate.
            if (ContinueAction && tree.ExecutionStatus != TaskStatus.Running)
            {
                if (Globals.CheckFailConditions(ConditionsFail))
                {
                    return Result.Fail;
                }

                return Result.Finished;
            }

            return Result.Running;
        }
    }

    public bool ForcedFinish
    {
        get
        {
            return forcedFinish;
        }

        set
        {
            forcedFinish = value;
        }
    }

    public bool IsDuringConversation { get; set; }

    private BoxCollider2D box;
    private PolyNavAgent agent;
    private Actor actor;

    /// <summary>
    /// Set by MarkDone from Story.NPCIsReusable and cleared by Activate; when true, Finished
    /// reports Finished whatever the tree is doing.
    /// </summary>
    private bool forcedFinish;

    [HideInInspector] public BehaviorTree tree;

    [HideInInspector] public Text debugText;

    private bool passive = false;

    public bool wasActivated;
    public bool dontSave;
    public int lastDoneTaskID = -1;

    private bool triggerReached;

    public bool IsSelected { get; set; }


    public GameObject GetActorObject()
    {
        return gameObject;
    }

    /// <summary>
    /// Picks an offset around the NPC in the same way StoryItem does, trying the side the player
    /// stands on first.
    /// </summary>
    public Vector3 GetDestination(PolyNav2D walkmesh)
    {

        Vector3 center = transform.position;
        Vector3 pc = Game.PlayerTransform.position;

        Vector3 destination = center;

        var seq = pc.x >= center.x ? approachRightSequence : approachLeftSequence;

        for (int i = 0; i < seq.Length; i++)
        {
            Vector3 v = approachVectors[seq[i]];

            destination = center + v;

            if (walkmesh.PointIsValid(destination))
            {
                return destination;
            }
        }

        return center;
    }

    /// <summary>
    /// Picks an offset around the player instead, trying the side facing the NPC first. With the
    /// player at x 50 and the NPC at x 80, the right sequence tries (64,y), then (60,y-6), and so
    /// on. If no spot is on the walkmesh, it returns the player's position.
    /// </summary>
    public Vector3 GetDestinationAroundPlayer(PolyNav2D walkmesh)
    {
        Vector3 center = transform.position;
        Vector3 pc = Game.PlayerTransform.position;

        Vector3 destination;

        var seq = pc.x < center.x ? approachRightSequence : approachLeftSequence;

        for (int i = 0; i < seq.Length; i++)
        {
            Vector3 v = approachVectors[seq[i]];

            destination = pc + v;

            if (walkmesh.PointIsValid(destination))
            {
                return destination;
            }
        }

        return pc;
    }

    private void Awake()
    {
        if (Game.Instance == null)
        {
            enabled = false;
        }

        actor = GetComponent<Actor>();

        agent = GetComponent<PolyNavAgent>();

        tree = GetComponent<BehaviorTree>();

        box = GetComponent<BoxCollider2D>();
        // Fallback collider starts disabled, like the click state GetReady expects before enabling
        // it.
        if (box == null)
        {
            box = gameObject.AddComponent<BoxCollider2D>();
            box.enabled = false;
        }
    }

    void OnEnable()
    {
        // Runs on every enable, so each enable adds this NPC to the list again.
        SaveOnGuiDebug.StoryNPCs.Add(this);
    }

    private void OnSpawned()
    {
        agent.enabled = true;
    }

    /// <summary>
    /// Disables movement, the tree and this component; OnSpawned turns only the agent back on.
    /// </summary>
    private void OnDespawned()
    {
        transform.position = Vector3.zero;
        agent.enabled = false;
        tree.enabled = false;
        enabled = false;
    }

    private void OnDestroy()
    {
        if (debugText != null)
        {
            DestroyObject(debugText.gameObject);
        }
    }

    public bool Passive
    {
        get
        {
            return passive;
        }
        set
        {
            passive = value;
        }
    }

    /// <summary>
    /// While passive, Update returns at once, so trigger and fail checks pause too.
    /// </summary>
    public void Stay() // now its used as PAUSE function
    {
        passive = true;
    }

    /// <summary>
    /// Clears every finish-related flag, so Finished reports Running again for a new run.
    /// </summary>
    public void Activate()
    {
        ContinueAction = false;
        passive = false;
        forcedFinish = false;

        ForcedBreak = false;
    }


    public PlayerState GetState()
    {
        return PlayerState.Talk;
    }

    public void Forced()
    {
        Globals.SetActive(AttachedEvent.name);
    }


    /// <summary>
    /// Needs AttachedEvent set first. With AutoActivate the encounter starts immediately; otherwise
    /// the NPC waits for a click with its collider and marker shown.
    /// </summary>
    public void GetReady()
    {
        if (AutoActivate)
        {
            TextEmitter.FlushQueue();
            Game.Instance.PC.Other = gameObject;

            // "auto:range" as the first activate condition makes the NPC walk at its Actor speed
            // to a walkable spot next to the player; otherwise PC is sent to approach the NPC.
            if (ConditionsActivate != null && ConditionsActivate[0] == "auto:range")
            {
                agent.enabled = true;
                Vector2 destination = GetDestinationAroundPlayer(Game.Instance.PC.walkmesh);

                agent.maxSpeed = GetComponent<Actor>().speed;
                agent.SetDestination(destination);

                Game.Instance.PC.ChangeState(PlayerState.Talk);
            }
            
            else 
            {
                Game.Instance.PC.destination = GetDestination(Game.Instance.PC.walkmesh);
                Game.Instance.PC.ApproachTarget = gameObject;
                Game.Instance.PC.IsAutoApproachEnabled = true;
                Game.Instance.PC.ChangeState(PlayerState.Approach);
            }
            
        }
        else
        {
            Debug.LogFormat("[Story NPC] NPC: {0} waiting for interaction", name);
            box.enabled = true;
            IsClickable = true;
            if (marker) marker.gameObject.SetActive(true);
        }

        // Story-marked NPC events are registered in ActiveNPCs and get a single
        // AttractionDispatcher; MarkDone reverses both.
        if (AttachedEvent.type == Story.EventTypes.NPC && AttachedEvent.marker == "marker_story")
        {
            Game.Instance.storyManager.ActiveNPCs.Add(transform);

            if (!gameObject.GetComponent<AttractionDispatcher>())
            {
                gameObject.AddComponent<AttractionDispatcher>();
            }
        }

        Globals.SetActive(AttachedEvent.name);
    }



    /// <summary>
    /// Applies rewards or penalties and clears the active name, but leaves ContinueAction, the
    /// collider and the marker untouched.
    /// </summary>
    public void IdleDone()
    {
        Globals.ClearActive(AttachedEvent.name);

        // Mark the event done
        if (Globals.CheckFailConditions(ConditionsFail))
        {
            Globals.Penalties(AttachedEvent.penalties);
        }
        else
        {
            Globals.Rewards(AttachedEvent.rewards);
        }
    }

    public void MarkDone()
    {
        Globals.ClearActive(AttachedEvent.name);

        // Mark the event done
        if (Globals.CheckFailConditions(ConditionsFail))
        {
            Globals.Penalties(AttachedEvent.penalties);
        }
        else
        {
            Globals.Rewards(AttachedEvent.rewards);
        }

        // Computed before the repeat check, so a reusable event reports Finished even when the
        // action repeats.
        forcedFinish = Story.NPCIsReusable(AttachedEvent);

        if (AttachedEvent.type == Story.EventTypes.NPC && AttachedEvent.marker == "marker_story")
        {
            Game.Instance.storyManager.ActiveNPCs.Remove(transform);

            if (gameObject.GetComponent<AttractionDispatcher>())
            {
                Destroy(gameObject.GetComponent<AttractionDispatcher>());
            }
        }

        // A repeating event whose leave and fail conditions both fail shows the marker again and
        // returns, keeping ContinueAction false and the NPC clickable.
        if (Story.NPCIsRepeating(AttachedEvent) &&
            !Globals.CheckConditions(ConditionsLeave) &&
            !Globals.CheckFailConditions(ConditionsFail)
            )
        {
            if (marker != null)
            {
                marker.gameObject.SetActive(true);
            }

            Debug.LogFormat("[Story NPC] NPC: {0} action repeats", name);
            return;
        }

        // Past this point Finished can report a result once the tree stops.
        ContinueAction = true;

        box.enabled = false;
        IsClickable = false;

        if (marker != null)
        {
            marker.GetComponent<NPCMarker>().OnDespawned();
            PoolManager.Pools["Markers"].Despawn(marker);
            // Clearing the reference stops later calls from despawning the same marker twice.
            marker = null;
        }

        Debug.LogFormat("[Story NPC] Done NPC: {0} for event: {1}", name, AttachedEvent.name);
    }

    private int lastConversation = 999;

    /// <summary>
    /// Exposes the last conversation index so callers can read or restore it.
    /// </summary>
    public int LastConversation
    {
        get
        {
            return lastConversation;
        }
        set
        {
            lastConversation = value;
        }
    }

    /// <summary>
    /// Avoids the same conversation twice in a row, in the same way as StoryItem; a single entry
    /// always returns index 0.
    /// </summary>
    public string GetConversation()
    {
        string conv = null;
        if (AttachedEvent.conversations.Count > 1)
        {
            while (true)
            {
                int temp = UnityEngine.Random.Range(0, AttachedEvent.conversations.Count);
                if (temp != lastConversation)
                {
                    lastConversation = temp;

                    conv = AttachedEvent.conversations[temp];
                    break;
                }
            }
        }
        else
        {
            conv = AttachedEvent.conversations[0];
        }
        return conv;
    }

    /// <summary>
    /// Sets the daily flag for the event, hides the marker and clears CurrentSelectable for the
    /// length of the talk.
    /// </summary>
    public void EnterConversation()
    {
        Globals.SetDailyFlag(AttachedEvent.name);
        IsDuringConversation = true;
        if (marker)
        {
            marker.gameObject.SetActive(false);
        }

        Game.Instance.PC.CurrentSelectable = null;
    }

    /// <summary>
    /// Does nothing without a storyManager; otherwise it starts the chat cooldown before MarkDone.
    /// </summary>
    public void ExitConversation()
    {
        if (Game.Instance.storyManager == null)
        {
            return;
        }

        Game.Instance.storyManager.ChatCooldown();
        IsDuringConversation = false;

        MarkDone();
    }

    public enum Result
    {
        Running,
        Finished,
        Fail,
    }

    /// <summary>
    /// Offsets indexed by the sequences below: 0 and 1 to the left, 2 and 3 to the right, and 4
    /// below.
    /// </summary>
    Vector3[] approachVectors = new[]
                                {
                                    new Vector3(-14, 0, 0),
                                    new Vector3(-10, -6, 0),
                                    new Vector3(14, 0, 0),
                                    new Vector3(10, -6, 0),
                                    new Vector3(-3, -8, 0)
                                };


    int[] approachRightSequence = new[]
                                  {
                                      2, 3, 1, 0, 4
                                  };

    int[] approachLeftSequence = new[]
                                 {
                                     0, 1, 2, 3, 4
                                 };

    public bool TriggerReached
    {
        get
        {
            return triggerReached;
        }
        set
        {
            triggerReached = value;
        }
    }

    void Update()
    {

        if (passive)
        {
            return;
        }

        if (tree == null)
        {
            Debug.LogError("[Story NPC] BT component not present");
            // Debug.Break pauses play in the editor, so a missing tree stops the game at once.
            Debug.Break();
        }

        if (AttachedEvent == null)
        {
            Debug.LogError("[Story NPC] Active story without AttachedEvent: " + name);
            return;
        }

        if (AttachedEvent.type == Story.EventTypes.Trigger && !triggerReached)
        {
            // A trigger event is reached once its actor appears in PC.activeTriggers. It is
            // rewarded exactly once, because triggerReached then sends later frames to the fail
            // branch.
            if (Array.IndexOf(Game.Instance.PC.activeTriggers, AttachedEvent.actor) >= 0)
            {
                triggerReached = true;
                Globals.SetDailyFlag(AttachedEvent.name);
                Globals.ClearActive(AttachedEvent.name);
                Globals.Rewards(AttachedEvent.rewards);
            }
        }

        else if (Globals.CheckFailConditions(ConditionsFail) && !ContinueAction)

        {
            // Until a trigger is reached, this fail check is skipped. When it fires, the fail
            // conditions also block MarkDone's repeat path, so ContinueAction becomes true and
            // this branch does not fire again.
            Debug.LogFormat("[Story NPC] Failed NPC: {0} for event: {1}", name, AttachedEvent.name);
            MarkDone();
        }
    }


    /// <summary>
    /// Highlights the actor only on a change of state, so repeated calls do nothing.
    /// </summary>
    public void Select()
    {
        if (!IsSelected)
        {
            IsSelected = true;
            actor.Highlight();
        }
    }

    public void UnSelect()
    {
        if (IsSelected)
        {
            IsSelected = false;
            actor.UnHighlight();
        }
    }
}
