/*
 * Runs the street traffic. Each frame it spawns passing cars on two fast lanes, and the Running
 * state's tick feeds the parking lane with passing cars, cars that park in a free slot, or pending
 * event cars. Parking slots are found by tag in Start and keyed by the number at the end of their
 * names. IsParkingAvailable writes the chosen slot into the shared _availableSlot, which
 * CreateParkingCar then reads. Cars on the road are tracked in _runningCars, which the lane checks
 * scan, and the Call methods put police, tow, dump and fire vehicles on the parking lane.
 * ClearParkingLane and CallFireTruck set IsParkingLaneStopped, which halts parking-lane spawning
 * and unparking, then wait for the lane to empty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PathologicalGames;
using Prime31.StateKitLite;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// A StateKitLite state machine whose initial state is Running; Running_Tick is not called anywhere
/// in this class and is the Running state's per-frame handler under that library's naming
/// convention.
/// </summary>
public class TrafficManager : StateKitLite<TrafficManagerState>
{
    #region Singleton
    private static TrafficManager _instance;

    public static TrafficManager Instance
    {
        get { return _instance; }
        // A second assignment logs an error but still overwrites the instance, so the most recent
        // Awake wins.
        private set
        {
            if (_instance != null)
            {
                Debug.LogError("[TrafficManager] Singleton already set");
            }
            _instance = value;
        }
    }

    #endregion

    /// <summary>
    /// Chooses the parking-lane cooldown in CreateParkingCar: false gives a random 3 to 4, true
    /// gives 3.5 divided by the time-of-day parking frequency.
    /// </summary>
    public bool specificParkingFrequency = false;
    public bool IsTowing = false;
    public bool IsArresting = false;
    public bool IsTowingAllowed = false;

    /// <summary>
    /// A straight horizontal lane between two scene waypoints at
    /// "TrafficLanes/&lt;laneName&gt;/Waypoint 0" and "Waypoint 1". GameObject.Find returns null
    /// for a missing path, so the constructor throws if either waypoint is absent.
    /// </summary>
    public class Lane
    {
        public Vector3 start;
        public Vector3 end;
        public float length;
        /// <summary>
        /// Time.time of the last spawn on this lane, used by UpdateLane to measure the time elapsed
        /// since then.
        /// </summary>
        public float lastStart;
        /// <summary>
        /// Velocity of the car last spawned here; UpdateLane divides the lane length by its x
        /// value.
        /// </summary>
        public Vector3 lastSpeed;
        /// <summary>
        /// Time left before the lane may spawn again; it is counted down by Time.deltaTime and
        /// clamped at 0.
        /// </summary>
        public float cooldown;
        public string layer;
        public bool constantSpeed;
        public string name;

        public Lane(string laneName, string layerName)
        {
            name = laneName;

            start = GameObject.Find("TrafficLanes/" + laneName + "/Waypoint 0").transform.position;
            end = GameObject.Find("TrafficLanes/" + laneName + "/Waypoint 1").transform.position;
            // Only the horizontal distance counts. After this line the end point is put at the
            // start's height and both z values are zeroed, so the lane is flat in x.
            length = Mathf.Abs(end.x - start.x);
            end.y = start.y;
            start.z = 0.0f;
            end.z = 0.0f;
            // A non-zero starting speed keeps the first minimum-spawn-time division finite; 300
            // equals the default maxSpeed.
            lastSpeed = new Vector3(300f, 0.0f, 0.0f);
            lastStart = 0.0f;
            layer = layerName;
            constantSpeed = false;
        }
    }

    /// <summary>
    /// Speed of every parking-lane car. It is applied as -150 on x, so these cars move left; police
    /// and tow vehicles use 1.5 times this speed (225).
    /// </summary>
    public const float PARKING_LANE_SPEED = 150f;

    /// <summary>
    /// Upper bound of fast-lane speeds; each new car gets a speed between 0.75 and 1 times this
    /// value, which is 225 to 300 at the default.
    /// </summary>
    public float maxSpeed = 300;
    /// <summary>
    /// Multiplies the minimum spawn time in UpdateLane; raising it spaces fast-lane cars further
    /// apart.
    /// </summary>
    public float separation = 1f;
    /// <summary>
    /// Slots keyed by the number parsed from their object names. Several loops walk the keys 1 to
    /// Count, so the keys need to run contiguously from 1.
    /// </summary>
    public Dictionary<int, ParkingSlot> slots = new Dictionary<int, ParkingSlot>();

    public bool IsParkingDisallowed
    {
        get { return isparkingdisallowed; }
        set { isparkingdisallowed = value; }
    }

    public bool IsParkingLaneStopped
    {
        get { return isParkingLaneStopped; }
        set { isParkingLaneStopped = value; }
    }
    private bool isparkingdisallowed = false;
    /// <summary>
    /// Base delay between fast-lane spawns; UpdateLane scales it by a random 1 to 2 and divides it
    /// by the time-of-day car frequency.
    /// </summary>
    public float cooldown;
    /// <summary>
    /// Cars inside [viewportLeft - 150, viewportRight + 150] count as near the view for disposal
    /// and for the empty-lane check.
    /// </summary>
    private const float EDGE_MARGIN = 150f;

    public float leftEdge
    {
        get { return Game.Instance.gameCamera.viewportLeft - EDGE_MARGIN; }
    }

    public float rightEdge
    {
        get { return Game.Instance.gameCamera.viewportRight + EDGE_MARGIN; }
    }

    /// <summary>
    /// Cars placed or spawned by this manager on the parking lane. The unpark and crossing checks,
    /// DisposeUnseenCars and IsParkingLaneEmpty read this list.
    /// </summary>
    private List<TrafficCar> _runningCars = new List<TrafficCar>();
    /// <summary>
    /// Parked cars waiting to leave; Running_Tick dequeues and unparks at most one per tick.
    /// </summary>
    private SpecialQueue<TrafficCar> _unparkQueue = new SpecialQueue<TrafficCar>();
    private bool isParkingLaneStopped;

    /// <summary>
    /// Set by IsParkingAvailable, IsParkingAvailableForEventCar and the populate methods;
    /// CreateParkingCar reads it as the target slot.
    /// </summary>
    private ParkingSlot _availableSlot;
    public Lane parkingLane;
    private Lane _leftLane;
    private Lane _rightLane;
    /// <summary>
    /// Velocity for the next fast-lane car. It is chosen positive after each spawn, and its sign is
    /// applied only at spawn time.
    /// </summary>
    private Vector3 _newSpeed;

    private Action clearParkingLaneCallback;

    public bool isSpecificParkingCarInUse = false;
    /// <summary>
    /// Only set here, to false, in CreateSpecificParkingCar.
    /// </summary>
    public bool stopInitParkingLaneCars { get; private set; }
    public List<string> specificEventCarNames = new List<string>();
    public List<Car> specificEventCarComps = new List<Car>();
    public CarManager carManager { get; private set; }
    private List<GameObject> hiddenCars;
    /// <summary>
    /// Ticketed cars keyed by GetInstanceID, so the same car is stored once.
    /// </summary>
    public Dictionary<int, GameObject> CarsWithTicket { get; private set; }
    /// <summary>
    /// Slot that PopulateParkingSlots fills with the police car and that ReleaseSquadCar reads.
    /// </summary>
    private const int SQUADCAR_SLOT = 9;
    public float laneWidth;
    /// <summary>
    /// Indexed directly by GetMiddleSlot and searched by FindNearestMiddleSlot; neither method
    /// checks for an empty or null list.
    /// </summary>
    public List<GameObject> middleSlots;

    protected override void Awake()
    {
        base.Awake();
        // Registering in Awake makes Instance available to other objects' Start methods.
        Instance = this;
        initialState = TrafficManagerState.Running;
    }

    protected override void Update()
    {
        // base.Update runs the state machine tick. The fast lanes are updated after it, whatever
        // the state, so passing traffic keeps flowing while the parking lane is stopped.
        base.Update();
        if (!GameSettings.DisablePassingTraffic)
        {
            UpdateLane(_leftLane);
            UpdateLane(_rightLane);
        }
    }

    void Start()
    {
        // Everything else depends on this setup, so Start must run before any other public method
        // is used.
        CarsWithTicket = new Dictionary<int, GameObject>();
        parkingLane = new Lane("SlowLeftLane", "Lane1");
        _leftLane = new Lane("FastLeftLane", "Lane3");
        _rightLane = new Lane("FastRightLane", "Lane4");
        carManager = FindObjectOfType<CarManager>();
        _newSpeed = new Vector3(maxSpeed, 0.0f, 0.0f);
        // Distance between the two edges: the viewport width plus twice the 150 margin.
        laneWidth = Mathf.Abs(leftEdge - rightEdge);
        GameObject[] allParkingSlots = GameObject.FindGameObjectsWithTag("ParkingSlot");
        foreach (GameObject t in allParkingSlots)
        {
            ParkingSlot slot = t.GetComponent<ParkingSlot>();
            string name = t.name;
            int result = 0;
            // The last two characters of the name give the key, so a name ending in "07" maps to
            // slot 7. A name shorter than two characters makes Substring throw, and a repeated
            // number overwrites the earlier slot.
            if (int.TryParse(name.Substring(name.Length - 2), out result))
            {
                slots[result] = slot;
                slots[result].cooldown = 0.0f;
            }
            else
            {
                Debug.LogError("[Traffic Manager] Wrong number in slot name: " + name);
            }
        }
        // Fills _slotIndex with 1 to Count. This matches the dictionary keys only when the slot
        // numbers are contiguous from 1.
        for (int i = 0; i < slots.Count; i++)
        {
            _slotIndex.Add(i + 1);
        }
        ShuffleSlotIndex();

        IsTowingAllowed = true;
    }

    void OnDestroy()
    {
        StopAllCoroutines();
    }

    /// <summary>
    /// Names already pending are ignored. Otherwise the car waits at the parking-lane start, gets
    /// random times where none are set, has its slot reserved and is recorded in both parallel
    /// lists and in the save data.
    /// </summary>
    public void AddSpecificEventCar(string carname)
    {
        if (!specificEventCarNames.Contains(carname))
        {
            GameObject car = carManager.GetCar(carname);
            car.transform.position = parkingLane.start;

            car.transform.localScale = Vector3.one;
            Car comp = car.GetComponent<Car>();
            CarManager.Instance.UpdateParkingCarInfo(comp.info);
            comp.ChangeLayer(parkingLane.layer);
            if (comp.info.paidTime == 0)
            {
                // Unity's integer Random.Range excludes the maximum, so this gives 0 to 149.
                comp.info.paidTime = Random.Range(0, 150);
            }
            if (comp.info.parkTime == 0)
            {
                // Depends on paidTime: with paidTime 100 this picks 30 to 219.
                comp.info.parkTime = Random.Range(30, comp.info.paidTime + 120);
            }
            // Reserves by the slot's own number field, reached through the car's slot key.
            ReserveSlotForEventCars(slots[comp.info.slot].number);
            specificEventCarNames.Add(carname);
            specificEventCarComps.Add(comp);
            InGameSaveManager.AddSpecificEventCar(carname, comp.info.slot);
        }
    }

    /// <summary>
    /// Removes from both lists at the same index so that names and components stay paired.
    /// </summary>
    public void RemoveSpecificEventCar(string carname)
    {
        if (specificEventCarNames.Contains(carname))
        {
            int index = specificEventCarNames.IndexOf(carname);
            specificEventCarNames.RemoveAt(index);
            specificEventCarComps.RemoveAt(index);
        }
    }

    public void ReserveSlotForEventCars(int slotNum)
    {
        // A car already parked in the slot, with no tow truck on the way, is switched to
        // WaitForDriver.
        if (slots[slotNum].trafficCar != null && slots[slotNum].IsFull && !slots[slotNum].isTowCarComing)
        {
            slots[slotNum].trafficCar.CurrentState = TrafficCarState.WaitForDriver;
        }
        // The reservation keeps IsParkingAvailable from choosing this slot for random parking
        // cars.
        slots[slotNum].isReservedForEventCars = true;
    }

    public bool UnReserveSlotForEventCars(int slotNum)
    {
        slots[slotNum].isReservedForEventCars = false;
        return true;
    }

    public bool EnableTicketsForSlot(int slotNum)
    {
        // 0 means every slot, 1 to Count.
        if (slotNum == 0)
        {
            for (int i = 1; i <= slots.Count; i++)
            {
                slots[i].forceTicketsActivation = true;
            }
        }
        else
        {
            slots[slotNum].forceTicketsActivation = true;
        }
        return true;
    }

    public bool DisableTicketsForSlot(int slotNum)
    {
        // As in EnableTicketsForSlot, 0 clears the flag on every slot.
        if (slotNum == 0)
        {
            for (int i = 1; i <= slots.Count; i++)
            {
                slots[i].forceTicketsActivation = false;
            }
        }
        else
        {
            slots[slotNum].forceTicketsActivation = false;
        }
        return true;
    }

    /// <summary>
    /// Dispose cars on the parking lane that are outside the camera view and hence not visible.
    /// </summary>
    public void DisposeUnseenCars()
    {
        // Walks backwards because RemoveRunningCar shrinks the list during the loop.
        for (int i = _runningCars.Count - 1; i >= 0; i--)
        {
            // Only parking-lane cars still spawned from the "Cars" pool and not marked as event
            // cars are considered; those within the edge margins are kept so that no car vanishes
            // in view.
            if (_runningCars[i].isOnParkingLane && PoolManager.Pools["Cars"].IsSpawned(_runningCars[i].transform) && !_runningCars[i].isSpecificParkingCar)
            {
                if (_runningCars[i].myTransform.position.x >= leftEdge && _runningCars[i].myTransform.position.x <= rightEdge)
                {
                    continue;
                }
                _runningCars[i].ReleaseSlot();
                CarManager.DisposeCar(_runningCars[i].gameObject);
                RemoveRunningCar(_runningCars[i]);
            }
        }
    }

    public void HideParkingSlots()
    {
        foreach (KeyValuePair<int, ParkingSlot> entry in slots)
        {
            entry.Value.gameObject.SetActive(false);
        }
    }

    public void ShowParkingSlots()
    {
        foreach (KeyValuePair<int, ParkingSlot> entry in slots)
        {
            entry.Value.gameObject.SetActive(true);
            if (entry.Value.parkedCar != null)
            {
                entry.Value.parkedCar.gameObject.SetActive(true);
            }
        }
    }

    public void HideRunningCars()
    {
        // Cars in the Pass state stay visible; every other pooled car is deactivated and
        // remembered for ShowRunningCars.
        int n = PoolManager.Pools["Cars"].Count;
        hiddenCars = new List<GameObject>();
        for (int i = 0; i < n; i++)
        {
            if (PoolManager.Pools["Cars"][i] != null)
            {
                TrafficCar tc = PoolManager.Pools["Cars"][i].GetComponent<TrafficCar>();
                if (tc.CurrentState != TrafficCarState.Pass)
                {
                    hiddenCars.Add(tc.gameObject);
                    tc.gameObject.SetActive(false);
                }
            }
        }
    }

    public void ShowRunningCars()
    {
        // Reactivates and forgets every car hidden by the last HideRunningCars call; that call
        // must come first, because hiddenCars starts out null.
        for (int i = hiddenCars.Count - 1; i >= 0; i--)
        {
            hiddenCars[i].SetActive(true);
            hiddenCars.RemoveAt(i);
        }

    }

    public void SetCooldown(ParkingSlot slot)
    {
        int result = 0;
        // Parses the slot number from the name in the same way as Start; a failed parse leaves 0.
        int.TryParse((slot.name).Substring((slot.name).Length - 2), out result);
        // Random between the table value and twice it for that slot number: an entry of 6 gives 6
        // to 12. The table has 18 entries, so slot numbers above 17 throw.
        slots[result].cooldown = Random.Range(_cooldowns[(result)], _cooldowns[(result)] * 2);
    }

    public void QueueForUnparking(TrafficCar car)
    {
        _unparkQueue.Enqueue(car);
    }

    /// <summary>
    /// Moves the car to the back of the queue so that other cars get to unpark first.
    /// </summary>
    public void PostponeUnparking(TrafficCar car)
    {
        _unparkQueue.Remove(car);
        _unparkQueue.Enqueue(car);
    }

    readonly float _minDistBetweenCarsToUnpark = 300f;
    readonly float[] _cooldowns = { 0f, 1f, 1f, 1f, 1f, 6f, 6f, 1f, 6f, 1f, 1f, 6f, 1f, 1f, 1f, 6f, 1f, 1f };

    /// <summary>
    /// Blocks unparking while the lane is stopped, or when another parking-lane car lies in the x
    /// window (go.x - 125, go.x + 300). A car at 1000 is blocked by cars between 875 and 1300, the
    /// side from which left-moving traffic comes.
    /// </summary>
    public bool CanUnpark(GameObject go)
    {
        if (IsParkingLaneStopped)
        {
            return false;
        }
        for (int i = 0; i < _runningCars.Count; i++)
        {
            TrafficCar tc = _runningCars[i];

            if (tc.gameObject.GetInstanceID() == go.GetInstanceID())
            {
                continue;
            }

            if ((tc.isOnParkingLane && tc.transform.position.x > go.transform.position.x - 125f && Mathf.Abs(go.transform.position.x - tc.transform.position.x) < _minDistBetweenCarsToUnpark))
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Same test as CanUnpark with a 150 rear margin, giving the window (x - 150, x + 300), and
    /// with no car skipped.
    /// </summary>
    public bool CanGarbagemanCrossStreet(Vector3 garbageManPosition)
    {
        if (IsParkingLaneStopped)
        {
            return false;
        }
        for (int i = 0; i < _runningCars.Count; i++)
        {
            TrafficCar tc = _runningCars[i];

            if ((tc.isOnParkingLane && tc.transform.position.x > garbageManPosition.x - 150f && Mathf.Abs(garbageManPosition.x - tc.transform.position.x) < _minDistBetweenCarsToUnpark))
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Null, inactive, off-lane and parked cars are ignored. A moving event car makes the lane
    /// non-empty wherever it is, and any other car counts only within the edge margins.
    /// </summary>
    public bool IsParkingLaneEmpty()
    {
        for (int i = 0; i < _runningCars.Count; i++)
        {
            TrafficCar tc = _runningCars[i];
            if (tc == null)
            {
                continue;
            }
            if (!tc.isActiveAndEnabled)
            {
                continue;
            }
            if (!tc.isOnParkingLane)
            {
                continue;
            }
            if (tc.isParked)
            {
                continue;
            }
            if (tc.isSpecificParkingCar)
            {
                return false;
            }
            if (tc.transform.position.x >= leftEdge && tc.transform.position.x <= rightEdge)
            {
                
                return false;
            }
        }
        return true;
    }

    public void Unparked()
    {
        // Writes currentState directly, returning the state machine to Running.
        currentState = TrafficManagerState.Running;
    }

    public void ReleaseSquadCar()
    {
        // Throws unless slot 9 holds a parked car with a TrafficCar component.
        slots[SQUADCAR_SLOT].parkedCar.GetComponent<TrafficCar>().CurrentState = TrafficCarState.WaitForQueue;
    }

    public void PopulateParkingSlots()
    {
        Lane lane = parkingLane;
        int carsPopulated = 0;
        GameObject car;
        // Only slots 8, 9 and 11 are considered, because 7 and 10 are skipped.
        for (int i = 7; i <= 11; i++)
        {
            if(i == 7 || i == 10)
            {
                continue;
            }
            // Non-police slots fill until DaysHandler.InitiallyParked() cars have been placed, and
            // the police car is not counted. With a value of 1, slot 8 is filled, slot 9 gets the
            // police car and slot 11 is skipped; with 0 only slot 9 is filled.
            if (i != SQUADCAR_SLOT && carsPopulated == DaysHandler.InitiallyParked())
            {
                continue;
            }

            _availableSlot = slots[i];

            if (i == 9)
            {
                // Hard coded: Police car spawn in slot 9
                car = carManager.GetCar("police");
                if (car == null)
                {
                    car = carManager.GetRandomCarToPark();
                }
            }
            else
            {
                car = carManager.GetRandomCarToPark();
                Car carComp = car.GetComponent<Car>();
                car.GetComponent<EngineSound>().audible = true;
                carComp.info.parkTime = Random.Range(60, 240);
                carsPopulated++;
            }

            car.transform.localScale = Vector3.one;
            TrafficCar tc = car.GetComponent<TrafficCar>();
            // The car is placed directly at the slot's parking position and marks the slot full;
            // its leftward speed and lane end are set for when it leaves.
            tc.end = lane.end;
            tc.transform.position = _availableSlot.parkingPosition.position;
            tc.slot = _availableSlot;
            tc.slot.IsFull = true;
            tc.speed = new Vector3(-PARKING_LANE_SPEED, 0.0f, 0.0f);
            if (i == 9)
            {
                tc.CurrentState = TrafficCarState.Police;
            }
            else
            {
                tc.CurrentState = TrafficCarState.Parked;
            }
            car.GetComponent<Car>().ChangeLayer("Parking");
            AddRunningCar(tc);
        }
        Debug.Log("[Traffice Manager] # of initally parked cars: " + carsPopulated);
    }

    public void PopulateParkingSlotsFromSave()
    {
        Lane lane = parkingLane;
        GameObject car;
        int count = 0;
        foreach (KeyValuePair<int, ParkingSlot> entry in slots)
        {
            if (entry.Value == null)
            {
                continue;
            }
            entry.Value.forceTicketsActivation = InGameSaveManager.DataToSave.SL[entry.Key].forceTicketActivation;
            entry.Value.isReservedForEventCars = InGameSaveManager.DataToSave.SL[entry.Key].isReservedForEventCar;
            _availableSlot = entry.Value;

            // "NO_CAR" marks a slot saved empty; the slot's flags are still restored.
            if (InGameSaveManager.DataToSave.SL[entry.Key].nametoSpawn == "NO_CAR")
            {
                continue;
            }

            car = carManager.GetCarToPark(InGameSaveManager.DataToSave.SL[entry.Key].nametoSpawn, InGameSaveManager.DataToSave.SL[entry.Key].info);
            Car carData = car.GetComponent<Car>();
            carData.GetComponent<EngineSound>().audible = true;
            carData.info.parkTime = InGameSaveManager.DataToSave.SL[entry.Key].parkTime;
            count++;

            car.transform.localScale = Vector3.one;

            carData.isSearched = InGameSaveManager.DataToSave.SL[entry.Key].isSearched;

            TrafficCar tc = car.GetComponent<TrafficCar>();
            tc.end = lane.end;
            tc.transform.position = _availableSlot.parkingPosition.position;
            tc.slot = _availableSlot;
            tc.slot.IsFull = true;
            tc.speed = new Vector3(-PARKING_LANE_SPEED, 0.0f, 0.0f);
            if (car.GetComponent<TrafficCar>() != null)
            {
                car.GetComponent<TrafficCar>().isSpecificParkingCar = InGameSaveManager.DataToSave.SL[entry.Key].isSpecifingParkingCar;
            }

            // Ticketed cars are registered for towing checks and show their ticket object again.
            if (InGameSaveManager.DataToSave.SL[entry.Key].isTicketed)
            {
                AddCarWithTicket(car);
                carData.ticket.SetActive(true);
            }
            tc.CurrentState = TrafficCarState.Parked;
            car.GetComponent<Car>().ChangeLayer("Parking");
            AddRunningCar(tc);
        }
    }

    public void AddRunningCar(TrafficCar car)
    {
        _runningCars.Add(car);
    }

    public void RemoveRunningCar(TrafficCar car)
    {
        _runningCars.Remove(car);
    }

    #region Private Methods
    List<int> _slotIndex = new List<int>();

    /// <summary>
    /// Fisher–Yates shuffle: each position swaps with a random position from itself to the end, and
    /// the integer Random.Range excludes Count. With three entries, position 0 swaps with 0, 1 or
    /// 2, then position 1 with 1 or 2.
    /// </summary>
    void ShuffleSlotIndex()
    {
        for (var i = 0; i < _slotIndex.Count - 1; i++)
        {
            int rnd = Random.Range(i, _slotIndex.Count);
            int temp = _slotIndex[rnd];
            _slotIndex[rnd] = _slotIndex[i];
            _slotIndex[i] = temp;
        }
    }

    GameObject laneRandomCar;
    TrafficCar laneTrafficCar;
    /// <summary>
    /// Spawns when the new car's travel time plus the time since the last spawn exceeds the last
    /// car's travel time times separation, so a new car cannot finish the lane before the previous
    /// one. With length 3000, last speed 300 and separation 1, the minimum is 10; a new speed of
    /// 250 gives 12 and spawns at once, while 400 gives 7.5 and waits 2.5 more.
    /// </summary>
    void UpdateLane(Lane lane)
    {

        lane.cooldown = Mathf.Max(0, lane.cooldown - Time.deltaTime);
        if (lane.cooldown > 0) return;
        float minSpawnTime = lane.length / Mathf.Abs(lane.lastSpeed.x) * separation;
        float laneTime = lane.length / (_newSpeed.x) + (Time.time - lane.lastStart);
        if (laneTime > minSpawnTime)
        {
            // Mathf.Sign returns 1 for zero, so a lane with equal x ends gets sign 1. Cars with
            // sign -1 are turned 180 degrees about y.
            float sign = Mathf.Sign(lane.start.x - lane.end.x);
            _newSpeed.x *= sign;
            lane.lastStart = Time.time;
            lane.lastSpeed = _newSpeed;
            laneRandomCar = carManager.GetRandomCar(lane.name);
            laneRandomCar.GetComponent<Car>().ChangeLayer(lane.layer);
            laneRandomCar.transform.position = lane.start;
            laneRandomCar.transform.eulerAngles = (sign < 0) ? new Vector3(0, 180, 0) : Vector3.zero;
            laneTrafficCar = laneRandomCar.GetComponent<TrafficCar>();
            laneTrafficCar.cldr.enabled = false;
            laneTrafficCar.end = lane.end;
            laneTrafficCar.speed = _newSpeed;
            laneTrafficCar.CurrentState = TrafficCarState.Pass;
            // With cooldown 2 and a frequency of 2 this gives 1 to 2.
            lane.cooldown = this.cooldown * Random.Range(1.0f, 2.0f) / TimeOfDay.GetCarSpawnFrequency();
            _newSpeed = new Vector3(Random.Range(maxSpeed * 0.75f, maxSpeed), 0.0f, 0.0f);
        }
    }

    bool IsSlotAvailable(int num)
    {
        ParkingSlot slot = slots[num];
        // Free means not full, no car heading there, cooldown finished and not reserved for an
        // event car.
        if (!slot.IsFull && !slot.isCarComing && slot.cooldown == 0 && !slot.isReservedForEventCars)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Counts slots 1 to Count that are full and whose parked car can be ticketed.
    /// </summary>
    public int GetUsedSlots()
    {
        int result = 0;
        for (int num = 1; num <= slots.Count; num++)
        {
            ParkingSlot slot = slots[num];
            if (slot.IsFull && slot.parkedCar != null && slot.parkedCar.CanBeTicketed())
            {
                result++;
            }
        }
        return result;
    }

    /// <summary>
    /// Scans slots in shuffled order and writes the first free one into _availableSlot. It then
    /// reshuffles so that the next pick is again random.
    /// </summary>
    bool IsParkingAvailable()
    {
        if (IsParkingDisallowed)
        {
            return false;
        }
        for (int i = 0; i < _slotIndex.Count; i++)
        {
            ParkingSlot slot = slots[_slotIndex[i]];
            if (!slot.IsFull && !slot.isCarComing && slot.cooldown == 0 && !slot.isReservedForEventCars)
            {
                _availableSlot = slot;
                ShuffleSlotIndex();
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Event cars go to slots reserved for them, so cooldown and reservation are not checked here.
    /// </summary>
    bool IsSpecificSlotAvailableForEventCar(int num)
    {
        ParkingSlot slot = slots[num];
        if (!slot.IsFull && !slot.isCarComing)
        {
            return true;
        }
        return false;
    }

    bool IsParkingAvailableForEventCar()
    {
        for (int i = 0; i < _slotIndex.Count; i++)
        {
            ParkingSlot slot = slots[_slotIndex[i]];
            if (!slot.IsFull && !slot.isCarComing)
            {
                _availableSlot = slot;
                ShuffleSlotIndex();
                return true;
            }
        }
        return false;
    }

    public void AddCarWithTicket(GameObject obj)
    {
        int instanceId = obj.GetInstanceID();
        if (!CarsWithTicket.ContainsKey(instanceId))
        {
            CarsWithTicket[instanceId] = obj;
        }
    }

    /// <summary>
    /// True only when towing is allowed, no tow is under way, the lane is running, and a ticketed
    /// car is strictly inside the camera viewport, without the edge margin.
    /// </summary>
    public bool CheckVisibleCarsWithTickets()
    {
        if (!IsTowingAllowed)
        {
            return false;
        }
        if (Instance.IsTowing)
        {
            return false;
        }
        if (IsParkingLaneStopped)
        {
            return false;
        }
        foreach (var entry in CarsWithTicket)
        {
            if ((entry.Value.transform.position.x > Game.Instance.gameCamera.viewportLeft) && (entry.Value.transform.position.x < Game.Instance.gameCamera.viewportRight))
            {
                return true;
            }
        }
        return false;
    }

    public void RemoveCarWithTicket(GameObject obj)
    {
        int instanceId = obj.GetInstanceID();
        if (CarsWithTicket.ContainsKey(instanceId))
        {
            CarsWithTicket.Remove(instanceId);
        }
    }

    public void CallPoliceCar(GameObject slot)
    {
        Lane lane = parkingLane;
        GameObject policeCar = carManager.GetCar("police");
        policeCar.name = "policeCar";
        policeCar.SetActive(true);
        policeCar.GetComponent<Car>().ChangeLayer(lane.layer);
        // Enters 200 beyond the right edge at lane height and drives left toward the given slot
        // with its siren on.
        policeCar.transform.position = new Vector2(Instance.rightEdge + 200.0f, lane.start.y);
        policeCar.transform.localScale = Vector3.one;
        TrafficCar tc = policeCar.GetComponent<TrafficCar>();
        tc.isOnParkingLane = true;
        PoliceCar pc = policeCar.AddComponent<PoliceCar>();
        pc.end = lane.end;
        pc.park = slot.transform.position;
        pc.speed = new Vector3(-PARKING_LANE_SPEED * 1.5f, 0.0f, 0.0f);
        Sounds.PostEvent("Play_Siren_Loop", policeCar.gameObject);
        pc.siren = true;
        pc.CurrentState = PoliceCarState.ArrestCarInit;
    }

    public void CallTowCar(ParkingSlot slot)
    {
        Lane lane = parkingLane;
        GameObject towingTruck = carManager.GetCar("towing");
        towingTruck.transform.position = new Vector2(Instance.rightEdge, lane.start.y);
        towingTruck.transform.localScale = Vector3.one;
        towingTruck.GetComponent<Car>().ChangeLayer("Lane1");
        TrafficCar towingTrk = towingTruck.GetComponent<TrafficCar>();
        Collider2D targetColl = slot.parkedCar.GetComponent<Collider2D>();
        Collider2D towingColl = towingTruck.GetComponent<Collider2D>();
        targetColl.enabled = true;
        towingColl.enabled = true;
        towingTrk.isOnParkingLane = true;
        // Stops the truck beside the parked car's left side: a car at x 500 with width 100 and a
        // truck 160 wide gives x 370. Both colliders are enabled first so their bounds are usable;
        // slot.parkedCar must be set.
        Vector2 truckPark = new Vector2(slot.parkedCar.transform.position.x - targetColl.bounds.size.x / 2 - towingColl.bounds.size.x / 2, towingTruck.transform.position.y);
        TowCar towCar = towingTruck.AddComponent<TowCar>();
        towCar.carForLift = slot.parkedCar;
        towCar.end = lane.end;
        towCar.park = truckPark;
        towCar.speed = new Vector3(-PARKING_LANE_SPEED * 1.5f, 0.0f, 0.0f);
        towCar.carForLift = slot.parkedCar;
        towCar.CurrentState = TowCarState.Approach;
    }

    public void CallDumpTruck(GameObject slot)
    {
        Lane lane = parkingLane;
        GameObject newTruck = carManager.GetCar("dump_truck");
        newTruck.GetComponent<Car>().ChangeLayer("Lane1_5");
        newTruck.transform.position = new Vector2(lane.start.x, lane.start.y - 10.0f);
        newTruck.transform.localScale = Vector3.one;
        newTruck.GetComponent<TrafficCar>().isOnParkingLane = true;
        newTruck.GetComponent<Collider2D>().enabled = true;
        // Parks with the truck's centre half its width left of the slot; the truck's existing
        // DumpTruck component is used and registered with GarbageManager.
        Vector2 parkPos = new Vector2(slot.transform.position.x - newTruck.GetComponent<Collider2D>().bounds.size.x / 2, newTruck.transform.position.y);
        DumpTruck dt = newTruck.GetComponent<DumpTruck>();
        GarbageManager.Instance.truck = dt;
        dt.parkPos = parkPos;
        dt.ChangeState(DumpTruckState.Move);
    }

    public IEnumerator CallFireTruck(Fire fireManager, GameObject slot)
    {
        // Waits, polling every 0.5 seconds, until no other lane clearing is under way, then claims
        // the lane. IsParkingLaneStopped stays true when this coroutine ends.
        while (IsParkingLaneStopped)
        {
            yield return new WaitForSeconds(0.5f);
        }
        IsParkingLaneStopped = true;
        DisposeUnseenCars();
        while (!IsParkingLaneEmpty())
        {
            yield return new WaitForSeconds(0.5f);
        }
        Lane lane = parkingLane;
        GameObject newTruck = carManager.GetCar("fireengine");
        newTruck.GetComponent<Car>().ChangeLayer("Lane1_5");
        newTruck.transform.position = new Vector2(lane.start.x - 25, lane.start.y);
        newTruck.transform.localScale = Vector3.one;
        newTruck.GetComponent<TrafficCar>().isOnParkingLane = true;
        newTruck.GetComponent<Collider2D>().enabled = true;
        Sounds.PostEvent("Play_Siren_Loop", newTruck.gameObject);
        // Parks a full truck width left of the slot's x.
        Vector2 parkPos = new Vector2(slot.transform.position.x - newTruck.GetComponent<Collider2D>().bounds.size.x, newTruck.transform.position.y);
        FireTruck ft = newTruck.AddComponent<FireTruck>();
        ft.fireManager = fireManager;
        ft.parkingPos = parkPos;
        ft.ChangeState(FireTruckState.Approach);
    }

    /// <summary>
    /// Compares x distance only. It returns null when the list is empty or no slot lies within
    /// 10000.
    /// </summary>
    public GameObject FindNearestMiddleSlot(Vector3 pos)
    {
        GameObject result = null;
        float minDist = 10000.0f;
        for (int i = 0; i < middleSlots.Count; i++)
        {
            GameObject slot = middleSlots[i];
            float dist = Mathf.Abs(slot.transform.position.x - pos.x);
            if (dist < minDist)
            {
                minDist = dist;
                result = slot;
            }
        }
        return result;
    }

    public GameObject GetMiddleSlot(int num)
    {
        return middleSlots[num];
    }

    /// <summary>
    /// Does nothing while the lane is stopped. One queued unpark runs before the cooldown check, so
    /// unparking is not throttled by spawn cooldowns.
    /// </summary>
    void Running_Tick()
    {
        if (IsParkingLaneStopped)
        {
            return;
        }
        if (_unparkQueue.Count > 0)
        {
            TrafficCar car = _unparkQueue.Dequeue();
            car.Unpark();
        }

        Lane lane = parkingLane;
        lane.cooldown = Mathf.Max(0, lane.cooldown - Time.deltaTime);
        if (lane.cooldown > 0)
        {
            return;
        }
        
        // Pending event cars come first. The first one whose slot is free is sent in, and if none
        // can go a passing car keeps the lane busy instead.
        if (AnySpecificCarAwaits())
        {
            bool result = false;
            for (int index = 0; index < specificEventCarComps.Count; index++)
            {
                if (IsSpecificSlotAvailableForEventCar(specificEventCarComps[index].info.slot))
                {
                    result = true;
                    CreateSpecificParkingCar(specificEventCarComps[index]);
                    // Both lists are changed at the same index. This assumes specificEventCarComps
                    // and specificEventCarNames stay in step, which RemoveSpecificEventCar also
                    // keeps by removing from both lists.
                    specificEventCarComps.RemoveAt(index);
                    specificEventCarNames.RemoveAt(index);
                    break;
                }
            }
            if (!result)
            {
                CreatePassingCar(lane);
            }
        }
        else if (IsParkingAvailable() && !GameLevelController.IsSpeedUpScale)
        {
            CreateParkingCar(lane);
        }
        else
        {
            CreatePassingCar(lane);
        }
    }

    bool AnySpecificCarAwaits()
    {
        return specificEventCarNames.Count > 0;
    }

    /// <summary>
    /// A car that drives through the parking lane without stopping, with its collider off; it
    /// leaves a cooldown of 3 to 4.
    /// </summary>
    private void CreatePassingCar(Lane lane)
    {
        GameObject newCar = carManager.GetRandomCar(lane.name);
        newCar.GetComponent<Car>().ChangeLayer(lane.layer);
        newCar.transform.position = lane.start;
        newCar.transform.localScale = Vector3.one;
        TrafficCar tc = newCar.GetComponent<TrafficCar>();
        tc.cldr.enabled = false;
        tc.isOnParkingLane = true;
        tc.end = lane.end;
        tc.slot = null;
        tc.speed = new Vector3(-PARKING_LANE_SPEED, 0.0f, 0.0f);
        tc.CurrentState = TrafficCarState.LOPass;

        lane.cooldown = Random.Range(3.0f, 4.0f);
    }

    /// <summary>
    /// Relies on IsParkingAvailable having set _availableSlot in the same tick. The car approaches
    /// the first waypoint of that slot's parking path.
    /// </summary>
    private void CreateParkingCar(Lane lane)
    {
        GameObject newCar = carManager.GetRandomCarToPark();
        newCar.GetComponent<Car>().ChangeLayer(lane.layer);
        newCar.transform.position = lane.start;
        newCar.transform.localScale = Vector3.one;
        TrafficCar tc = newCar.GetComponent<TrafficCar>();
        tc.cldr.enabled = true;
        tc.isOnParkingLane = true;
        tc.end = lane.end;
        tc.park = this._availableSlot.parkingPath.waypoints[0].position;
        tc.slot = _availableSlot;
        tc.speed = new Vector3(-PARKING_LANE_SPEED, 0.0f, 0.0f);
        tc.CurrentState = TrafficCarState.Approach;
        newCar.GetComponent<EngineSound>().audible = true;

        if (!specificParkingFrequency)
        {
            lane.cooldown = Random.Range(3.0f, 4.0f);
        }
        else
        {
            lane.cooldown = 3.5f / TimeOfDay.GetParkingCarSpawnFrequency();
        }
    }

    /// <summary>
    /// Reuses the car that AddSpecificEventCar already placed at the lane start instead of fetching
    /// a new one. The isSpecificParkingCar flag keeps DisposeUnseenCars from removing it and makes
    /// IsParkingLaneEmpty wait for it.
    /// </summary>
    private void CreateSpecificParkingCar(Car carComp)
    {
        Debug.Log("[Traffic Manager] CreateSpecificParkingCar: " + carComp.name, carComp.gameObject);
        Lane lane = parkingLane;
        Car newCarComp = carComp;
        TrafficCar tc;
        ParkingSlot selectedSlot = slots[carComp.info.slot];
        tc = newCarComp.GetComponent<TrafficCar>();
        tc.cldr.enabled = true;
        tc.isOnParkingLane = true;
        tc.end = parkingLane.end;
        tc.park = selectedSlot.parkingPath.waypoints[0].position;
        tc.slot = selectedSlot;
        tc.speed = new Vector3(-PARKING_LANE_SPEED, 0.0f, 0.0f);
        tc.CurrentState = TrafficCarState.Approach;
        newCarComp.GetComponent<EngineSound>().audible = true;

        lane.cooldown = Random.Range(3.0f, 4.0f);
        tc.isSpecificParkingCar = true;
        stopInitParkingLaneCars = false;
    }

    /// <summary>
    /// Waits, polling every second, for any other clearing to finish, then stops the lane and waits
    /// until it is empty before invoking the callback. IsParkingLaneStopped is left true.
    /// </summary>
    public IEnumerator ClearParkingLane(Action methodCallback)
    {
        clearParkingLaneCallback = methodCallback;
        while (IsParkingLaneStopped)
        {
            yield return new WaitForSeconds(1.0f);
        }
        IsParkingLaneStopped = true;
        DisposeAllCarsOnParkingLane();
        while (!IsParkingLaneEmpty())
        {
            yield return new WaitForSeconds(1.0f);
        }
        if (clearParkingLaneCallback != null)
        {
            clearParkingLaneCallback();
        }
    }

    /// <summary>
    /// Only cars outside the edge margins are removed; visible ones keep driving and are waited for
    /// by IsParkingLaneEmpty.
    /// </summary>
    private void DisposeAllCarsOnParkingLane()
    {
        DisposeUnseenCars();
    }
    #endregion
}
