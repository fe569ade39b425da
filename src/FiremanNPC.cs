/*
 * Runs one fireman through a fire call as a state machine whose _Enter methods set up each state
 * and whose _Tick methods watch for the condition that ends it. Init stores the truck and type and
 * starts Approach, which walks the type's truck path to a spawn point at the current fire.
 * LookForTarget asks the burning building or person for a target: types 1 and 2 spray it, type 3
 * stands by, and both come back to LookForTarget once it stops burning. With no target left, types
 * 1 and 2 first wait a 4 to 6 second cooldown; then Return walks back and Hide despawns the
 * fireman and tells the truck it is ready to leave.
 */
using System;
using System.Collections.Generic;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using PathologicalGames;
using Prime31.StateKitLite;
using UnityEngine;

public class FiremanNPC : StateKitLite<FiremanNPCState>
{
	public enum FiremanType
	{
		Fireman1,
		Fireman2,
		Fireman3
	}

	[HideInInspector]
	public Car fireTruck;

	public ParticleSystem firehose;

	public SpriteRenderer puddle;

	private ParticleSystemRenderer firehoseRenderer;
	/// <summary>
	/// Public properties so the Go tween in StartWorking_Enter can animate currentXRotation by
	/// name; StartWorking_Tick copies that value onto the hose rotation every frame.
	/// </summary>
	public float currentXRotation { get; set; }

	public float lastXRotation { get; set; }

	private FiremanType type;

	private BehaviorTree tree;

	private PolyNavAgent agent;

	private Dictionary<string, ExternalBehaviorTree> trees;

	private Actor actor;

	private SWS.PathManager path;

	private Transform[] originalWaypoints;

	private GameObject destination;

	private IFireObject target;

	private float firehoseAngle = 0f;

	/// <summary>
	/// Set by the first target, so only the first aim snaps the hose; later aims tween from the
	/// previous rotation.
	/// </summary>
	private bool isInitAngle = false;

	private float stopWorkingCooldown;

	private float puddleAlpha;

    /// <summary>
    /// Limits StartWorking to one puddle per call; Hide_Enter clears it so a pooled fireman can
    /// make one again.
    /// </summary>
    private bool isPuddle;

    protected override void Awake()
    {
		base.Awake();
		this.initialState = FiremanNPCState.Inactive;
		this.agent = base.GetComponent<PolyNavAgent>();
		this.tree = base.GetComponent<BehaviorTree>();
		this.actor = base.GetComponent<Actor>();
	}

	/// <summary>
	/// Caches the shared table of external behavior trees, which Approach_Enter and Return_Enter
	/// index by name, so it must be filled before Init.
	/// </summary>
	private void OnEnable()
    {
		if (Game.Instance != null)
        {
			this.trees = Game.Instance.trees.trees;
		}
	}

	public void Init(FiremanType type, Car fireTruck)
    {
		this.fireTruck = fireTruck;
		this.type = type;
		this.currentState = FiremanNPCState.Approach;
		this.firehoseRenderer = this.firehose.GetComponent<ParticleSystemRenderer>();
		this.firehoseRenderer.sortingLayerName = "Top";
		this.puddleAlpha = 0f;
		this.puddle.gameObject.SetActive(true);
		this.puddle.color = new Color(1f, 1f, 1f, this.puddleAlpha);
		this.stopWorkingCooldown = UnityEngine.Random.Range(4f, 6f);
	}

