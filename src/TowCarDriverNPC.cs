/*
 * Drives a tow-truck driver through behavior trees. Approach runs the "towdriver_approach" tree
 * along the current car's tow path. Return runs "towdriver_return" along the same path, and when
 * that tree stops running the driver goes back to the Actors layer and moves to Done. Leaving
 * Return tells the TowCar to leave half a second later, and Done disables this script and disposes
 * the person. currentCar must be set before Approach is entered; the public CurrentState property
 * lets other code move the driver between states.
 */
using System.Collections.Generic;
using UnityEngine;
using Prime31.StateKitLite;
using BehaviorDesigner.Runtime;
using static People;
using SWS;

public enum TowCarDriverNPCState {
    None,
    Approach,
    WaitForCarAttach,
    Return,
    Done
}

public class TowCarDriverNPC : StateKitLite<TowCarDriverNPCState> {
    public TowCarDriverNPCState CurrentState { get { return currentState; } set { currentState = value; } }
    [HideInInspector]
    public Car currentCar;

    private BehaviorTree tree;
    private PolyNavAgent agent;
    private Dictionary<string, ExternalBehaviorTree> trees;

    protected override void Awake() {
        base.Awake();
        initialState = TowCarDriverNPCState.None;
        agent = GetComponent<PolyNavAgent>();
        tree = GetComponent<BehaviorTree>();
    }

    private void Approach_Enter() {
        trees = Game.Instance.trees.trees;
        agent.enabled = true;
        tree.enabled = true;
        tree.StartWhenEnabled = true;
        PathManager path = currentCar.towPath;
        tree.ExternalBehavior = trees["towdriver_approach"];
        tree.GetVariable("path").SetValue(path);
        tree.GetVariable("driver").SetValue(gameObject);
        // The tree starts once the agent and tree are enabled and the path and driver variables
        // are set.
        tree.EnableBehavior();
    }

    private void Return_Enter() {
        trees = Game.Instance.trees.trees;
        PathManager path = currentCar.towPath;
        tree.ExternalBehavior = trees["towdriver_return"];
        tree.GetVariable("path").SetValue(path);
        tree.GetVariable("driver").SetValue(gameObject);
        tree.EnableBehavior();
    }

    /// <summary>
    /// Treats any non-running status, success or failure, as the end of the return trip.
    /// </summary>
    private void Return_Tick() {
        if (tree.ExecutionStatus != BehaviorDesigner.Runtime.Tasks.TaskStatus.Running) {
            SwitchLayer.Layer(gameObject, "Actors");
            currentState = TowCarDriverNPCState.Done;
        }
    }

    private void Return_Exit() {
        // Delays the TowCar's Leave by 0.5 s after the driver finishes.
        Invoke("ReturnOnComplete", 0.5f);
    }

    private void ReturnOnComplete() {
        // Does nothing if the car reference has been cleared by then.
        if (currentCar != null) {
            currentCar.GetComponent<TowCar>().CurrentState = TowCarState.Leave;
        }
    }

    private void Done_Enter() {
        enabled = false;
        People.DisposePerson(gameObject);
    }
}
