/*
 * Runs a car thief NPC as a state machine. Init enters Appear, which places the thief at a random
 * spawn and asks CarManager for the nearest slot with a parked car. The callback walks the thief
 * along that car's driver path with the "driver_return" tree; when the tree stops it attacks the
 * car on a timer. From there it steals the car, leaves, or flees. Fleeing registers the thief as
 * arrestable, and the car's own driver chases it. Detention through the IArrestable methods leads
 * to the police car, and every path ends in Done_Enter, which settles penalties or rewards and
 * removes this component.
 */
using BehaviorDesigner.Runtime;
using PathologicalGames;
using Prime31.StateKitLite;
using SWS;
using System.Collections.Generic;
using UnityEngine;

public class CarThiefNPC : StateKitLite<CarThiefNPCStates>, IArrestable
{
    public PolyNavAgent agent { get; private set; }
    public float attackDuration { get; private set; }
    public GameObject arrestableObject { get; set; }
    public int thiefNum { get; set; }

    /// <summary>
    /// If the player is closer than this while the car is under attack, the attack turns into a
    /// flee attempt.
    /// </summary>
    const float FLEE_DISTANCE_MIN = 200;
    /// <summary>
    /// Player distance that decides which way TryChangeFleeDirection sends the thief when the event
    /// has no despawn points.
    /// </summary>
    const float CHANGE_DIR_RANGE = 250;
    Story.Event attachedEvent;
    GameObject destination;
    GameObject chaser;
    ParkingSlot parkedCarSlot;
    float cooldown;
    BoxCollider2D collider2d;
    Car policeCar;
    BehaviorTree tree;
    Dictionary<string, ExternalBehaviorTree> trees;
    bool isDetained;
    GameObject spawn;
    /// <summary>
    /// Actor speed times ACTOR_SPEED_MOD, set in Init; a definition speed of 40 gives 60 while
    /// fleeing.
    /// </summary>
    float maxActorSpeed;
    const float ACTOR_SPEED_MOD = 1.5f;
    PassingNPC chaserPassingNPC;
    /// <summary>
    /// -1 means heading to the "left" spawn, 1 the "right" spawn; it starts at 0, so the first
    /// direction check always picks a side.
    /// </summary>
    short fleeDir;
    /// <summary>
    /// Set once the far-range turn has happened and not cleared in this class, so that turn happens
    /// at most once per thief.
    /// </summary>
    bool isDirChanged;
    private HandcuffsIcon handcuffsIcon;

    protected override void Awake()
    {
        base.Awake();
        initialState = CarThiefNPCStates.Initialized;
    }

    public void Init(Story.Event attachedEvent, People.ActorDefinition actorDef)
    {
        maxActorSpeed = 0;
        maxActorSpeed = actorDef.speed * ACTOR_SPEED_MOD;
        destination = null;
        tree = GetComponent<BehaviorTree>();
        trees = Game.Instance.trees.trees;
        arrestableObject = gameObject;
        agent = GetComponent<PolyNavAgent>();
        collider2d = GetComponent<BoxCollider2D>();
        agent.enabled = true;
        this.attachedEvent = attachedEvent;
        chaser = null;
        // Assigning the state runs Appear_Enter, so every field above must be set before this
        // line.
        currentState = CarThiefNPCStates.Appear;
    }

    void Appear_Enter()
    {
        spawn = SpawnPointsPool.GetRandomSpawn().gameObject;
        transform.position = spawn.transform.position;
        // The car is found asynchronously, so the thief stays in Appear until the callback fires
        // and moves it to Hunt.
        StartCoroutine(CarManager.Instance.GetNearestSlotWithParkedCar(transform.position, GetNearestSlotWithParkedCarCallback));
    }

