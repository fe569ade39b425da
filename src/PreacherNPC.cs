/*
 * Runs a preacher NPC for a story event. After Init places it at one of the event's spawns, it
 * walks to a random goal, stays 10 to 15 seconds, then walks again. It leaves when the player
 * comes within the event's aux distance, which also grants rewards, or when the event's fail
 * conditions hold. Two Invoke timers run alongside the state machine: one checks the fail
 * conditions every second, the other makes the preacher chat to a nearby player now and then. On
 * finishing it marks its saved special event, grants the done rewards and disposes the person.
 */
using static People;
using Prime31.StateKitLite;
using System.Collections.Generic;
using UnityEngine;

public class PreacherNPC : StateKitLite<PreacherNPCStates>
{
    private Story.Event attachedEvent;
    private ActorDefinition actorDef;
    private float stayDuration;
    private float distanceToGoAway;
    /// <summary>
    /// The player must be within 400 units for SaySomething to start a chat.
    /// </summary>
    private float minDistanceToChat = 400f;
    public PolyNavAgent agent { get; private set; }

    protected override void Awake()
    {
        base.Awake();
        initialState = PreacherNPCStates.Initialized;
    }

    public void Init(Story.Event attachedEvent, ActorDefinition actorDef)
    {
        agent = GetComponent<PolyNavAgent>();
        agent.enabled = true;
        this.actorDef = actorDef;
        this.attachedEvent = attachedEvent;

        // The event's first aux value is the distance at which the player sends the preacher away.
        // With no aux values it is 0, which turns that check off.
        if (this.attachedEvent.aux.Count != 0)
        {
            distanceToGoAway = this.attachedEvent.aux[0];
        }
        else
        {
            distanceToGoAway = 0f;
        }

        // CheckTimeout repeats every second starting after one second. The first chat comes after
        // 3 to 9 seconds, because Random.Range with ints excludes its maximum.
        InvokeRepeating("CheckTimeout", 1f, 1f);
        Invoke("SaySomething", Random.Range(3, 10));

        GameObject spawn = SpawnPointsPool.GetSpawn(Globals.RandomElement(attachedEvent.spawns)).gameObject;
        transform.position = spawn.transform.position;
        // Setting currentState here runs Walk_Enter at once.
        currentState = PreacherNPCStates.Walk;
    }

    private void SaySomething()
    {
        if (Game.Instance.PC.CanTalk && Game.Instance.PC.GetDistanceToPC(gameObject.transform.position) < minDistanceToChat)
        {
            Game.Instance.conversations.Chat(gameObject, attachedEvent.conversations[UnityEngine.Random.Range(0, attachedEvent.conversations.Count)]);
        }
        // Reschedules itself every 10 to 14 seconds, whether or not it spoke.
        Invoke("SaySomething", Random.Range(10, 15));
    }

    private void Walk_Enter()
    {
        string spawn = attachedEvent.goals[Random.Range(0, attachedEvent.goals.Count)];
        GameObject goal = SpawnPointsPool.GetPreacherSpawn(spawn).gameObject;
        agent.maxSpeed = actorDef.speed;
        // On an invalid destination only a warning is logged and the state remains Walk.
        if (!agent.SetDestination(goal.transform.position, WalkDestinationReached))
        {
            Debug.LogWarning("[PreacherNPC] Destination is invalid");
        }
    }

    private void WalkDestinationReached(bool isReached)
    {
        // Reached or not, the walk ends in Stay.
        currentState = PreacherNPCStates.Stay;
    }

    private void Stay_Enter()
    {
        stayDuration = Random.Range(10f, 15f);
    }

    private void Stay_Tick()
    {
        // A player closer than the aux distance earns the event rewards and sends the preacher to
        // Leave.
        if (distanceToGoAway > 0f &&
            Game.Instance.PC.GetDistanceToPC(this.transform.position) < distanceToGoAway)
        {
            Globals.Rewards(this.attachedEvent.rewards);
            currentState = PreacherNPCStates.Leave;
        }

        // Counts the random stay down each tick; at 0 a new goal is picked. Example: 12 s at 60
        // fps lasts about 720 ticks.
        if (stayDuration > 0f)
        {
            stayDuration -= Time.deltaTime;
            return;
        }

        currentState = PreacherNPCStates.Walk;
    }

    private void CheckTimeout()
    {
        if (Globals.CheckFailConditions(attachedEvent.conditionsFail))
        {
            // Failing sends the preacher away without the player rewards.
            currentState = PreacherNPCStates.Leave;
        }
    }

    private void Leave_Enter()
    {
        GameObject spawn = SpawnPointsPool.GetSpawn(Globals.RandomElement(attachedEvent.despawns)).gameObject;

        agent.maxSpeed = actorDef.speed;
        if (!agent.SetDestination(spawn.transform.position, LeaveDestinationReached))
        {
            Debug.LogWarning("[PreacherNPC] Destination is invalid");
        }

        // Only the chat timer stops here; CheckTimeout keeps repeating.
        CancelInvoke("SaySomething");
    }

    private void LeaveDestinationReached(bool isReached)
    {
        currentState = PreacherNPCStates.Done;
    }

    private void Done_Enter()
    {
        // Finds the saved special event with this event's number and re-adds it with the number
        // raised by 1000, so it no longer matches; event 7 is stored as 1007. PersonEvent is a
        // struct, so the copy is edited and added back. The loop exits right after the collection
        // changes.
        foreach (PersonEvent pEvent in InGameSaveManager.specialEvents)
        {
            if (pEvent._event.no == this.attachedEvent.no)
            {
                PersonEvent correspondingPEvent = pEvent;
                InGameSaveManager.specialEvents.Remove(pEvent);
                correspondingPEvent._event.no += 1000;
                InGameSaveManager.specialEvents.Add(correspondingPEvent);
                break;
            }
        }

        Debug.Log("<color=\"blue\">[PreacherNPC] End of Preacher: " + attachedEvent.name + "</color>");
        Globals.Rewards(this.attachedEvent.done);

        // Disposes the person, then removes only this component.
        People.DisposePerson(gameObject);
        Destroy(this);
    }
}
