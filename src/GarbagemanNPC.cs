/*
 * Walks a garbage collector between a dump truck and the current container, changing state by
 * assigning currentState or calling ChangeState. After TrafficManager lets it cross the street, it
 * marks the container busy, walks there by behavior tree, takes a bag, walks to the start of the
 * truck's throw path, and waits to cross again. It then walks the throw path and throws, looping
 * back for another bag while the container still shows bags, or otherwise walking the leave path.
 * Hide hands the truck back to choosing its next dump and returns the collector to the People
 * pool.
 */
using System.Collections.Generic;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using PathologicalGames;
using Prime31.StateKitLite;
using UnityEngine;

public class GarbagemanNPC : StateKitLite<GarbagemanNPCState>
{
	public GameObject bag;

	private BehaviorTree tree;

	private PolyNavAgent agent;

	private Dictionary<string, ExternalBehaviorTree> trees;

	[HideInInspector]
	public Car dumptruckCar;

	private AutoAnimate autoAnimate;

	/// <summary>
	/// Set from outside through SetPause; while true, ReturnToCar holds the collector even after
	/// its tree finishes.
	/// </summary>
	private bool isPaused = false;

    protected override void Awake()
    {
		base.Awake();
		this.initialState = GarbagemanNPCState.Inactive;
		this.agent = base.GetComponent<PolyNavAgent>();
		this.tree = base.GetComponent<BehaviorTree>();
		this.autoAnimate = base.GetComponent<AutoAnimate>();
	}

	private void OnEnable()
    {
		if (Game.Instance != null)
        {
			this.trees = Game.Instance.trees.trees;
		}
	}

	public void ChangeState(GarbagemanNPCState state)
    {
		this.currentState = state;
	}

	public void SetPause(bool value)
    {
		this.isPaused = value;
	}

	/// <summary>
	/// Puts the collector on the Lane1_5 layer and hides the carried bag while it waits to cross.
	/// </summary>
	private void WaitForEmptyStreetApproach_Enter()
    {
		SwitchLayer.Layer(this.gameObject, "Lane1_5");
		this.bag.SetActive(false);
	}

	private void WaitForEmptyStreetApproach_Tick()
    {
		if (TrafficManager.Instance.CanGarbagemanCrossStreet(this.transform.position))
		{
			this.currentState = GarbagemanNPCState.Approach;
		}
	}

	private void WaitForEmptyStreetReturn_Tick()
    {
		if (TrafficManager.Instance.CanGarbagemanCrossStreet(this.transform.position))
        {
			this.currentState = GarbagemanNPCState.PrepareThrow;
		}
	}

	private void Approach_Enter()
    {
		GarbageManager.Instance.currentContainer.isBusy = true;
		this.agent.enabled = true;
		this.tree.enabled = true;
		SWS.PathManager path = this.dumptruckCar.garbagemanApproach;
		this.transform.position = path.waypoints[0].position;
		this.tree.ExternalBehavior = this.trees["garbageman_approach"];
		this.tree.GetVariable("path").SetValue(path);
		this.tree.GetVariable("driver").SetValue(base.gameObject);
		GarbageContainer container = GarbageManager.Instance.currentContainer;
		// Targets a point 10 units below the container rather than the container itself, with z
		// flattened to 0.
		this.tree.GetVariable("destination").SetValue(new Vector3(container.transform.position.x, container.transform.position.y - 10f, 0f));
		this.tree.EnableBehavior();
	}

	private void Approach_Tick()
    {
		if (this.tree.ExecutionStatus != TaskStatus.Running)
        {
			this.ChangeState(GarbagemanNPCState.ReturnWithBag);
		}
	}

	private void ReturnWithBag_Enter()
    {
		// Passes the container's current shown-bag count to HideBag; ThrowBagAnimationEvent later
		// reads shownBagsAmount to decide whether to loop.
		GarbageManager.Instance.currentContainer.HideBag(GarbageManager.Instance.currentContainer.shownBagsAmount);
		this.bag.SetActive(true);
        this.agent.enabled = true;
        this.agent.maxSpeed = 40f;
		// This leg uses the nav agent directly at speed 40 instead of a tree, and
		// ReturnPositionCallback moves the state on; if the destination is rejected, only a
		// warning is logged and the collector stays in ReturnWithBag.
		if (!this.agent.SetDestination(this.dumptruckCar.garbagemanThrow.waypoints[0].transform.position, ReturnPositionCallback))
        {
			Debug.LogWarning("[GarbageManNPC] Destination is invalid");
		}
	}