    void GetNearestSlotWithParkedCarCallback(ParkingSlot slot)
    {
        parkedCarSlot = slot;
        PathManager path = slot.parkedCar.driverPath;
        tree.ExternalBehavior = trees["driver_return"];
        tree.GetVariable("path").SetValue(path);
        tree.GetVariable("driver").SetValue(gameObject);
        // The return tree walks toward the last waypoint of the driver path, the car's end; the
        // leave trees below use waypoint 0 to walk back out.
        tree.GetVariable("destination").SetValue(path.waypoints[path.waypoints.Length - 1].position);
        tree.EnableBehavior();
        currentState = CarThiefNPCStates.Hunt;
    }

    void Hunt_Tick()
    {
        // Any non-running status, success or failure, ends the approach and starts the attack.
        if (tree.ExecutionStatus != BehaviorDesigner.Runtime.Tasks.TaskStatus.Running)
        {
            tree.DisableBehavior();
            SwitchLayer.Layer(gameObject, "Parking");
            currentState = CarThiefNPCStates.Attack;
        }
    }

    void Attack_Enter()
    {
        // The attack lasts a random 15 to 30 seconds, and Attack_Tick counts it down.
        attackDuration = UnityEngine.Random.Range(15f, 30f);
        collider2d.enabled = true;
        Globals.SetGlobalVariable("carthief", parkedCarSlot.number);
        Globals.SetDailyFlag("m_carthief");
    }

    void Attack_Tick()
    {
        // Each check below assigns a state when it matches, so several conditions can all be met
        // in the same tick.
        if (Game.Instance.PC.GetDistanceToPC(transform.position) < FLEE_DISTANCE_MIN)
        {
            currentState = CarThiefNPCStates.PrepareToFlee;
        }

        if (parkedCarSlot.isTowCarComing)
        {
            currentState = CarThiefNPCStates.PrepareToLeave;
        }
        if (parkedCarSlot.parkedCar.isTowed)
        {
            currentState = CarThiefNPCStates.PrepareToLeave;
        }
        if (Game.Instance.PC.SlotInUse(parkedCarSlot))
        {
            currentState = CarThiefNPCStates.PrepareToLeave;
        }
        if (parkedCarSlot.trafficCar != null && parkedCarSlot.trafficCar.CurrentState != TrafficCarState.Parked)
        {
            currentState = CarThiefNPCStates.PrepareToLeave;
        }

        // With 20 seconds drawn, about 20 seconds of ticks pass here before StealCar, unless a
        // check above has already moved the thief on.
        if (attackDuration > 0)
        {
            attackDuration -= Time.deltaTime;
        }
        else
        {
            currentState = CarThiefNPCStates.StealCar;
        }
    }

    void StealCar_Enter()
    {
        parkedCarSlot.parkedCar.OpenCloseAnimation(0.5f);
        parkedCarSlot.isDriverInside = true;
        // The car's real driver is finished off here, since the thief has taken the car.
        parkedCarSlot.driver.CurrentState = DriverNPCState.Done;
        // trafficCar is checked for null here, as in Attack_Tick.
        if (parkedCarSlot.trafficCar != null)
        {
            parkedCarSlot.trafficCar.RemovePassengers();
            parkedCarSlot.trafficCar.CurrentState = TrafficCarState.WaitForQueue;
        }
        // StealCar moves straight to Done, and isDetained is still false there, so this outcome
        // counts as a missed thief with penalties.
        currentState = CarThiefNPCStates.Done;
    }

    void PrepareToLeave_Enter()
    {
        PathManager path = parkedCarSlot.parkedCar.driverPath;
        tree.ExternalBehavior = trees["driver_leave"];
        tree.GetVariable("path").SetValue(path);
        tree.GetVariable("driver").SetValue(gameObject);
        tree.GetVariable("destination").SetValue(path.waypoints[0].position);
        tree.EnableBehavior();
    }

    void PrepareToLeave_Tick()
    {
        if (tree.ExecutionStatus != BehaviorDesigner.Runtime.Tasks.TaskStatus.Running)
        {
            tree.DisableBehavior();
            SwitchLayer.Layer(gameObject, "Actors");
            currentState = CarThiefNPCStates.Leave;
        }
    }