	private void Approach_Enter()
    {
		this.agent.enabled = true;
		this.actor.EnableRenderers(true);
		this.tree.enabled = true;
		this.tree.StartWhenEnabled = true;
		// The type picks both the truck path and which of the fire's three fireman spawn points is
		// the walk target, index 0, 1 or 2 for a burning person.
		if (this.type == FiremanType.Fireman1)
        {
			this.path = this.fireTruck.firemanPath_1;

			if (Fire.type == Fire.Firetype.Person)
			{
				this.destination = Fire.CurrentFirePerson.GetFiremanSpawn(0);
			}
			else
			{
				this.destination = Fire.CurrentFireBuilding.firemanSpawn1;
			}
		}
		else if (this.type == FiremanType.Fireman2)
		{
			this.path = this.fireTruck.firemanPath_2;

			if (Fire.type == Fire.Firetype.Person)
			{
				this.destination = Fire.CurrentFirePerson.GetFiremanSpawn(1);
			}
			else
			{
				this.destination = Fire.CurrentFireBuilding.firemanSpawn2;
			}
		}
		else
		{
			this.path = this.fireTruck.firemanPath_3;

			if (Fire.type == Fire.Firetype.Person)
			{
				this.destination = Fire.CurrentFirePerson.GetFiremanSpawn(2);
			}
			else
			{
				this.destination = Fire.CurrentFireBuilding.firemanSpawn3;
			}
		}

		// Saved so Return_Enter and Hide_Enter can put this waypoint array back on the path.
		this.originalWaypoints = this.path.waypoints;
		this.transform.position = this.path.waypoints[0].position;
		// The approach tree reads its path, driver and destination variables, so they are all set
		// before EnableBehavior starts it.
		this.tree.ExternalBehavior = this.trees["fireman_approach"];
		this.tree.GetVariable("path").SetValue(this.path);
		this.tree.GetVariable("driver").SetValue(base.gameObject);
		this.tree.GetVariable("destination").SetValue(this.destination.transform.position);
		this.tree.EnableBehavior();
	}

	private void Approach_Tick()
    {
		// Any status other than Running, success or failure alike, counts as arrival.
		if (this.tree.ExecutionStatus != TaskStatus.Running)
        {
			this.currentState = FiremanNPCState.LookForTarget;
		}
	}

    private void Smoke_Enter()
    {
		var animName = "stand_front";
		this.GetComponent<AutoAnimate>().enabled = false;
		var animator = this.GetComponent<Animator>();
		animator.speed = 1f;
		animator.Play(animName, -1, 0);
	}

	private void Smoke_Tick()
    {
		if (!this.target.IsBurning())
        {
			this.currentState = FiremanNPCState.LookForTarget;
		}
	}

	private void LookForTarget_Enter()
    {
		if (Fire.type == Fire.Firetype.Building)
        {
			this.target = Fire.CurrentFireBuilding.GetBurningWindow();
		}
		else
		{
			this.target = Fire.CurrentFirePerson.GetBurningPerson();
		}

		if (type != FiremanType.Fireman3)
        {
			if (this.target == null)
			{
				this.currentState = FiremanNPCState.StopWorking;
			}
			else
			{
				this.currentState = FiremanNPCState.StartWorking;
			}
		}
		else
        {
			if (this.target == null)
		    {
				this.currentState = FiremanNPCState.Return;
		    }
		    else
            {
				this.currentState = FiremanNPCState.Smoke;
		    }
        }
	}

	private void StartWorking_Enter()
    {
		// Launch speed grows with distance to the target, e.g. 160 units gives a start speed of
		// 100.
		float distance = Vector2.Distance(firehose.transform.position, target.GetObject().transform.position);
		this.firehose.startSpeed = distance / 1.6f;
		this.firehoseAngle = LookAtTarget(this.target.GetObject());
		this.firehose.gameObject.SetActive(true);
		// The first target snaps currentXRotation to the aim, so the 4 second tween below has
		// nothing to travel; later targets tween from wherever the previous aim left the hose.
		if (!this.isInitAngle)
        {
			this.currentXRotation = this.firehoseAngle + 270f;
			this.isInitAngle = true;
		}
		Go.to(this, 4f, new GoTweenConfig().floatProp("currentXRotation", this.firehoseAngle + 270f));
		this.target.PutOutFire();
		this.firehose.Play();
        Sounds.PostEvent("Play_FireHose", base.gameObject);
        if (!isPuddle)
        {
			isPuddle = true;
			PuddleManager.Instance.CreatePuddle(this.transform.position, 30f, 5f);
        }
	}

