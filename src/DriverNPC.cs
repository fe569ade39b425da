/*
 * Runs the driver of a parked car as a state machine built on shared behavior trees. Each walking
 * state assigns a tree and sets its path, driver and destination, and its Tick waits until the
 * tree stops running. Leave walks from the car to an exit or goal and then hides. Return walks
 * back to the car and sits InCar, but switches to Approach and Dispute if the player starts
 * dealing with the slot. Done disposes the person, and OnDespawned resets everything for reuse
 * from the pool.
 */
using BehaviorDesigner.Runtime;
using PathologicalGames;
using Prime31.StateKitLite;
using SWS;
using System;
using System.Collections.Generic;
using UnityEngine;

public class DriverNPC : StateKitLite<DriverNPCState>
{
    [HideInInspector]
    public Car currentCar;

    [HideInInspector]
    public ParkingSlot slot;

    [HideInInspector]
    public bool exitImmediately;

    [HideInInspector]
    public Transform currentDestination;

    BehaviorTree tree;
    Dictionary<string, ExternalBehaviorTree> trees;
    Actor actor;

    public DriverNPCState CurrentState
    { 
        get
        {
            return currentState;
        }
        set
        {
            currentState = value;
        }
    }

    public bool CanBreakApproach { get; set; }

    public PolyNavAgent agent { get; private set; }

    protected override void Awake()
    {
        base.Awake();

        agent = GetComponent<PolyNavAgent>();
        tree = GetComponent<BehaviorTree>();
        actor = GetComponent<Actor>();

        initialState = DriverNPCState.None;
    }

    public void ForceInitialState(DriverNPCState State, bool setOn)
    {
        // enabled is set before the state, so the state machine ticks, or stays off, from the new
        // state onward.
        enabled = setOn;
        CurrentState = State;
    }

    void OnEnable()
    {
        // The shared tree table is fetched on enable, so the component must be enabled before any
        // walking state is entered.
        trees = Game.Instance.trees.trees;
    }

    void Leave_Enter()
    {
        agent.enabled = true;
        tree.enabled = true;
        tree.StartWhenEnabled = true;
        PathManager path = slot.parkedCar.driverPath;
        // The driver is placed at the path's first waypoint, by the car, before the leave tree
        // starts.
        transform.position = path.waypoints[0].position;
        tree.ExternalBehavior = trees["driver_leave"];
        tree.GetVariable("path").SetValue(path);
        tree.GetVariable("driver").SetValue(gameObject);

        // Without a named goal, random exits are drawn until one is accessible; after 51 draws the
        // loop stops and keeps the last exit even if it is locked.
        if (String.IsNullOrEmpty(slot.parkedCar.info.goal))
        {
            int attempts = 0;
            do
            {
                currentDestination = Globals.RandomElement(slot.driverExits);
                attempts++;
                if (attempts > 50)
                {
                    break;
                }
            } while (!IsDestinationAccessible(currentDestination));
        }
        else
        {
            // A named goal is looked up as a spawn point by that name; a missing one is logged.
            currentDestination = SpawnPointsPool.GetSpawn(slot.parkedCar.info.goal);
            if (currentDestination == null)
            {
                Debug.LogError("[DriverNPC] There is no goal destination like: " + slot.parkedCar.info.goal);
            }
        }

        tree.GetVariable("destination").SetValue(currentDestination.position);
        
        tree.EnableBehavior();
        // The car's parking rewards are paid as soon as the driver sets off, not on arrival.
        Globals.Rewards(slot.parkedCar.info.parkRewards);
    }

    bool IsDestinationAccessible(Transform currentDestination)
    {
        // An exit counts as blocked only when an interior with the same name exists and is locked
        // for newcomers; any other name is accessible.
        InteriorNPC interior = InteriorsManager.Instance.GetInterior(currentDestination.name);
        if (interior != null)
        {
            if (interior.isLockedForNewcomers)
            {
                return false;
            }
            else return true;
        }
        return true;
    }

    void Leave_Tick()
    {
        if (tree.ExecutionStatus != BehaviorDesigner.Runtime.Tasks.TaskStatus.Running)
        {
            tree.DisableBehavior();
            currentState = DriverNPCState.Hidden; 
        }
    }

    void Hidden_Enter()
    {
        actor.EnableRenderers(false);
    }

    void Hidden_Exit()
    {
        actor.EnableRenderers(true);
    }

    void Return_Enter()
    {
        enabled = true;
        slot.parkedCar.SetOutline(false);
        slot.parkedCar.isReadyForTicket = false;
        slot.parkedCar.isReadyForTow = false;
        agent.enabled = true;
        tree.enabled = true;
        tree.StartWhenEnabled = true;
        PathManager path = slot.parkedCar.driverPath;
        tree.ExternalBehavior = trees["driver_return"];
        tree.GetVariable("path").SetValue(path);
        tree.GetVariable("driver").SetValue(gameObject);
        tree.GetVariable("destination").SetValue(path.waypoints[path.waypoints.Length - 1].position);
        tree.EnableBehavior();
    }

    void Return_Tick()
    {
        // Player interaction takes priority over the return walk and interrupts it before the tree
        // status is checked.
        if (slot.isInteractingWithPC)
        {
            currentState = DriverNPCState.Approach;
            return;
        }
        if (tree.ExecutionStatus != BehaviorDesigner.Runtime.Tasks.TaskStatus.Running)
        {
            tree.DisableBehavior();
            currentState = DriverNPCState.InCar; 
        }
    }

    void Approach_Enter()
    {
        actor.EnableRenderers(true);
        if (slot.trafficCar != null)
        {
            slot.trafficCar.RemovePassengers();
        }

        // A driver already sitting in the car, for example after a car thief's StealCar, gets out
        // with the door animation.
        if (slot.isDriverInside)
        {
            slot.isDriverInside = false;
            slot.parkedCar.OpenCloseAnimation(0.5f);
        }

        Game.Instance.PC.Other = gameObject;
        agent.enabled = true;
        tree.enabled = true;
        tree.StartWhenEnabled = true;
        tree.ExternalBehavior = trees["driver_approach"];
        // The driver stops 14 units to the right of the slot's goto point.
        Vector3 destination = slot.gotoSlot.position + new Vector3(14, 0, 0);
        tree.GetVariable("destination").SetValue(destination);
        tree.EnableBehavior();
    }

    void Approach_Tick()
    {
        if (tree.ExecutionStatus != BehaviorDesigner.Runtime.Tasks.TaskStatus.Running)
        {
            tree.DisableBehavior();
            currentState = DriverNPCState.Dispute; 
        }
    }

    void Dispute_Enter()
    {
        // The dispute continues only while the player is writing a ticket; otherwise the driver
        // walks straight back to the car.
        if (!Game.Instance.PC.WritingTicket)
        {
            currentState = DriverNPCState.Return; 
        }
    }

    void Dispute_Exit()
    {
    }

    void InCar_Enter()
    {
        actor.EnableRenderers(false);
        // Marks the driver as inside the car, which Approach_Enter later undoes when the driver
        // gets out.
        slot.isDriverInside = true;
        slot.parkedCar.OpenCloseAnimation(0.5f);
    }

    void Done_Enter()
    {
        enabled = false;
        People.DisposePerson(gameObject);
    }

    void OnDespawned()
    {
        // Pool despawn resets position, tree, agent, slot and state so the next spawn starts clean
        // from None.
        transform.position = Vector3.zero;
        tree.enabled = false;
        agent.enabled = false;
        enabled = false;
        slot = null;
        currentState = DriverNPCState.None;
    }
}
