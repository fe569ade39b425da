/*
 * Runs a radio thief NPC as a state machine. It appears at a random spawn, walks to the nearest
 * parked car and works on it for 60 to 90 seconds. It then leaves, or it flees when the player
 * comes within 150 units and no other arrestable is active. While it flees, the car slot's driver
 * runs after it as a chaser and shouts, and the flee route is checked every second. Through
 * IArrestable it can be detained, then it waits and walks to the police car under a behaviour
 * tree. Done pays rewards or penalties, returns the chaser and disposes the person. Init must run
 * before any state.
 */
using UnityEngine;
using static People;
using Prime31.StateKitLite;
using System.Collections.Generic;
using BehaviorDesigner.Runtime;

public class RadioThiefNPC : StateKitLite<RadioThiefNPCStates>, IArrestable
{
    /// <summary>
    /// Player distance at or below which the thief stops working on the car.
    /// </summary>
    private const float FLEE_DISTANCE_MIN = 150f;
    /// <summary>
    /// Player distance that separates the two flee-direction rules in TryChangeFleeDirection.
    /// </summary>
    private const float CHANGE_DIR_RANGE = 200f;
    private Story.Event attachedEvent;
    /// <summary>
    /// Current walking target: first the car's passenger spawn, then a despawn or the left or right
    /// edge spawn while fleeing.
    /// </summary>
    private GameObject destination;
    private GameObject chaser;
    private ParkingSlot parkedCarSlot;
    /// <summary>
    /// Seconds left before the chaser may shout again; 0 means it may shout now.
    /// </summary>
    private float cooldown;
    private BoxCollider2D collider2d;
    private Car policeCar;
    private BehaviorTree tree;
    private Dictionary<string, ExternalBehaviorTree> trees;
    private ActorDefinition actorDef;
    private bool isDetained;
    private GameObject spawn;
    float maxActorSpeed;
    /// <summary>
    /// Flee speed factor: an actor speed of 100 gives maxActorSpeed 150.
    /// </summary>
    const float ACTOR_SPEED_MOD = 1.5f;
    private PassingNPC chaserPassingNPC;
    /// <summary>
    /// Current flee side, -1 for left and 1 for right. It is 0 until the first choice.
    /// </summary>
    private short fleeDir;
    /// <summary>
    /// Set when the far-range turn in TryChangeFleeDirection happens, so that turn happens at most
    /// once.
    /// </summary>
    private bool isDirChanged;
    private HandcuffsIcon handcuffsIcon;
    public PolyNavAgent agent { get; private set; }

    public float attackDuration { get; private set; }
    public bool isRun { get; set; }
    public GameObject arrestableObject { get; set; }
    public int thiefNum { get; set; }

    protected override void Awake()
    {
        base.Awake();
        initialState = RadioThiefNPCStates.Initialized;
    }

    public void Init(Story.Event attachedEvent, ActorDefinition actorDef)
    {
        maxActorSpeed = 0f;
        maxActorSpeed = actorDef.speed * ACTOR_SPEED_MOD;
        destination = null;
        tree = GetComponent<BehaviorTree>();
        trees = Game.Instance.trees.trees;
        arrestableObject = gameObject;
        agent = GetComponent<PolyNavAgent>();
        collider2d = GetComponent<BoxCollider2D>();
        agent.enabled = true;
        isRun = false;
        this.actorDef = actorDef;
        this.attachedEvent = attachedEvent;
        // Setting Appear runs Appear_Enter right away, so every field above must already be set.
        currentState = RadioThiefNPCStates.Appear;
    }

    #region Appear

    private void Appear_Enter()
    {
        spawn = SpawnPointsPool.GetRandomSpawn().gameObject;
        transform.position = spawn.transform.position;
        // A coroutine finds the nearest slot with a parked car. The walk starts only in its
        // callback, so the thief stays in Appear until then.
        StartCoroutine(CarManager.Instance.GetNearestSlotWithParkedCar(transform.position, GetNearestSlotWithParkedCarCallback));
    }