	private void StartWorking_Tick()
    {
		if (!this.target.IsBurning())
        {
			this.currentState = FiremanNPCState.LookForTarget;
		}
		this.firehose.transform.eulerAngles = new Vector3(this.currentXRotation, 90f, 0f);
		this.puddle.color = new Color(1f, 1f, 1f, Mathf.Clamp(this.puddleAlpha + Time.deltaTime * 0.25f, 0f, 1f));
	}

	/// <summary>
	/// Aims at a point 30 units above the target and turns the direction into an angle measured
	/// clockwise from straight up; e.g. a target due right gives a z rotation of 270 and an angle
	/// of 90, playing the right-facing clip, while one straight below gives 180 and the front clip.
	/// AutoAnimate is turned off so the chosen clip is not replaced.
	/// </summary>
	private float LookAtTarget(GameObject target)
    {
		var animName = string.Empty;
		this.GetComponent<AutoAnimate>().enabled = false;
		var posColliderTarget = target.transform.position + new Vector3(0f, 30f, 0f);
		var angle = 360.0f - Quaternion.FromToRotation(Vector3.up, posColliderTarget - this.gameObject.transform.position).eulerAngles.z;
		if (angle >= 135.0f && angle < 225.0f)
		{
			animName = "fireman_extin_front";
		}
		else if (angle >= 45.0f && angle < 135.0f)
		{
			animName = "fireman_extin_right";
		}
		else if (angle >= 315.0f && angle < 360.0f)
		{
			animName = "fireman_extin_back";
		}
		else if (angle >= 0.0f && angle < 45.0f)
		{
			animName = "fireman_extin_back";
		}
		else if (angle >= 225.0f && angle < 315.0f)
		{
			animName = "fireman_extin_left";
		}
		var animator = this.GetComponent<Animator>();
		animator.speed = 1f;
		animator.Play(animName, -1, 0);
		return angle;
	}

	private void StopWorking_Enter()
    {
        Sounds.PostEvent("Stop_FireHose", base.gameObject);
        this.firehose.Stop();
	}

	private void StopWorking_Tick()
    {
		if (this.stopWorkingCooldown > 0f)
        {
			this.stopWorkingCooldown -= Time.deltaTime;
		}
		else
        {
			this.currentState = FiremanNPCState.Return;
		}
	}

	private void Return_Enter()
    {
		this.GetComponent<AutoAnimate>().enabled = true;
		if (this.type == FiremanType.Fireman1)
		{
			this.path = this.fireTruck.firemanPath_1;
		}
		else if (this.type == FiremanType.Fireman2)
		{
			this.path = this.fireTruck.firemanPath_2;
		}
		else
		{
			this.path = this.fireTruck.firemanPath_3;
		}

		// Restores the waypoints saved in Approach_Enter; waypoint index 4 is the walk target, so
		// each truck path needs at least five waypoints.
		this.path.waypoints = this.originalWaypoints;
		this.destination = this.path.waypoints[4].gameObject;
		this.tree.ExternalBehavior = this.trees["fireman_return"];
		this.tree.GetVariable("path").SetValue(this.path);
		this.tree.GetVariable("driver").SetValue(base.gameObject);
		this.tree.GetVariable("destination").SetValue(this.destination.transform.position);
		this.tree.EnableBehavior();
	}

	private void Return_Tick()
    {
		if (this.tree.ExecutionStatus != TaskStatus.Running)
        {
			this.currentState = FiremanNPCState.Hide;
		}
	}

	/// <summary>
	/// Clears the puddle flag and restores the path so a pooled fireman can be spawned again, then
	/// despawns into the People pool and notifies the truck's FireTruck.
	/// </summary>
	private void Hide_Enter()
    {
		this.isPuddle = false;
		this.path.waypoints = this.originalWaypoints;
        Destroy(this);
		PoolManager.Pools["People"].Despawn(this.transform);
		this.fireTruck.GetComponent<FireTruck>().ReadyToLeave();
	}
}