    void PrepareToFlee_Enter()
    {
        PathManager path = parkedCarSlot.parkedCar.driverPath;
        tree.ExternalBehavior = trees["driver_leave"];
        tree.GetVariable("path").SetValue(path);
        tree.GetVariable("driver").SetValue(gameObject);
        tree.GetVariable("destination").SetValue(path.waypoints[0].position);
        tree.EnableBehavior();
    }

    void PrepareToFlee_Tick()
    {
        if (tree.ExecutionStatus != BehaviorDesigner.Runtime.Tasks.TaskStatus.Running)
        {
            tree.DisableBehavior();
            SwitchLayer.Layer(gameObject, "Actors");
            // The thief has not yet added itself to the active arrestable list (that happens in
            // Flee_Enter), so this count is of other arrestables; it only flees when none exist,
            // otherwise it just walks off.
            if (Game.Instance.storyManager.activeArrestableList.Count == 0)
            {
                currentState = CarThiefNPCStates.Flee;
            }
            else
            {
                currentState = CarThiefNPCStates.Leave;
            }
        }
    }

    void Leave_Enter()
    {
        agent.enabled = true;
        // This multiplies the agent's current maxSpeed, so the increase builds on whatever speed
        // the agent already had.
        agent.maxSpeed *= 1.1f;
        agent.SetDestination(spawn.transform.position, AreaLeft);
    }

    void Flee_Enter()
    {
        agent.enabled = true;
        agent.maxSpeed = maxActorSpeed;
        // The first direction check runs immediately and always sets destination, so it is set
        // when StartChaser runs two seconds later and passes it to the chaser.
        InvokeRepeating("TryChangeFleeDirection", 0, 1);
        Invoke("StartChaser", 2);
        ArrestableSpawned();
        // ArrestableSpawned must come first because it creates the icon; SetHandcuffsIconState
        // does nothing without one.
        SetHandcuffsIconState(HandcuffsIcon.HandcuffsType.Red);
    }

    void Flee_Tick()
    {
        NotifyPublic();
    }

    void StartChaser()
    {
        People.ActorDefinition actorDef = Game.Instance.people.GetActor("m_chaser");

        // The chaser is the parked car's own driver: its DriverNPC logic is switched off and it is
        // turned into a passerby heading to the thief's destination.
        chaser = parkedCarSlot.driver.gameObject;
        chaser.GetComponent<DriverNPC>().enabled = false;
        chaser.GetComponent<SpriteRenderer>().enabled = true;

        chaserPassingNPC = Game.Instance.crowdGenerator.GeneratePasserby(chaser, chaser.transform, destination.transform);
        // The chaser's speed comes from the "m_chaser" actor definition, not from the random speed
        // StartMovement assigns.
        chaserPassingNPC.agent.maxSpeed = actorDef.speed;
    }