    private void GetNearestSlotWithParkedCarCallback(ParkingSlot slot)
    {
        parkedCarSlot = slot;
        // Targets the car's first passenger spawn, so the slot passed in must hold a parked car.
        destination = parkedCarSlot.parkedCar.passengerSpawns[0];
        agent.maxSpeed = actorDef.speed;
        if (!agent.SetDestination(destination.transform.position, DestinationReached))
        {
            Debug.LogWarning("[RadioThiefNPC] Destination is invalid");
        }
    }

    private void DestinationReached(bool isReached)
    {
        // Reached or not, the thief starts working on the car.
        currentState = RadioThiefNPCStates.Attack;
    }

    #endregion

    #region Attack

    private void Attack_Enter()
    {
        // Work time is 60 to 90 seconds, counted down in Attack_Tick only while the player stays
        // away.
        attackDuration = Random.Range(60f, 90f);
        collider2d.enabled = true;
        // Publishes the slot number under carthief and sets the m_radiothief daily flag.
        Globals.SetGlobalVariable("carthief", parkedCarSlot.number);
        Globals.SetDailyFlag("m_radiothief");
    }

    private void Attack_Tick()
    {
        // Some checks in case parking slot is changed abruptly
        if (parkedCarSlot.trafficCar != null)
        {
            parkedCarSlot.trafficCar.TryResetParkingTimer();
        }
        // Each check below can switch state, and later checks in the same tick still run and may
        // switch it again.
        if(parkedCarSlot.isTowCarComing)
        {
            currentState = RadioThiefNPCStates.Leave;
        }
        if(parkedCarSlot.parkedCar.isTowed)
        {
            currentState = RadioThiefNPCStates.Leave;
        }
        if (Game.Instance.PC.SlotInUse(parkedCarSlot))
        {
            currentState = RadioThiefNPCStates.Leave;
        }
        if(parkedCarSlot.trafficCar != null && parkedCarSlot.trafficCar.CurrentState != TrafficCarState.Parked){
            currentState = RadioThiefNPCStates.Leave;
        }
        // Checking if player is near
        if (Game.Instance.PC.GetDistanceToPC(transform.position) <= FLEE_DISTANCE_MIN)
        {
            // If any arrestable is already active, the thief leaves instead of fleeing.
            if (Game.Instance.storyManager.activeArrestableList.Count == 0)
            {
                currentState = RadioThiefNPCStates.Flee;
            }
            else
            {
                currentState = RadioThiefNPCStates.Leave;
            }
        }
        else if (attackDuration > 0f)
        {
            // Example: with 0.5 s left and 0.016 s frames, the thief leaves after about 32 more
            // ticks unless the player approaches.
            attackDuration -= Time.deltaTime;
        }
        else
        {
            currentState = RadioThiefNPCStates.Leave;
        }
    }

    #endregion

    #region Leave

    private void Leave_Enter()
    {
        agent.enabled = true;
        // Leaving is 10% faster than the current agent speed, so 100 becomes 110. Reaching the
        // spawn ends in Done through AreaLeft.
        agent.maxSpeed = agent.maxSpeed * 1.1f;
        agent.SetDestination(spawn.transform.position, AreaLeft);
    }

    #endregion

    #region Flee

    private void Flee_Enter()
    {
        agent.enabled = true;
        agent.maxSpeed = maxActorSpeed;
        // The flee route is chosen at once and rechecked every second. The chaser starts one
        // second later.
        InvokeRepeating("TryChangeFleeDirection", 0f, 1f);
        Invoke("StartChaser", 1f);
        SetHandcuffsIcon(true);
        SetHandcuffsIconState(HandcuffsIcon.HandcuffsType.Red);
        // Registers as an active arrestable and counts one spawned thief.
        ArrestableSpawned();
    }

    private void Flee_Tick()
    {
		NotifyPublic();
    }

