/*
 * Runs one traffic car through its life as a state machine driven by currentState. Passing cars
 * translate until they cross a screen edge. An approaching car drives to park.x and then either
 * parks or passes, depending on its slot. Parking follows the slot's path with a behaviour tree;
 * the parked car then takes over the slot, spawns its driver and passengers, and counts game time
 * until the driver returns. After that it queues, waits for traffic, unparks with a second tree,
 * releases the slot and passes off screen. Tire marks and light sparks are pooled effects that
 * exist only while the car stands in a slot, and OnDespawned resets the car for reuse.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Prime31.StateKitLite;

[RequireComponent(typeof(BehaviorTree))]
public class TrafficCar : StateKitLite<TrafficCarState>
{
    public TrafficCarState CurrentState
    {
        get { return currentState; }
        set { currentState = value; }
    }

    /// <summary>
    /// Null until CreatePassengers runs, and set back to null by RemovePassengers and OnDespawned.
    /// </summary>
    public List<PassengerNPC> passengers { get; private set; } // list of currently spawned passengers.
    public bool cannotUnpark = false;
    public bool isOnParkingLane = false;
    public bool isParked = false;
    public Vector3 end;
    public Vector3 speed;
    public Vector3 park;
    public ParkingSlot slot;
    public Car carForLift;
    public bool isSpecificParkingCar = false; // Car that should park - not serving a parking slot -> has no parking slot


    private BehaviorTree tree;
    public ExternalBehaviorTree parkTree;
    public ExternalBehaviorTree unparkTree;

    [System.NonSerialized]
    public Transform myTransform;

    private Car car;
    private People people;
    private float waitForTrafficCooldown;
    /// <summary>
    /// Seconds of quiet required after the player, a policeman or a thief stops affecting the slot
    /// before the driver may return.
    /// </summary>
    private float returnToCarMaxCooldown = 5.0f;

    /// <summary>
    /// Upper bound, in seconds, on how long Park may run before the car is forced to Parked.
    /// </summary>
    private float waitForParkCooldown = 10.0f;
    private float returnToCarCooldown;
    private bool isTimerStopped = false;

    // CACHED COMPONENTS
    [System.NonSerialized]
    public PolygonCollider2D cldr;

    private GameObject towedWheel;
    private GameObject frontWheel;
    private GameObject rearWheel;
    private CarWheels[] wheels;

    // TireMarks
    private Transform tireMarks;
    private TireMarks tireScript;

    // LightSparks
    private Transform lightSparksFront;
    private Transform lightSparksRear;
    private SpriteRenderer frontSparksRenderer;
    private SpriteRenderer rearSparksRenderer;

    private SpriteRenderer _frontWheelSprite;

    protected override void Awake()
    {
        base.Awake();

        initialState = TrafficCarState.Inactive;
        myTransform = transform;

        tree = GetComponent<BehaviorTree>();
        car = GetComponent<Car>();
        cldr = car.GetComponent<PolygonCollider2D>();

        people = FindObjectOfType<People>();
        if (people == null)
        {
            Debug.LogError("[Traffic Manager] People class not found");
            Debug.Break();
        }

        wheels = transform.GetComponentsInChildren<CarWheels>();
        // First throws if no child CarWheels object is named exactly rwheel or fwheel, so every
        // traffic car prefab needs both.
        rearWheel = wheels.First(w => w.gameObject.name == "rwheel").gameObject;
        frontWheel = wheels.First(w => w.gameObject.name == "fwheel").gameObject;
    }

    private void OnDisable()
    {
        // Hides spark sprites while the car is disabled; the activeSelf check leaves sparks that
        // are already despawned untouched. OnEnable shows them again under the same test.
        if (lightSparksFront != null && frontSparksRenderer != null && lightSparksFront.gameObject.activeSelf)
        {
            frontSparksRenderer.enabled = false;
        }
        if (lightSparksRear != null && rearSparksRenderer != null && lightSparksRear.gameObject.activeSelf)
        {
            rearSparksRenderer.enabled = false;
        }
    }

    private void OnEnable()
    {
        if (lightSparksFront != null && frontSparksRenderer != null && lightSparksFront.gameObject.activeSelf)
        {
            frontSparksRenderer.enabled = true;
        }
        if (lightSparksRear != null && rearSparksRenderer != null && lightSparksRear.gameObject.activeSelf)
        {
            rearSparksRenderer.enabled = true;
        }
    }

    #region Public interface

    /// <summary>
    /// Has an effect only in WaitForTraffic; in any other state the call is ignored.
    /// </summary>
    public void ActedUpon() // postpone unparking if this car is currently waiting for lane to become free
    {
        if (currentState == TrafficCarState.WaitForTraffic)
        {
            TrafficManager.Instance.PostponeUnparking(this);
        }
    }

    /// <summary>
    /// Goes straight to WaitForTraffic, so WaitForQueue_Enter and its QueueForUnparking call are
    /// not run for this car.
    /// </summary>
    public void Unpark()
    {
        CurrentState = TrafficCarState.WaitForTraffic;
    }

    #endregion Public interface

    #region Pass

    /// <summary>
    /// Movement is always leftward because the x speed is forced negative. A car that came from
    /// Unpark is finished once it passes leftEdge; otherwise the edge test depends on the sign of
    /// speed.x.
    /// </summary>
    void Pass_Tick()
    {
        if (previousState == TrafficCarState.Unpark)
        {
            if (myTransform.position.x < TrafficManager.Instance.leftEdge)
            {
                currentState = TrafficCarState.Done;
            }
        }
        
        if ((speed.x > 0 && myTransform.position.x < TrafficManager.Instance.leftEdge) || (speed.x < 0 && myTransform.position.x > TrafficManager.Instance.rightEdge))
        {
            currentState = TrafficCarState.Done;
            return;
        }
        myTransform.Translate(new Vector3(-Mathf.Abs(speed.x), speed.y, speed.z) * Time.deltaTime);
    }

    #endregion Pass

    #region LOPass

    void LOPass_Enter()
    {
        TrafficManager.Instance.AddRunningCar(this);
    }

    void LOPass_Tick()
    {
        // Finishes once the car has crossed the edge it is heading toward. Example: speed.x -2
        // ends past leftEdge, speed.x 2 ends past rightEdge.
        if ((speed.x < 0 && myTransform.position.x < TrafficManager.Instance.leftEdge) || (speed.x > 0 && myTransform.position.x > TrafficManager.Instance.rightEdge))
        {
            currentState = TrafficCarState.LODone;
            return;
        }
        myTransform.Translate(speed * Time.deltaTime);
    }
    #endregion LOPass

    #region Towed


    void Towed_Enter()
    {
        // Copies the rear wheel without its CarWheels script, so the copy does not spin. It sits
        // 0.5 right of and 1.75 above the front wheel, whose sprite is hidden, which draws the
        // lifted front. OnDespawned removes the copy and shows the front wheel again.
        towedWheel = Instantiate(rearWheel);
        Destroy(towedWheel.GetComponent<CarWheels>());
        towedWheel.transform.SetParent(frontWheel.transform.parent);
        towedWheel.transform.localScale = frontWheel.transform.localScale;
        towedWheel.transform.localPosition = new Vector3(frontWheel.transform.localPosition.x + 0.5f, frontWheel.transform.localPosition.y + 1.75f, frontWheel.transform.localPosition.z);

        _frontWheelSprite = frontWheel.GetComponent<SpriteRenderer>();
        _frontWheelSprite.enabled = false;

        car.SetAnimation(Car.Animations.Towed);

        DespawnTireMarks();
        DespawnLightSparks();
    }

    #endregion Towed

    #region Police
    /// <summary>
    /// Takes over the slot with the driver marked as inside, without the driver and passenger
    /// spawning done in Parked_Enter.
    /// </summary>
    void Police_Enter()
    {
        car.ChangeLayer("Parking");
        slot.parkedCar = car;
        slot.trafficCar = this;
        isParked = true;
        slot.IsFull = true;
        slot.isDriverInside = true;
    }
    #endregion Police


    #region Approach

    void Approach_Enter()
    {
        TrafficManager.Instance.AddRunningCar(this);
        // The slot is flagged before the car arrives so others can see it is claimed;
        // Approach_Tick clears the flag again for event-reserved slots.
        slot.isCarComing = true;
        isParked = false;
    }

    void Approach_Tick()
    {
        // Decides once, when the car reaches park.x, whether it parks or passes. A full or missing
        // slot means pass, and a specific parking car gives up its in-use flag. A specific car
        // parks in any free slot, an event-reserved slot is passed, and any other free slot is
        // parked in.
        if (myTransform.position.x <= park.x)
        {
            if (slot != null)
            {
                if (slot.IsFull)
                {
                    if (isSpecificParkingCar)
                    {
                        TrafficManager.Instance.isSpecificParkingCarInUse = false;
                    }
                    currentState = TrafficCarState.LOPass;
                } else if (isSpecificParkingCar) {
                    currentState = TrafficCarState.Park;
                }
                else if (slot.isReservedForEventCars)
                {
                    // if parking slot is for events and no event is going - pass without parking
                    slot.isCarComing = false;
                    currentState = TrafficCarState.LOPass;
                } else
                {
                    currentState = TrafficCarState.Park;
                }
            }
            else
            {
                if (isSpecificParkingCar)
                {
                    TrafficManager.Instance.isSpecificParkingCarInUse = false;
                }
                currentState = TrafficCarState.LOPass;
            }
            
            return;
        }
        myTransform.Translate(speed * Time.deltaTime);
    }

    #endregion Approach

    #region Park

    void Park_Enter()
    {
        // The tree variables "path" and "car" must be filled before Start so the parking behaviour
        // follows this slot's path with this car.
        tree.ExternalBehavior = parkTree;
        ((SharedObject)tree.GetVariable("path")).Value = slot.parkingPath;
        ((SharedGameObject)tree.GetVariable("car")).Value = this.gameObject;
        car.ChangeLayer("Cars Transition");
        car.autosort.SetValue(true);

        tree.EnableBehavior();
        tree.Start();
        
        // The slot is marked full as soon as parking begins, not once the car stands still.
        slot.IsFull = true;
        waitForParkCooldown = 10.0f;

        SpawnTireMarks();
    }

    void SpawnLightSparks()
    {
        // Sparks appear only when lights is not "okay". Each side spawns when either of its lights
        // is off and its signal position was found. Vector3.zero serves as "no signal", so a
        // signal lying exactly at the world origin gets no sparks.
        if (car.info.lights == "okay") // If the lights are OK, don't do anything
        {
            return;
        }

        Vector3 frontPos = Vector3.zero;
        Vector3 rearPos = Vector3.zero;

        if (car.signals != null && car.signals.GetFrontSignal() != null)
        {
            frontPos = car.signals.GetFrontSignal().position;
        }
        if (car.signals != null && car.signals.GetRearSignal() != null)
        {
            rearPos = car.signals.GetRearSignal().position;
        }


        if (!car.info.lightSet.frontL || !car.info.lightSet.frontR) // If the front lights are not normal, show sparks
        {
            if (frontPos != Vector3.zero)
            {
                lightSparksFront = PathologicalGames.PoolManager.Pools["LightSparks"].Spawn("LightSparksFront");
                lightSparksFront.position = frontPos;
                frontSparksRenderer = lightSparksFront.GetComponent<SpriteRenderer>();
            }
        }

        if (!car.info.lightSet.rearL || !car.info.lightSet.rearR) // If the rear lights are not normal, show sparks
        {
            if (rearPos != Vector3.zero)
            {
                lightSparksRear = PathologicalGames.PoolManager.Pools["LightSparks"].Spawn("LightSparksRear");
                lightSparksRear.position = rearPos;
                rearSparksRenderer = lightSparksRear.GetComponent<SpriteRenderer>();
            }
        }
    }

    void DespawnLightSparks()
    {
        if (lightSparksFront != null && lightSparksFront.gameObject.activeSelf)
        {
            PathologicalGames.PoolManager.Pools["LightSparks"].Despawn(lightSparksFront);
        }
        if (lightSparksRear != null && lightSparksRear.gameObject.activeSelf)
        {
            PathologicalGames.PoolManager.Pools["LightSparks"].Despawn(lightSparksRear);
        }
    }

    void SpawnTireMarks()
    {
        if (!HasBadTires()) return;

        // Tire marks sit at the slot's parking position, not at the car's current position.
        tireMarks = PathologicalGames.PoolManager.Pools["TireMarks"].Spawn("TireMarks", slot.parkingPosition.position, Quaternion.identity);
        tireScript = tireMarks.GetComponent<TireMarks>();
    }

    void DespawnTireMarks()
    {
        if (tireScript != null && tireScript.gameObject.activeSelf)
        {
            tireScript.BeforeDespawn();
        }
    }

    bool HasBadTires()
    {
        return car.info.tires != "okay";
    }

    bool HasBadLights()
    {
        return car.info.lights != "okay";
    }

    void Park_Tick()
    {
        // A finished or failed tree counts as parked. After about 10 seconds the car is also
        // forced to Parked. The cooldown is refilled in Park_Enter, not here.
        if (tree.ExecutionStatus != TaskStatus.Running) // Safety measure against cars not completing parking path
        {
            currentState = TrafficCarState.Parked;
            return;
        }
        else
        {
            if (waitForParkCooldown < 0)
            {
                currentState = TrafficCarState.Parked;
            }
            else
            {
                waitForParkCooldown -= Time.deltaTime;
            }
        }
    }

    void Parked_Enter()
    {
        InGameSaveManager.RemoveSpecificEventCar(GetComponent<Car>().info.name, slot.number);

        TrafficManager.Instance.RemoveRunningCar(this);
        isOnParkingLane = false;

        car.ChangeLayer("Parking");
        car.autosort.SetValue(false);

        // Moves the car's collider shape into the slot polygon, shifted by the gap between the
        // slot transform and the parking position. Example: slot at (10,5) and parking position at
        // (12,4) give an offset of (-2,1), so point (1,1) becomes (3,0).
        Vector2 pSlotPathOffsetVector = (Vector2)(slot.transform.position - slot.parkingPosition.position);
        Vector2[] newPath = cldr.GetPath(0);
        for (int i = 0; i < newPath.Length; i++)
        {
            newPath[i] -= pSlotPathOffsetVector; // offset the collider so that it appears at logical park place
        }
        slot.polygon.SetPath(0, newPath);


        slot.parkedCar = car;
        slot.trafficCar = this;
        isParked = true;
        // Snaps the car onto the exact parking position, whatever point the tree stopped at.
        myTransform.position = slot.parkingPosition.position;
        // Both deadlines are stored as game times counted from now; Parked_Tick compares
        // timeToReturnDriver with the current game time.
        slot.timeToReturnDriver = Game.AddTime(car.info.parkTime);
        slot.timeToPaid = Game.AddTime(car.info.paidTime);
        GameObject npcDriver;
        // A driver named as a group gets a random member of that group, any other name gets that
        // specific actor.
        if (people.IsGroup(slot.parkedCar.info.driver))
        {
            npcDriver = people.GetRandomGroupActor(slot.parkedCar.info.driver);
        } else
        {
            People.ActorDefinition ad = people.GetActor(slot.parkedCar.info.driver);
            npcDriver = people.GetPerson(ad);
        }
        slot.driver = npcDriver.GetComponent<DriverNPC>();
        slot.driver.enabled = true;
        slot.isDriverInside = false;
        slot.driver.slot = slot;
        slot.driver.CurrentState = DriverNPCState.Leave;
        slot.isDriverInside = false;

        SpawnLightSparks();

        // slot.trafficCar was just set to this car, so a non-specific car in an event-reserved
        // slot skips passengers and goes straight to WaitForDriver.
        if (!isSpecificParkingCar && (slot.isReservedForEventCars && slot.trafficCar != null))
        {
            slot.trafficCar.CurrentState = TrafficCarState.WaitForDriver;
        } else
        {
            StartCoroutine(CreatePassengers(car.info.passengers));
        }
        
    }

    IEnumerator CreatePassengers(List<string> passengerGroups)
    {
        if (passengerGroups.Count == 0) yield break; // no one to spawn
        if (car.passengerSpawns.Count == 0) yield break; // no place to spawn people in

        int passengersAmount = 0;
        bool isRandom = false;


        // "random" in the first entry spawns 0 to 2 spectators, as the integer Range excludes its
        // upper bound. Otherwise there is one passenger per entry, drawn from a group or taken as
        // a named actor.
        if (passengerGroups[0] == "random")
        {
            passengersAmount = UnityEngine.Random.Range(0,3);
            isRandom = true;
        } else
        {
            passengersAmount = passengerGroups.Count;
        }

        passengers = new List<PassengerNPC>();
        
        for (int i = 0; i < passengersAmount; i++)
        {
            yield return new WaitForSeconds(Random.Range(0.3f, 0.6f));

            GameObject actorGO;

            if (isRandom)
            {
                actorGO = Game.Instance.people.GetRandomGroupActor("spectators");
            } else
            {
                
                if (people.IsGroup(passengerGroups[i])) {
                    actorGO = Game.Instance.people.GetRandomGroupActor(passengerGroups[i]);
                }
                else {
                    actorGO = people.GetPerson(people.GetActor(passengerGroups[i]));
                }
            }

            PassengerNPC passenger = actorGO.AddComponent<PassengerNPC>();
            
            Vector3 spawnPoint;

            // The first passenger leaves from spawn 0 after an extra 0.25 s. Later ones use spawn
            // 1 when the car has one, or else spawn 0 again.
            if (i > 0 && car.passengerSpawns.Count > 1)
            {
                spawnPoint = car.passengerSpawns[1].transform.position;
            }
            else
            {
                spawnPoint = car.passengerSpawns[0].transform.position;
                yield return new WaitForSeconds(0.25f);
            }

            // Passengers walk to the driver's destination at the driver's top speed, so they
            // follow the driver.
            passenger.target = slot.driver.currentDestination.position;
            
            passenger.speed = slot.driver.agent.maxSpeed;
            passenger.transform.position = spawnPoint;
            passenger.CurrentState = PassengerNPCState.Leave;
            passengers.Add(passenger);
            
        }
        
    }

    IEnumerator ReturnPassangers() {

        if (passengers == null || passengers.Count == 0) yield break; // nothing to do

        // passengers come back one after another
        for (int i = 0; i < passengers.Count; i++)
        {
            var passenger = passengers[i];

            yield return new WaitForSeconds(Random.Range(0.3f, 0.6f));
            passenger.CurrentState = PassengerNPCState.Return;
        }

    }

    public void RemovePassengers() {

        if (passengers == null) return;

        for (int i = 0; i < passengers.Count; i++)
        {
            PassengerNPC p = passengers[i];
            p.CurrentState = PassengerNPCState.Done;
        }

        passengers.Clear();
        passengers = null;

    }

    /// <summary>
    /// The order of checks matters. A driver back inside moves the car on to the queue. The player
    /// using the slot, a PC interaction or a policeman block refills the 5 s cooldown. Towing and
    /// paused time freeze the countdown without refilling it. Only after the cooldown runs out is
    /// the return deadline checked. Example: if the player leaves the slot after the deadline, the
    /// driver returns about 5 s later.
    /// </summary>
    void Parked_Tick()
    {
        isTimerStopped = false;

        if (HasBadTires() && tireMarks == null)
        {
            SpawnTireMarks();
        }

        // Sparks are respawned only when neither exists and both signals are present.
        if (HasBadLights() && lightSparksFront == null && lightSparksRear == null && car.signals != null && car.signals.GetFrontSignal() != null && car.signals.GetRearSignal() != null)
        {
            SpawnLightSparks();
        }

        if (slot.isDriverInside)
        {
            currentState = TrafficCarState.WaitForQueue;
            return;
        }

        if (Game.Instance.PC.SlotInUse(slot))
        {
            TryResetParkingTimer();
            return;
        }

        if (slot.isInteractingWithPC)
        {
            TryResetParkingTimer();
            return;
        }

        if (slot.parkedCar.isTowed)
        {
            return;
        }

        if (slot.parkedCar.IsBlockedByPoliceman())
        {
            TryResetParkingTimer();
            return;
        }

        if (Game.Instance.TimePaused)
        {
            return;
        }

        if (isTimerStopped)
        {
            return;
        }

        if (returnToCarCooldown > 0)
        {
            returnToCarCooldown -= Time.deltaTime;
            return;
        }

        if (Game.CurrentGameTime() >= slot.timeToReturnDriver)
        {
            currentState = TrafficCarState.WaitForDriver;
            return;
        }
    }

    public void TryResetParkingTimer()
    {
        // Does nothing once the slot has been released, so Update's call for thief targets is
        // harmless after Unpark.
        if (slot == null) return;

        isTimerStopped = true;
        returnToCarCooldown = returnToCarMaxCooldown;
    }

    #region WaitForDriver

    void WaitForDriver_Enter()
    {
        // If the driver is already inside, nothing is sent; WaitForDriver_Tick moves on once the
        // player no longer holds the slot.
        if (!slot.isDriverInside)
        {
            slot.driver.CurrentState = DriverNPCState.Return;
            StartCoroutine(ReturnPassangers());
        }
    }

    void WaitForDriver_Tick()
    {
        if (slot.isDriverInside && !Game.Instance.PC.SlotInUse(slot) && !slot.isInteractingWithPC)
        {
            currentState = TrafficCarState.WaitForQueue;
        }
    }

    #endregion WaitForDriver

    #endregion Park

    #region WaitForQueue

    void WaitForQueue_Enter()
    {
        TrafficManager.Instance.QueueForUnparking(this);
        // Random 0.5 to 2 s pause, so queued cars do not all pull out on the same frame.
        waitForTrafficCooldown = UnityEngine.Random.Range(0.5f, 2f);
        
        
        car.SetSignals(true);
    }

    void WaitForTraffic_Tick()
    {
        // The pause counts down before the lane is checked; from then on CanUnpark is asked every
        // frame until it allows the move.
        if (waitForTrafficCooldown >= 0)
        {
            waitForTrafficCooldown -= Time.deltaTime;
            
            return;
        }

        if (TrafficManager.Instance.CanUnpark(gameObject))
        {
            currentState = TrafficCarState.Unpark;
        }
    }

    /// <summary>
    /// Tears the car down at once outside the normal state flow: ends the driver, takes back any
    /// shown ticket, removes the effects and disposes the car.
    /// </summary>
    public void ForceClearCar()
    {
        if (slot.driver != null) {
            slot.driver.CurrentState = DriverNPCState.Done;
        }

        if (car.ticket != null && car.ticket.activeInHierarchy)
        {
            Game.Instance.trafficManager.RemoveCarWithTicket(this.gameObject);
        }

        isOnParkingLane = false;
        isParked = false;

        DespawnTireMarks();
        DespawnLightSparks();

        CarManager.DisposeCar(this.gameObject);
    }

    #endregion WaitForQueue

    #region Unpark

    void Unpark_Enter()
    {
        // The driver is ended only if it still belongs to this slot, so a driver already handed to
        // another slot is left alone.
        if (slot.driver != null && slot.driver.slot == slot) {
            slot.driver.CurrentState = DriverNPCState.Done;
        }

        TrafficManager.Instance.AddRunningCar(this);

        if (car.ticket != null && car.ticket.activeInHierarchy)
        {
            Game.Instance.trafficManager.RemoveCarWithTicket(this.gameObject);
        }

        isOnParkingLane = true;
        tree.ExternalBehavior = unparkTree;
        ((SharedObject)tree.GetVariable("path")).Value = slot.unparkingPath;
        ((SharedGameObject)tree.GetVariable("car")).Value = this.gameObject;
        car.ChangeLayer("Cars Transition");
        car.autosort.SetValue(true);

        tree.EnableBehavior();
        tree.Start();

        isParked = false;

        // Must come before ReleaseSlot, which sets slot to null.
        TrafficManager.Instance.SetCooldown(slot);
        ReleaseSlot();

        DespawnTireMarks();
        DespawnLightSparks();
    }

    void Unpark_Tick()
    {
        // The car stays in Unpark while the unpark tree runs, and passes once the tree has
        // finished or failed.
        if (tree.ExecutionStatus == TaskStatus.Running) return;

        currentState = TrafficCarState.Pass;
    }

    void Unpark_Exit()
    {
        tree.DisableBehavior();
        TrafficManager.Instance.Unparked();
        // Exit runs when Unpark hands over to Pass: the tree stops, the manager is told, leave
        // rewards are paid and the car returns to the lane layer.
        Globals.Rewards(car.info.leaveRewards);
        car.ChangeLayer("Lane1");
        car.autosort.SetValue(false);
        car.SetSignals(false);
    }

    #endregion Unpark

    #region LODone

    void LODone_Enter()
    {
        if (isParked)
        {
            isParked = false;
        }

        TrafficManager.Instance.RemoveRunningCar(this);
        car.ResetAnimation(); // Reset car animations for future use
        // Disposal is delayed 0.1 s by method name, so the string must match DisposeTrafficCar.
        Invoke("DisposeTrafficCar", 0.1f);
    }

    void DisposeTrafficCar()
    {
        CarManager.DisposeCar(gameObject);
    }

    #endregion LODone

    #region Done

    void Done_Enter()
    {
        car.ResetAnimation(); // Reset car animations for future use
        Invoke("DisposeTrafficCar", 0.1f);
    }

    #endregion Done

    public void ReleaseSlot()
    {
        // Clears the reference after releasing, so a second call does nothing.
        if (slot != null)
        {
            slot.ReleaseSlot();
            slot = null;
        }
    }

    void OnDespawned()
    {
        // A towed car was parented to the truck and given a fake wheel. Both are undone here so
        // the pooled car comes back normal, and any passengers are ended.
        if (car.isTowed)
        {
            if (towedWheel != null)
            {
                Destroy(towedWheel);
                towedWheel = null;

                _frontWheelSprite.enabled = true;
            }
            transform.SetParent(CarManager.Instance.transform);
            car.HideSparks();

            if (passengers != null) RemovePassengers();
        }
        passengers = null;

        if (isSpecificParkingCar)
        {
            TrafficManager.Instance.isSpecificParkingCarInUse = false;
        }
        isSpecificParkingCar = false;

        isOnParkingLane = false;
        // Every despawned car returns to Inactive, the same starting state Awake sets.
        currentState = TrafficCarState.Inactive;
    }

    protected override void Update()
    {
        // base.Update runs the current state's Tick; a thief target then refills the parking
        // cooldown every frame, so its driver is held back while the thief is active.
        base.Update();

        if (car.isThiefTarget) TryResetParkingTimer();
    }

}