    /// <summary>
    /// Called every second while fleeing. If the event lists despawns, the first call picks one at
    /// random and later calls return early. Otherwise the chaser is retargeted to the thief's
    /// current position and the thief's side of the player chooses the spawn.
    /// </summary>
    public void TryChangeFleeDirection()
    {
        if (attachedEvent.despawns.Count > 0)
        {
            if (destination != null)
            {
                return;
            }

            destination = SpawnPointsPool.GetSpawn(Globals.RandomElement(attachedEvent.despawns)).gameObject;
            agent.maxSpeed = maxActorSpeed;
            if (!agent.SetDestination(destination.transform.position, AreaLeft))
            {
                Debug.LogWarning("[CarThiefNPC] Destination is invalid");
            }

            if (chaserPassingNPC)
            {
                chaserPassingNPC.ChangeDestination(destination.transform.position, 1, true);
            }
        }
        else
        {
            if (chaserPassingNPC)
            {
                chaserPassingNPC.ChangeDestination(transform.position, 1, true);
            }

            float distance = Game.Instance.PC.GetDistanceToPC(transform.position);
            // Far case, once only: a thief at x=500 with the player at x=100 and 400 units away is
            // sent to the left spawn, the player's side.
            if (distance > CHANGE_DIR_RANGE && !isDirChanged)
            {
                if (transform.position.x > Game.Instance.PC.transform.position.x)
                {
                    if (fleeDir == -1)
                    {
                        return;
                    }
                    SetFleeDirection(-1);
                    isDirChanged = true;
                }
                else
                {
                    if (fleeDir == 1)
                    {
                        return;
                    }
                    SetFleeDirection(1);
                    isDirChanged = true;
                }
            }
            else if (distance <= CHANGE_DIR_RANGE)
            {
                if (transform.position.x > Game.Instance.PC.transform.position.x)
                {
                    if (fleeDir == 1)
                    {
                        return;
                    }
                    SetFleeDirection(1);
                }
                else
                {
                    if (fleeDir == -1)
                    {
                        return;
                    }
                    SetFleeDirection(-1);
                }
            }
        }
    }

    void SetFleeDirection(int dir)
    {
        // Any value other than -1 is treated as right.
        if (dir == -1)
        {
            destination = SpawnPointsPool.GetSpawn("left").gameObject;
            fleeDir = -1;
        }
        else
        {
            destination = SpawnPointsPool.GetSpawn("right").gameObject;
            fleeDir = 1;
        }

        agent.SetDestination(destination.transform.position, AreaLeft);
    }

    void ChaserBackToCar()
    {
        // The repeating direction checks stop in every case. With no chaser yet, the pending
        // StartChaser is cancelled so no chaser appears afterwards.
        CancelInvoke("TryChangeFleeDirection");

        if (chaser == null)
        {
            CancelInvoke("StartChaser");
            return;
        }

        chaser.GetComponent<PolyNavAgent>().Stop();
        chaser.GetComponent<DriverNPC>().enabled = true;
        if (parkedCarSlot.trafficCar != null)
        {
            // The traffic car goes back to waiting for its driver, who has returned to normal
            // DriverNPC control.
            parkedCarSlot.trafficCar.CurrentState = TrafficCarState.WaitForDriver;
        }

        chaser = null;
    }

    void NotifyPublic()
    {
        // A cooldown of exactly 0 means the chaser may shout. After a shout it draws 5 to 10
        // seconds and counts down, clamped to 0 so the zero check is reached; 0.01 left with a
        // 0.016 frame gives 0.
        if (cooldown == 0)
        {
            if (chaser != null && Game.Instance.conversations.CanChat)
            {
                Game.Instance.conversations.Chat(chaser, "m_car_thief_a");
                cooldown = UnityEngine.Random.Range(5f, 10f);
            }
        }
        else if (cooldown > 0)
        {
            cooldown = Mathf.Max(0, cooldown - Time.deltaTime);
        }
    }

    #region Arrest

    void WaitForPoliceman_Enter()
    {
        // Stops the chase and flight and removes the icon while the thief waits to be collected.
        ChaserBackToCar();
        agent.Stop();
        SetHandcuffsIcon(false);
    }

    void GoToPoliceCar_Enter()
    {
        agent.enabled = true;
        tree.enabled = true;
        tree.StartWhenEnabled = true;
        // policeCar must already be set, which GoToPoliceCar does before it changes state.
        PathManager path = policeCar.arrestPrisonerPath;
        tree.ExternalBehavior = trees["prisoner_arrest_return"];
        tree.GetVariable("path").SetValue(path);
        tree.GetVariable("driver").SetValue(gameObject);
        tree.GetVariable("destination").SetValue(path.waypoints[0].position);
        tree.EnableBehavior();
    }