    private void StartChaser()
    {
        // The local actorDef hides the field, so the chaser moves at the m_chaser actor's speed
        // and not at the thief's speed.
        ActorDefinition actorDef = Game.Instance.people.GetActor("m_chaser");
        // The chaser is the driver of the robbed car's slot. Its DriverNPC is turned off and its
        // sprite shown while it walks as a passer-by toward the thief's current destination.
        chaser = parkedCarSlot.driver.gameObject;
        chaser.GetComponent<DriverNPC>().enabled = false;
        chaser.GetComponent<SpriteRenderer>().enabled = true;
        chaserPassingNPC = Game.Instance.crowdGenerator.GeneratePasserby(chaser, chaser.transform, destination.transform);
        chaserPassingNPC.agent.maxSpeed = actorDef.speed;
    }
    
    public void TryChangeFleeDirection()
    {
        if (attachedEvent.despawns.Count > 0)
        {   
            // With despawns set, the destination is picked only once; until then it is still the
            // car's passenger spawn set by the Appear callback.
            if (destination != null && destination != parkedCarSlot.parkedCar.passengerSpawns[0])
            {
                return;
            }
            // Example: on the first tick after Flee_Enter, the passenger spawn is replaced by a
            // random despawn, and later ticks return at the check above. The chaser is sent to the
            // same point.
            destination = SpawnPointsPool.GetSpawn(Globals.RandomElement(attachedEvent.despawns)).gameObject;
            agent.maxSpeed = maxActorSpeed;
            if (!agent.SetDestination(destination.transform.position, AreaLeft))
            {
                Debug.LogWarning("[RadioThiefNPC] Destination is invalid");
            }
            if (chaserPassingNPC)
            {
                chaserPassingNPC.ChangeDestination(destination.transform.position);
            }
        }
        else
        {
            // Without despawns, the chaser follows the thief's current position and the thief runs
            // to the left or right edge spawn.
            if (chaserPassingNPC)
            {
                chaserPassingNPC.ChangeDestination(transform.position);
            }
            float distanceToPC = Game.Instance.PC.GetDistanceToPC(transform.position);
            // Beyond 200 units, and only once: a thief to the right of the player switches to the
            // left spawn, and one to the left switches to the right.
            if (distanceToPC > CHANGE_DIR_RANGE && !isDirChanged)
            {
                if (transform.position.x > Game.Instance.PC.transform.position.x)
                {
                    if (fleeDir == -1)
                    {
                        // Already heading that way, so no new path is set and isDirChanged stays
                        // false.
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
            else if (distanceToPC <= CHANGE_DIR_RANGE)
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
    
    private void SetFleeDirection(int dir)
    {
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
        // Reaching either edge ends in Done through AreaLeft.
        agent.SetDestination(destination.transform.position, AreaLeft);
    }
    
    private void ChaserBackToCar()
    {
        // Stops the flee timer even when there is no chaser.
        CancelInvoke("TryChangeFleeDirection");
        if (chaser == null)
        {
            return;
        }

		// Halts the chaser's walk and gives control back to its DriverNPC. A traffic car in the
		// slot is set to wait for its driver.
		chaser.GetComponent<PolyNavAgent>().Stop();
        chaser.GetComponent<DriverNPC>().enabled = true;
        if (parkedCarSlot.trafficCar != null) {
            parkedCarSlot.trafficCar.CurrentState = TrafficCarState.WaitForDriver;
        }
        chaser = null;
    }

    private void NotifyPublic()
    {
        // The chaser shouts only when the cooldown is exactly 0. Each shout sets 5 to 10 seconds,
        // which then count down per tick and are clamped at 0. Example: 0.01 left with a 0.016 s
        // frame becomes 0.
        if (cooldown == 0)
        {
            if (chaser != null && Game.Instance.conversations.CanChat)
            {
                Game.Instance.conversations.Chat(chaser, "m_radio_thief_a");
                cooldown = Random.Range(5f, 10f);
            }
        }
        else if (cooldown > 0)
        {
            cooldown = Mathf.Max(0, cooldown - Time.deltaTime);
        }
    }

    #endregion

    private void WaitForPoliceman_Enter()
    {
        // Once detained, the chaser returns to the car, the thief stops and its handcuffs icon is
        // removed.
        ChaserBackToCar();
        agent.Stop();
        SetHandcuffsIcon(false);
    }

    #region Arrested

    private void GoToPoliceCar_Enter()
     {
         agent.enabled = true;
         // Same tree setup as the policeman uses, with the prisoner tree following the car's
         // prisoner path from its first waypoint.
         tree.enabled = true;
         tree.StartWhenEnabled = true;
         var arrestPath = policeCar.arrestPrisonerPath;
         tree.ExternalBehavior = trees["prisoner_arrest_return"];
         tree.GetVariable("path").SetValue(arrestPath);
         tree.GetVariable("driver").SetValue(gameObject);
         tree.GetVariable("destination").SetValue(arrestPath.waypoints[0].position);
         tree.EnableBehavior();
     }

    private void GoToPoliceCar_Tick()
     {
         // When the tree stops, with any status, the thief is done and the player goes back to
         // idle.
         if (tree.ExecutionStatus != BehaviorDesigner.Runtime.Tasks.TaskStatus.Running) 
         {
             currentState = RadioThiefNPCStates.Done;
             Game.Instance.PC.ChangeState(PlayerState.Idle );
         }
     }


    private void AreaLeft(bool value)
    {
        // Reaching any target that leads here counts as done; the flag is ignored.
        currentState = RadioThiefNPCStates.Done;
    }

    #endregion

    private void Done_Enter()
    {
        // A thief that was not detained counts as missed and applies the event penalties. A
        // detained one gives the event rewards.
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
        // Runs after leaving, after fleeing out of the area and after being led to the police car.
        collider2d.enabled = false;
        ArrestableDespawned();
        People.DisposePerson(gameObject);
        ChaserBackToCar();
        parkedCarSlot.parkedCar.isThiefTarget = false;
        chaser = null;

        Destroy(this);
    }

    public void ArrestableSpawned()
    {
        Game.Instance.storyManager.AddActiveArrestable(gameObject);
        Globals.ThievesSpawned++;
    }

    public void ArrestableDespawned()
    {
        Game.Instance.storyManager.RemoveActiveArrestable(gameObject);
        SetHandcuffsIcon(false);
    }

    public bool CanBeArrested()
    {
        // Arrestable only while its object is active in the hierarchy and this component is
        // enabled.
        if (gameObject.activeInHierarchy && isActiveAndEnabled)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    public void FleeFaster()
    {
        // Only shows the fled message; the thief's speed is not changed here.
        Game.Instance.conversations.Say(Strings.GetCodeString("M_PERP_FLED"));
    }

    #region IArrestable

    public void ArrestableDetained()
    {
        // Detaining switches to WaitForPoliceman at once. The policeman's Return_Enter later calls
        // GoToPoliceCar.
        isDetained = true;
        currentState = RadioThiefNPCStates.WaitForPoliceman;
    }

    public void GoToPoliceCar(Car policeCar)
    {
        // The car is stored before the state switch because GoToPoliceCar_Enter reads its prisoner
        // path.
        this.policeCar = policeCar;
        currentState = RadioThiefNPCStates.GoToPoliceCar;
    }

    public void SetHandcuffsIcon(bool enabled)
    {
        if (enabled)
        {
            // Creates the icon once from the resource, parents it to the thief at its origin and
            // starts it hidden. Flee_Enter then turns it red.
            if (!handcuffsIcon)
            {
                GameObject newObj = (GameObject)Instantiate(Resources.Load("Gameplay/HandcuffsIcon"));
                handcuffsIcon = newObj.GetComponent<HandcuffsIcon>();
                handcuffsIcon.transform.SetParent(transform);
                handcuffsIcon.transform.localScale = Vector2.one;
                handcuffsIcon.transform.localPosition = Vector2.zero;
                handcuffsIcon.SetState(HandcuffsIcon.HandcuffsType.Hidden);
            }
        }
        else if (handcuffsIcon)
        {
            Destroy(handcuffsIcon.gameObject);
            handcuffsIcon = null;
        }
    }

    public void SetHandcuffsIconState(HandcuffsIcon.HandcuffsType state)
    {
        // Without an icon there is nothing to update.
        if (handcuffsIcon)
        {
            handcuffsIcon.SetState(state);
        }
    }

    #endregion
}
