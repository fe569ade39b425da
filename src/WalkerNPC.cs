/*
 * Runs a story walker NPC. It appears at a random spawn point of the event, walks to a random
 * goal, and hides its renderers while staying there for a random time. It then walks to a random
 * despawn point and, on arrival, gives the event rewards and removes itself. A check every second
 * moves it to Leave when the event's fail conditions hold. GetWalkerToSave and the saveInfo
 * argument of Init save and restore its position, state and remaining stay time.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Prime31.StateKitLite;
using static People;

public enum WalkerNPCStates {
    None,
    Initialized,
    Walk,
    Stay,
    Leave,
    Done,
}

public class WalkerNPC : StateKitLite<WalkerNPCStates> {
    public PolyNavAgent agent { get; private set; }

    private Story.Event attachedEvent;
    private ActorDefinition actorDef;

    private float stayDuration;
    private float stayDurationMin;
    private float stayDurationMax;
    private Actor actor;

    protected override void Awake() {
        base.Awake();
        actor = GetComponent<Actor>();
        initialState = WalkerNPCStates.Initialized;
    }

    public void Init(Story.Event attachedEvent, People.ActorDefinition actorDef, WalkerToSave saveInfo = null) {
        agent = GetComponent<PolyNavAgent>();
        agent.enabled = true;
        this.actorDef = actorDef;

        this.attachedEvent = attachedEvent;
        // Only exactly two aux values set a custom stay range; any other count falls back to 10 to
        // 15 seconds in Stay_Enter.
        if (attachedEvent.aux.Count == 2) {
            stayDurationMin = attachedEvent.aux[0];
            stayDurationMax = attachedEvent.aux[1];
        }

        // Starts the fail-condition check, once a second after a one-second delay, for the
        // walker's whole life.
        InvokeRepeating("CheckTimeout", 1, 1);

        GameObject origin = SpawnPointsPool.GetSpawn(Globals.RandomElement(attachedEvent.spawns)).gameObject;

        // A restored walker resumes at its saved position and state instead of walking from a
        // spawn point.
        if (saveInfo != null) {
            stayDuration = saveInfo.stayDuration;
            transform.position = saveInfo.position;
            currentState = saveInfo.state;
        } else {
            transform.position = origin.transform.position;
            currentState = WalkerNPCStates.Walk;
        }
    }

    private void Walk_Enter() {
        GameObject destination = null;

        agent.maxSpeed = actorDef.speed;

        // With no goals the walker skips walking and staying and heads straight for a despawn
        // point.
        if (attachedEvent.goals.Count != 0) {
            destination = SpawnPointsPool.GetSpawn(Globals.RandomElement(attachedEvent.goals)).gameObject;
            if (!agent.SetDestination(destination.transform.position, WalkDestinationReached)) {
                Debug.LogWarning("[WalkerNPC] Destination is invalid");
            }
        } else {
            currentState = WalkerNPCStates.Leave;
        }
    }

    /// <summary>
    /// Ignores whether the goal was actually reached; any path end starts the stay.
    /// </summary>
    private void WalkDestinationReached(bool isReached) {
        currentState = WalkerNPCStates.Stay;
    }

    private void Stay_Enter() {
        // The walker is hidden while it stays; Stay_Exit shows it again whenever Stay ends,
        // including a forced Leave.
        actor.EnableRenderers(false);
        if (attachedEvent.aux.Count == 2) {
            stayDuration = UnityEngine.Random.Range(stayDurationMin, stayDurationMax);
        } else {
            stayDuration = UnityEngine.Random.Range(10f, 15f);
        }

    }

    private void Stay_Tick() {
        if (stayDuration > 0) {
            stayDuration -= Time.deltaTime;
        } else {
            currentState = WalkerNPCStates.Leave;
        }
    }

    private void Stay_Exit() {
        actor.EnableRenderers(true);
    }

    private void CheckTimeout() {
        // A fail condition can cut a walk or stay short and send the walker off.
        if (Globals.CheckFailConditions(attachedEvent.conditionsFail)) {
            currentState = WalkerNPCStates.Leave;
        }
    }

    private void Leave_Enter() {
        GameObject destination = SpawnPointsPool.GetSpawn(Globals.RandomElement(attachedEvent.despawns)).gameObject;

        agent.maxSpeed = actorDef.speed;
        if (!agent.SetDestination(destination.transform.position, LeaveDestinationReached)) {
            Debug.LogWarning("[WalkerNPC] Destination is invalid");
        }
    }

    private void LeaveDestinationReached(bool isReached) {
        currentState = WalkerNPCStates.Done;
    }

    /// <summary>
    /// Gives both the rewards and the done rewards on every exit, including one forced by a fail
    /// condition. DisposePerson handles the GameObject, and only this component is destroyed.
    /// </summary>
    private void Done_Enter() {
        Globals.Rewards(attachedEvent.rewards);
        Globals.Rewards(attachedEvent.done);
        People.DisposePerson(gameObject);
        Game.Instance.storyManager.ActiveWalkersToSave.Remove(this);
        Destroy(this);
    }

    public WalkerToSave GetWalkerToSave() {
        return new WalkerToSave {
            ETS = InGameSaveManager.GetEventToSave(attachedEvent),
            position = transform.position,
            stayDuration = stayDuration,
            state = currentState
        };
    }
}