    void GoToPoliceCar_Tick()
    {
        if (tree.ExecutionStatus != BehaviorDesigner.Runtime.Tasks.TaskStatus.Running)
        {
            currentState = CarThiefNPCStates.Done;
            // Finishing the walk to the police car also returns the player to Idle.
            Game.Instance.PC.ChangeState(PlayerState.Idle);
        }
    }

    #endregion

    void AreaLeft(bool value)
    {
        // Used as the agent's arrival callback for any flee or leave destination; the flag passed
        // in is ignored.
        currentState = CarThiefNPCStates.Done;
    }

    void Done_Enter()
    {
        // A detained thief earns the event rewards; any other ending counts as missed and applies
        // the event penalties.
        if (!isDetained)
        {
            Globals.ThievesMissed++;
			if (attachedEvent != null)
			{
				Globals.Penalties(attachedEvent.penalties);
			}
        }
        else if (attachedEvent != null)
		{
			Globals.Rewards(attachedEvent.rewards);
		}

		// The done rewards are given in every case when there is an event.
		if (attachedEvent != null)
		{
			Globals.Rewards(attachedEvent.done);
		}
		collider2d.enabled = false;
        ArrestableDespawned();
        People.DisposePerson(gameObject);
        // Called again here for endings that skipped WaitForPoliceman; if the chaser was already
        // sent back, this only cancels invokes.
        ChaserBackToCar();
        parkedCarSlot.parkedCar.isThiefTarget = false;
        chaser = null;
        // Only this component is destroyed; the GameObject was handed to People.DisposePerson just
        // above.
        Destroy(this);
    }

    #region Arrestable

    public void ArrestableSpawned()
    {
        Game.Instance.storyManager.AddActiveArrestable(gameObject);
        SetHandcuffsIcon(true);
        Globals.ThievesSpawned++;
    }

    public void ArrestableDespawned()
    {
        Game.Instance.storyManager.RemoveActiveArrestable(gameObject);
        SetHandcuffsIcon(false);
    }

    public bool CanBeArrested()
    {
        // The thief can be arrested only while its GameObject is active in the hierarchy and this
        // component is enabled.
        return base.gameObject.activeInHierarchy && base.isActiveAndEnabled;
    }

    public void FleeFaster()
    {
        // A perp told to flee faster only gets a spoken line here; its movement is unchanged.
        Game.Instance.conversations.Say(Strings.GetCodeString("M_PERP_FLED"), false);
    }

    public void ArrestableDetained()
    {
        // isDetained must be set before the state change so that Done_Enter later pays rewards
        // instead of penalties.
        isDetained = true;
        currentState = CarThiefNPCStates.WaitForPoliceman;
    }

    public void GoToPoliceCar(Car policeCar)
    {
        this.policeCar = policeCar;
        currentState = CarThiefNPCStates.GoToPoliceCar;
    }

    #endregion

    public void SetHandcuffsIcon(bool enabled)
    {
        if (enabled)
        {
            // The icon is created once from Resources, parented to the thief at its origin and
            // left Hidden until a state is set.
            if (!handcuffsIcon)
            {
                GameObject go = (GameObject)Instantiate(Resources.Load("Gameplay/HandcuffsIcon"));
                handcuffsIcon = go.GetComponent<HandcuffsIcon>();
                handcuffsIcon.transform.SetParent(transform);
                handcuffsIcon.transform.localScale = Vector2.one;
                handcuffsIcon.transform.localPosition = Vector2.zero;
                handcuffsIcon.SetState(HandcuffsIcon.HandcuffsType.Hidden);
            }
        }
        else
        {
            if (handcuffsIcon)
            {
                Destroy(handcuffsIcon.gameObject);
                handcuffsIcon = null;
            }
        }
    }

    public void SetHandcuffsIconState(HandcuffsIcon.HandcuffsType state)
    {
        if (handcuffsIcon)
        {
            handcuffsIcon.SetState(state);
        }
    }

}