	/// <summary>
	/// Acts only when the agent reports the point was reached; it then stops AutoAnimate, plays the
	/// animator state stored at index 5 of its name hashes, and waits to cross.
	/// </summary>
	private void ReturnPositionCallback(bool reached)
    {
		if (!reached)
		{
			return;
		}
		this.autoAnimate.enabled = false;
		this.autoAnimate.animator.Play(this.autoAnimate.stateNameHashes[5]);
		this.ChangeState(GarbagemanNPCState.WaitForEmptyStreetReturn);
	}

	private void PrepareThrow_Enter()
    {
		// AutoAnimate was turned off on arrival, so it is turned back on before walking the throw
		// path.
		this.autoAnimate.enabled = true;
		SWS.PathManager path = this.dumptruckCar.garbagemanThrow;
		this.tree.ExternalBehavior = this.trees["garbageman_throw"];
		this.tree.GetVariable("path").SetValue(path);
		this.tree.GetVariable("driver").SetValue(base.gameObject);
		this.tree.EnableBehavior();
	}

	private void PrepareThrow_Tick()
    {
		if (this.tree.ExecutionStatus != TaskStatus.Running)
        {
			this.currentState = GarbagemanNPCState.Throw;
		}
	}

	private void Throw_Enter()
    {
		this.autoAnimate.enabled = false;
		var animator = this.GetComponent<Animator>();
		animator.speed = 1f;
		var actor = this.GetComponent<Actor>();
		actor.PlayAnimation("throw_bag");
		// The throw_bag clip's event; with no clip to play it is sent after the throw.
		Invoke("ThrowBagAnimationEvent", 0.5f);
	}

	/// <summary>
	/// Public so the throw clip or the Invoke in Throw_Enter can call it; the bag count picks the
	/// next state, e.g. 2 bags left sends the collector back for another, 0 sends it to the car.
	/// </summary>
	public void ThrowBagAnimationEvent()
    {
		GarbageManager.Instance.AddLitter(this.dumptruckCar.GetComponent<DumpTruck>().garbagemanSpawn.transform.position);
		this.autoAnimate.enabled = true;

		if (GarbageManager.Instance.currentContainer.shownBagsAmount > 0)
        {
			this.currentState = GarbagemanNPCState.ReturnForNextBag;
		}
		else
        {
			this.currentState = GarbagemanNPCState.ReturnToCar;
		}
	}

	private void ReturnToCar_Enter()
    {
		this.bag.SetActive(false);

		SWS.PathManager path = this.dumptruckCar.garbagemanLeave;
		this.tree.ExternalBehavior = this.trees["garbageman_leave"];
		this.tree.GetVariable("path").SetValue(path);
		this.tree.GetVariable("driver").SetValue(base.gameObject);
		this.tree.EnableBehavior();
	}

	private void ReturnToCar_Tick()
    {
		// Both a finished tree and a cleared pause flag are needed before Hide.
		if (this.tree.ExecutionStatus != TaskStatus.Running && !isPaused)
        {
			this.currentState = GarbagemanNPCState.Hide;
		}
	}

	/// <summary>
	/// Same approach tree as Approach_Enter, but starting from the truck's next-bag path and
	/// without marking the container busy again.
	/// </summary>
	private void ReturnForNextBag_Enter()
    {
		this.bag.SetActive(false);
		this.agent.enabled = true;
		this.tree.enabled = true;
		this.tree.StartWhenEnabled = true;
		SWS.PathManager path = this.dumptruckCar.garbagemanNextBag;
		this.transform.position = path.waypoints[0].position;
		this.tree.ExternalBehavior = this.trees["garbageman_approach"];
		this.tree.GetVariable("path").SetValue(path);
		this.tree.GetVariable("driver").SetValue(base.gameObject);
		GarbageContainer container = GarbageManager.Instance.currentContainer;
		this.tree.GetVariable("destination").SetValue(new Vector3(container.transform.position.x, container.transform.position.y - 10f, 0f));
		this.tree.EnableBehavior();
	}

	private void ReturnForNextBag_Tick()
    {
		if (this.tree.ExecutionStatus != TaskStatus.Running)
        {
			this.ChangeState(GarbagemanNPCState.ReturnWithBag);
		}
	}

	/// <summary>
	/// Tells the truck to choose its next dump and clears its reference to this collector before
	/// despawning into the People pool.
	/// </summary>
	private void Hide_Enter()
    {
		DumpTruck driver = this.dumptruckCar.GetComponent<DumpTruck>();
		driver.ChangeState(DumpTruckState.ChooseNextDump);
        this.ChangeState(GarbagemanNPCState.Inactive);
		driver.garbageManNPC = null;
        PoolManager.Pools["People"].Despawn(this.transform);
	}

    /// <summary>
    /// Runs when the pool despawns this object, stopping the behavior tree before the collector can
    /// be spawned again.
    /// </summary>
    private void OnDespawned()
    {
		this.tree.DisableBehavior();
	}
}
