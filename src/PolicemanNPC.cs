/*
 * Drives a policeman through an arrest as a small state machine. Approach walks him from the
 * police car's approach path toward the player's arrest target. Return walks him back and hands
 * the arrestee over to the car. Hide closes the car, hides him and despawns him. Each walking
 * state gives its route to a behaviour tree taken from the game's shared tree table, and moves on
 * once that tree stops running. policeCar must be set and trees filled before Approach starts.
 */
using System.Collections.Generic;
using static People;
using BehaviorDesigner.Runtime;
using Prime31.StateKitLite;
using SWS;
using UnityEngine;

public class PolicemanNPC : StateKitLite<PolicemanNPCState>
{
	[HideInInspector] public Car policeCar;

	BehaviorTree tree;
	PolyNavAgent agent;
	Dictionary<string, ExternalBehaviorTree> trees;
	Actor actor;

	public PolicemanNPCState CurrentState 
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

	protected override void Awake()
	{
		base.Awake ();
		// Starts idle. Outside code changes state by setting CurrentState, and StateKitLite routes
		// that change to the matching _Enter and _Tick methods.
		initialState = PolicemanNPCState.None;
	  agent = GetComponent <PolyNavAgent>();
	  tree = GetComponent <BehaviorTree>();
	  actor = GetComponent<Actor>();
	}

	void OnEnable()
	{
	  if (Game.Instance != null) {
	      // trees is only filled when a Game instance exists at enable time. The Enter methods
	      // look trees up in it by name.
	      trees = Game.Instance.trees.trees;
	  }
	}

	void Approach_Enter()
	{
	  agent.enabled = true;
	  actor.EnableRenderers(true);
	  tree.enabled = true;
	  tree.StartWhenEnabled = true;
	  var arrestPath = policeCar.arrestApproachPath;
	  // Moves him onto the first waypoint so the walk starts at the car.
	  transform.position = arrestPath.waypoints[0].position;
	  tree.ExternalBehavior = trees["policeman_arrest_begin"];
	  tree.GetVariable("path").SetValue(arrestPath);
	  tree.GetVariable("driver").SetValue(gameObject);
	  var targetPos = Game.Instance.PC.underArrest.transform.position;
	  // Example: a target at (50, 20) gives a destination of (50, 10, 0).
	  tree.GetVariable("destination").SetValue(new Vector3(targetPos.x, targetPos.y-10f, 0f)); //under chasis - no wheel clipping :)
	  tree.EnableBehavior();
	}

	void Approach_Tick()
	{
	  if (tree.ExecutionStatus != BehaviorDesigner.Runtime.Tasks.TaskStatus.Running) 
	  {
	    // Any status other than Running, success or failure, moves on to Return.
	    CurrentState = PolicemanNPCState.Return;
	  }
	}

	void Return_Enter()
	{
	  var returnPath = policeCar.arrestReturnPath;
	  tree.ExternalBehavior = trees["policeman_arrest_return"];
	  tree.GetVariable("path").SetValue(returnPath);
	  tree.GetVariable("driver").SetValue(gameObject);
	  tree.GetVariable("destination").SetValue(returnPath.waypoints[0].position);
	  tree.EnableBehavior();
	  // The return walk is already running at this point. Without an arrestee, only the handover
	  // to the car is skipped.
	  if(Game.Instance.PC.underArrest == null)
	  {
		  Debug.LogWarning("[PolicemanNPC] Arrestee is null");
		  return;
	  }
	  Game.Instance.PC.underArrest.GetComponent<AutoAnimate>().enabled = true;
	  // The arrestee must carry AutoAnimate and an IArrestable. GoToPoliceCar starts its own walk
	  // to this car.
	  Game.Instance.PC.underArrest.GetComponent<IArrestable>().GoToPoliceCar(policeCar);
	}

	void Return_Tick()
	{
	  if (tree.ExecutionStatus != BehaviorDesigner.Runtime.Tasks.TaskStatus.Running) 
	  {
	    CurrentState = PolicemanNPCState.Hide;
	  }
	}

	void OnDestroy()
	{
		if (GetComponent<StoryNPC>() != null){
			GetComponent<StoryNPC>().enabled = true;
		}
	}

	void Hide_Enter()
	{
	  policeCar.OpenCloseAnimation(0.5f);
	  actor.EnableRenderers(false);
	  // Set back to None before the despawn. The car is then switched to its leaving state.
	  CurrentState = PolicemanNPCState.None;
	  policeCar.GetComponent<PoliceCar>().CurrentState = PoliceCarState.ArrestCarLeave;
	  if(GetComponent<StoryNPC>() != null) {
		  GetComponent<StoryNPC>().enabled = true;
	  }
	  // Returns the object to the People pool instead of destroying it, so OnDestroy does not run
	  // on this path. That is why StoryNPC is re-enabled by hand above.
	  PathologicalGames.PoolManager.Pools["People"].Despawn(transform);
	}
}
