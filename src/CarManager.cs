/*
 * Loads the car table once on Awake into rows keyed by NAME and a list of the names whose KIND is
 * random. On the first spawn, EnsureTemplates builds one inactive template object per row and
 * registers each one, plus an exhaust, as pool prefabs. Spawn then takes a clone from the Cars
 * pool and attaches a CarInfo copied from the row. The Get methods differ in which row they pick
 * and in whether UpdateParkingCarInfo rolls the open fields and counts them in Globals.CarStats.
 * The remaining public methods walk TrafficManager's full parking slots to set outlines, send
 * wanted cars away, find a thief's target and split registration strings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BehaviorDesigner.Runtime;
using Newtonsoft.Json;
using PathologicalGames;
using SWS;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// Car factory: reads the cars table (Beat Cop Data/CarsDB), builds one template per row in the
/// "Cars" pool, spawns cars with a fresh CarInfo, randomizes parking cars by the day's odds, and
/// answers the outline, thief and plate questions about parked cars.
/// </summary>
public class CarManager : MonoBehaviour
{
	/// <summary>
	/// One object of the CarsDB array as Json.NET reads it; the property names are the column keys,
	/// and a list column that is absent stays null until InfoFromRow turns it into an empty list.
	/// </summary>
	public class CarsRow
	{
		public string NAME { get; set; }
		public string KIND { get; set; }
		public string MODEL { get; set; }
		public string SPRITE { get; set; }
		public string LIGHTS_SET { get; set; }
		public string DRIVER { get; set; }
		public string GOAL { get; set; }
		public int SLOT { get; set; }
		public int PARK_TIME { get; set; }
		public int PAID_TIME { get; set; }
		public string REGISTRATION { get; set; }
		public string LIGHTS { get; set; }
		public string TIRES { get; set; }
		public List<string> PASSENGERS { get; set; }
		public string CONTRABAND { get; set; }
		public bool WANTED { get; set; }
		public int DISPUTE_CHANCE { get; set; }
		public List<string> DISPUTE_VALID { get; set; }
		public List<string> DISPUTE_INVALID { get; set; }
		public List<string> PARK_REWARDS { get; set; }
		public List<string> PLATES_REWARDS { get; set; }
		public List<string> TIRES_REWARDS { get; set; }
		public List<string> LIGHTS_REWARDS { get; set; }
		public List<string> TOW_REWARDS { get; set; }
		public List<string> TICKET_REWARDS { get; set; }
		public List<string> LEAVE_REWARDS { get; set; }
		public List<string> SEARCH_REWARDS { get; set; }
		public List<string> SEARCH_PENALTIES { get; set; }
	}

	/// <summary>
	/// Set by Awake and cleared only by the same object's OnDestroy, so a later CarManager replaces
	/// it and a stale one going away leaves it alone.
	/// </summary>
	public static CarManager Instance { get; private set; }

	private const string POOL = "Cars";
	private const string RANDOM = "random";
	private const string OKAY = "okay";
	private const string BAD = "bad";
	// Characters of CarInfo.tireSet: each names one of the player's tire images.
	private const char GOOD_TIRE = 'g';
	private const char BAD_TIRE = 'b';
	/// <summary>
	/// Prefixes for RandomRegistration; GetRegistrationState reads them back from before the colon.
	/// </summary>
	private static readonly string[] States = { "NY", "NJ", "PA", "CT" };

	/// <summary>
	/// Keyed by NAME, so a repeated NAME keeps the last row. Each random row adds its name to
	/// randomCars, so a repeated random name is listed more than once and picked more often.
	/// </summary>
	private readonly Dictionary<string, CarsRow> rows = new Dictionary<string, CarsRow>();
	private readonly List<string> randomCars = new List<string>();
	/// <summary>
	/// Set before the build starts, so templates are made at most once even if building throws
	/// partway.
	/// </summary>
	private bool templatesBuilt;

	private void Awake()
	{
		Instance = this;
		// Loading here lets the Get methods check names from the start, while nothing is built
		// until the first spawn.
		LoadCars();
	}

	private void OnDestroy()
	{
		if (Instance == this)
		{
			Instance = null;
		}
	}

	private void LoadCars()
	{
		TextAsset json = Resources.Load<TextAsset>("Beat Cop Data/CarsDB");
		if (json == null)
		{
			Debug.LogError("[Cars] Error loading CarsDB JSON data");
			return;
		}
		foreach (CarsRow row in JsonConvert.DeserializeObject<List<CarsRow>>(json.text))
		{
			// A row without a NAME cannot be keyed or pooled, so it is skipped.
			if (string.IsNullOrEmpty(row.NAME))
			{
				Debug.LogError("[Cars] Row without NAME in CarsDB");
				continue;
			}
			rows[row.NAME] = row;
			if (row.KIND == RANDOM)
			{
				randomCars.Add(row.NAME);
			}
		}
		Debug.Log("[Cars] Loaded " + rows.Count + " cars, " + randomCars.Count + " random");
	}

	/// <summary>
	/// The templates are made at the first spawn, once the scene (and its parking trees) is set up.
	/// </summary>
	private void EnsureTemplates()
	{
		if (templatesBuilt)
		{
			return;
		}
		templatesBuilt = true;
		// Both the Cars and Exhausts pools must exist by the first spawn.
		SpawnPool pool = PoolManager.Pools[POOL];
		foreach (CarsRow row in rows.Values)
		{
			// Each inactive template becomes the prefab that the pool clones when Spawn asks for
			// that NAME.
			pool.prefabs[row.NAME] = BuildTemplate(row).transform;
		}
		// One exhaust template serves all cars and is registered under the name Exhaust in its own
		// pool.
		PoolManager.Pools["Exhausts"].prefabs["Exhaust"] = BuildExhaust().transform;
	}

	public GameObject GetCar(string carName)
	{
		CarsRow row;
		// An unknown or null name logs an error and returns null, so callers must check the
		// result.
		if (carName == null || !rows.TryGetValue(carName, out row))
		{
			Debug.LogError("[Cars] No car named " + carName);
			return null;
		}
		GameObject car = Spawn(row.NAME, InfoFromRow(row));
		// Rolls the open fields but passes false, so this car is left out of Globals.CarStats.
		UpdateParkingCarInfo(car.GetComponent<Car>().info, false);
		return car;
	}

	public GameObject GetRandomCar(string laneName)
	{
		if (randomCars.Count == 0)
		{
			Debug.LogError("[Cars] No random cars for lane " + laneName);
			return null;
		}
		// Every random row is equally likely; laneName is only used in the error message.
		string carName = randomCars[Random.Range(0, randomCars.Count)];
		GameObject car = Spawn(carName, InfoFromRow(rows[carName]));
		UpdateParkingCarInfo(car.GetComponent<Car>().info, false);
		return car;
	}

	public GameObject GetRandomCarToPark()
	{
		if (randomCars.Count == 0)
		{
			Debug.LogError("[Cars] No random cars to park");
			return null;
		}
		string carName = randomCars[Random.Range(0, randomCars.Count)];
		CarInfo info = InfoFromRow(rows[carName]);
		// Counted in Globals.CarStats, unlike cars from GetCar and GetRandomCar.
		UpdateParkingCarInfo(info);
		// A zero from the table counts as unset. paidTime is rolled in 0 to 149, then parkTime
		// from 30 up to paidTime + 119; for example, paidTime 60 gives parkTime 30 to 179.
		if (info.paidTime == 0)
		{
			info.paidTime = Random.Range(0, 150);
		}
		if (info.parkTime == 0)
		{
			info.parkTime = Random.Range(30, info.paidTime + 120);
		}
		return Spawn(carName, info);
	}

	/// <summary>
	/// A car restored from a save keeps the saved info as it was.
	/// </summary>
	public GameObject GetCarToPark(string carName, CarInfo info)
	{
		if (carName == null || !rows.ContainsKey(carName))
		{
			Debug.LogError("[Cars] No car named " + carName);
			return null;
		}
		// Saved info is attached as is, with no rolls and no counting. A null info takes the row's
		// values unrolled, so fields the table left as random keep that text.
		return Spawn(carName, info ?? InfoFromRow(rows[carName]));
	}

	public void UpdateParkingCarInfo(CarInfo info)
	{
		UpdateParkingCarInfo(info, true);
	}

	/// <summary>
	/// Rolls the fields the table leaves to chance ("random" or empty): tires and lights by the
	/// day's odds, plates, and the per-tire and per-lamp detail that matches them.
	/// </summary>
	private void UpdateParkingCarInfo(CarInfo info, bool count)
	{
		// Fields left empty or random are rolled against the day's odds. With odds of 33,
		// Random.Range(0, 100) gives 0 to 99, so the values 0 to 32 (33 in 100) make the part bad.
		DaysHandler.CarRandoms odds = DayOdds();
		if (string.IsNullOrEmpty(info.tires) || info.tires == RANDOM)
		{
			info.tires = Random.Range(0, 100) < odds.tires ? BAD : OKAY;
		}
		if (string.IsNullOrEmpty(info.lights) || info.lights == RANDOM)
		{
			info.lights = Random.Range(0, 100) < odds.lights ? BAD : OKAY;
		}
		// Only the registration is matched without regard to case.
		if (string.IsNullOrEmpty(info.registration) || info.registration.ToLower() == RANDOM)
		{
			info.registration = RandomRegistration();
		}
		// A tire set of four or more characters is kept. Otherwise it is rebuilt as four good
		// tires, with one random wheel turned bad whenever tires is not okay, for example gbgg.
		if (string.IsNullOrEmpty(info.tireSet) || info.tireSet.Length < 4)
		{
			char[] set = { GOOD_TIRE, GOOD_TIRE, GOOD_TIRE, GOOD_TIRE };
			if (info.tires != OKAY)
			{
				set[Random.Range(0, 4)] = BAD_TIRE;
			}
			info.tireSet = new string(set);
		}
		// The light detail is always made anew, unlike the tire set. When lights is not okay,
		// exactly one of the four lamps is switched off.
		info.lightSet = new CarInfo.LightSet();
		if (info.lights != OKAY)
		{
			switch (Random.Range(0, 4))
			{
				case 0: info.lightSet.frontL = false; break;
				case 1: info.lightSet.frontR = false; break;
				case 2: info.lightSet.rearL = false; break;
				default: info.lightSet.rearR = false; break;
			}
		}
		if (count)
		{
			Globals.CarStats.spawned++;
			// Anything but okay counts as bad here, matching the rolls above.
			if (info.tires != OKAY) Globals.CarStats.badTires++;
			if (info.lights != OKAY) Globals.CarStats.badLights++;
		}
	}

	/// <summary>
	/// Falls back to 33 in 100 for tires and lights when the current day has no entry; other
	/// exceptions from GetRandoms pass through.
	/// </summary>
	private static DaysHandler.CarRandoms DayOdds()
	{
		try
		{
			return DaysHandler.GetRandoms(Globals.CurrentDay);
		}
		catch (KeyNotFoundException)
		{
			return new DaysHandler.CarRandoms { tires = 33, lights = 33 };
		}
	}

	private static string RandomRegistration()
	{
		// 23 letters, without I, O and Q.
		const string letters = "ABCDEFGHJKLMNPRSTUVWXYZ";
		char[] l = new char[3];
		for (int i = 0; i < 3; i++)
		{
			l[i] = letters[Random.Range(0, letters.Length)];
		}
		// Gives strings such as PA:KXR 417, with the number in 100 to 999, in the STATE:NUMBER
		// form that GetRegistrationState and GetRegistrationNumber split.
		return States[Random.Range(0, States.Length)] + ":" + new string(l) + " " + Random.Range(100, 1000);
	}

	private GameObject Spawn(string carName, CarInfo info)
	{
		// Templates are built here on first use, so every Get path works without any separate
		// setup call.
		EnsureTemplates();
		Transform t = PoolManager.Pools[POOL].Spawn(carName);
		// Parented under the manager with its world position kept. The given info object itself is
		// attached, so a saved CarInfo is shared with the caller.
		t.SetParent(transform, true);
		Car car = t.GetComponent<Car>();
		car.dbEntry = carName;
		car.info = info;
		return t.gameObject;
	}

	/// <summary>
	/// Static, and a null car is ignored. A car that is not a spawned instance of the Cars pool is
	/// destroyed instead of despawned.
	/// </summary>
	public static void DisposeCar(GameObject car)
	{
		if (car == null)
		{
			return;
		}
		SpawnPool pool = PoolManager.Pools[POOL];
		if (pool.IsSpawned(car.transform))
		{
			pool.Despawn(car.transform);
		}
		else
		{
			Destroy(car);
		}
	}

	private static CarInfo InfoFromRow(CarsRow row)
	{
		// Every list is a fresh copy, so changes on a car never reach the table row. KIND and
		// LIGHTS_SET are not carried over, since they only shape the template.
		return new CarInfo
		{
			name = row.NAME,
			model = row.MODEL,
			sprite = row.SPRITE,
			driver = row.DRIVER,
			goal = row.GOAL,
			slot = row.SLOT,
			parkTime = row.PARK_TIME,
			paidTime = row.PAID_TIME,
			registration = row.REGISTRATION,
			lights = row.LIGHTS,
			tires = row.TIRES,
			passengers = List(row.PASSENGERS),
			contraband = row.CONTRABAND,
			wanted = row.WANTED,
			disputeChance = row.DISPUTE_CHANCE,
			disputeValid = List(row.DISPUTE_VALID),
			disputeInvalid = List(row.DISPUTE_INVALID),
			parkRewards = List(row.PARK_REWARDS),
			platesRewards = List(row.PLATES_REWARDS),
			tiresRewards = List(row.TIRES_REWARDS),
			lightsRewards = List(row.LIGHTS_REWARDS),
			towRewards = List(row.TOW_REWARDS),
			ticketRewards = List(row.TICKET_REWARDS),
			leaveRewards = List(row.LEAVE_REWARDS),
			searchRewards = List(row.SEARCH_REWARDS),
			searchPenalties = List(row.SEARCH_PENALTIES),
		};
	}

	/// <summary>
	/// A missing list becomes empty, so CarInfo lists are never null.
	/// </summary>
	private static List<string> List(List<string> from)
	{
		return from == null ? new List<string>() : new List<string>(from);
	}

	/// <summary>
	/// The car prefab: body, wheels, signals, ticket, passenger doors and the walking routes
	/// around the car, placed for a car about 120 wide facing left.
	/// </summary>
	private GameObject BuildTemplate(CarsRow row)
	{
		GameObject go = new GameObject(row.NAME);
		// Built inactive so the components added below do not wake while their fields are still
		// unset.
		go.SetActive(false);
		go.transform.SetParent(transform, false);

		Car car = go.AddComponent<Car>();
		// Any kind other than random or event, for example dump_truck, marks a service car, which
		// IsCarInteractable and the thief search skip.
		car.isService = row.KIND != RANDOM && row.KIND != "event";
		car.lightsSetName = string.IsNullOrEmpty(row.LIGHTS_SET) ? "default" : row.LIGHTS_SET;
		car.body = go.AddComponent<SpriteRenderer>();
		go.AddComponent<Animator>();
		PolygonCollider2D cldr = go.AddComponent<PolygonCollider2D>();
		// A 120 by 40 box centred on the car, matching the layout that the parts and paths below
		// assume.
		cldr.SetPath(0, new[] { new Vector2(-60f, -20f), new Vector2(60f, -20f), new Vector2(60f, 20f), new Vector2(-60f, 20f) });
		go.AddComponent<MoveVector>();
		car.autosort = go.AddComponent<CarAutosort>();
		car.autosort.enabled = false;

		Child(go, "rwheel", 40f, -20f).AddComponent<CarWheels>().gameObject.AddComponent<SpriteRenderer>();
		Child(go, "fwheel", -40f, -20f).AddComponent<CarWheels>().gameObject.AddComponent<SpriteRenderer>();
		Child(go, "Exhaust", 60f, -15f).AddComponent<ExhaustSpawner>();

		car.signals = go.AddComponent<CarSignals>();
		// Front parts sit at negative x and rear parts at positive x, since the car faces left.
		car.signals.front = Child(go, "signal_front", -60f, 0f).transform;
		car.signals.rear = Child(go, "signal_rear", 60f, 0f).transform;
		car.signals.SetBlinking(false);
		car.ticket = Child(go, "ticket", -20f, 15f);
		car.ticket.SetActive(false);
		car.sparks = Child(go, "sparks", -60f, -20f);
		car.sparks.SetActive(false);
		car.gang = Child(go, "gang", 0f, 10f);
		car.gang.AddComponent<Animator>();
		car.passengerSpawns.Add(Child(go, "passenger_1", 10f, -25f));
		car.passengerSpawns.Add(Child(go, "passenger_2", 30f, 25f));

		GameObject waypoints = Child(go, "Waypoints", 0f, 0f);
		// Waypoints are car-local points in the order given; for example, the driver path runs
		// from (-10, -80) up to (-10, -25) beside the car.
		car.driverPath = Path(waypoints, "driver", new Vector2(-10f, -80f), new Vector2(-10f, -35f), new Vector2(-10f, -25f));
		car.towPath = Path(waypoints, "tow", new Vector2(-80f, -35f), new Vector2(-70f, -35f));
		car.tiresPath = Path(waypoints, "tires", new Vector2(-40f, -35f), new Vector2(-75f, -10f), new Vector2(-40f, 35f), new Vector2(40f, 35f), new Vector2(75f, -10f), new Vector2(40f, -35f));
		car.platesPath = Path(waypoints, "plates", new Vector2(0f, -40f), new Vector2(80f, -10f));
		car.lightsPath = Path(waypoints, "lights", new Vector2(-75f, -10f), new Vector2(-75f, 10f), new Vector2(75f, 10f), new Vector2(75f, -10f));
		car.searchPath = Path(waypoints, "search", new Vector2(0f, -40f), new Vector2(70f, -20f));
		car.ticketPath = Path(waypoints, "ticket", new Vector2(0f, -40f), new Vector2(-20f, -30f));
		car.arrestApproachPath = Path(waypoints, "arrest_approach", new Vector2(-10f, -25f), new Vector2(-10f, -60f));
		car.arrestPrisonerPath = Path(waypoints, "arrest_prisoner", new Vector2(-10f, -60f), new Vector2(20f, -25f));
		car.arrestReturnPath = Path(waypoints, "arrest_return", new Vector2(-10f, -60f), new Vector2(-10f, -25f));
		car.firemanPath_1 = Path(waypoints, "fireman_1", new Vector2(-30f, -25f), new Vector2(-30f, -60f), new Vector2(-30f, -90f), new Vector2(-30f, -60f), new Vector2(-30f, -25f));
		car.firemanPath_2 = Path(waypoints, "fireman_2", new Vector2(0f, -25f), new Vector2(0f, -60f), new Vector2(0f, -90f), new Vector2(0f, -60f), new Vector2(0f, -25f));
		car.firemanPath_3 = Path(waypoints, "fireman_3", new Vector2(30f, -25f), new Vector2(30f, -60f), new Vector2(30f, -90f), new Vector2(30f, -60f), new Vector2(30f, -25f));
		car.garbagemanApproach = Path(waypoints, "garbageman_approach", new Vector2(70f, -25f), new Vector2(70f, -90f));
		car.garbagemanThrow = Path(waypoints, "garbageman_throw", new Vector2(75f, -30f), new Vector2(75f, 0f));
		car.garbagemanNextBag = Path(waypoints, "garbageman_next_bag", new Vector2(75f, -30f), new Vector2(70f, -90f));
		car.garbagemanLeave = Path(waypoints, "garbageman_leave", new Vector2(75f, -30f), new Vector2(-10f, -25f));

		EngineSound sound = go.AddComponent<EngineSound>();
		sound.startEvent = "Play_Car_Engine";
		sound.stopEvent = "Stop_Car_Engine";
		sound.startIdleEvent = "Play_Car_Idle";
		sound.stopIdleEvent = "Stop_Car_Idle";
		// Not started on enable, so spawning a clone does not run its tree by itself.
		go.AddComponent<BehaviorTree>().StartWhenEnabled = false;
		TrafficCar tc = go.AddComponent<TrafficCar>();
		// Without a ParkingSlotManager, each template gets its own new trees; with one, all
		// templates share its two tree assets.
		ParkingSlotManager slots = ParkingSlotManager.Instance;
		tc.parkTree = ParkingTree(slots != null ? slots.externalParkTree : null, "car_park");
		tc.unparkTree = ParkingTree(slots != null ? slots.externalUnparkTree : null, "car_unpark");

		// Only dump trucks get the garbageman spawn points and the animation helper.
		if (row.KIND == "dump_truck")
		{
			DumpTruck dt = go.AddComponent<DumpTruck>();
			dt.garbagemanSpawn = Child(go, "garbageman_spawn", 70f, -25f);
			dt.garbageSpawn = Child(go, "garbage_spawn", 75f, 0f);
			go.AddComponent<DumpTruckAnimHelper>().parent = dt;
		}
		return go;
	}

	/// <summary>
	/// The park and unpark trees are handed the path and the car through these two variables.
	/// </summary>
	private static ExternalBehaviorTree ParkingTree(ExternalBehaviorTree tree, string treeName)
	{
		// Variables already in the tree are kept, and only missing ones are added with empty
		// shared values.
		if (tree == null)
		{
			tree = ScriptableObject.CreateInstance<ExternalBehaviorTree>();
			tree.name = treeName;
		}
		BehaviorSource source = tree.GetBehaviorSource();
		if (source.GetVariable("path") == null)
		{
			source.SetVariable("path", new SharedObject());
		}
		if (source.GetVariable("car") == null)
		{
			source.SetVariable("car", new SharedGameObject());
		}
		return tree;
	}

	private GameObject BuildExhaust()
	{
		GameObject go = new GameObject("Exhaust");
		go.SetActive(false);
		go.transform.SetParent(transform, false);
		// The exhaust rides under its car, so its own movement is the car's.
		go.AddComponent<MoveVector>();
		Exhaust ex = go.AddComponent<Exhaust>();
		ex.startEmitter = Child(go, "start", 0f, 0f).AddComponent<ParticleSystem>();
		ex.idleEmmiter = Child(go, "idle", 0f, 0f).AddComponent<ParticleSystem>();
		ex.runEmitter = Child(go, "run", 0f, 0f).AddComponent<ParticleSystem>();
		ex.defectiveEmitter = Child(go, "defective", 0f, 0f).AddComponent<ParticleSystem>();
		return go;
	}

	private static GameObject Child(GameObject parent, string childName, float x, float y)
	{
		GameObject go = new GameObject(childName);
		// Local placement, so all the coordinates above are relative to the parent.
		go.transform.SetParent(parent.transform, false);
		go.transform.localPosition = new Vector3(x, y, 0f);
		return go;
	}

	private static PathManager Path(GameObject parent, string pathName, params Vector2[] points)
	{
		// Waypoints are child objects named Waypoint 0, Waypoint 1 and so on, kept in the order
		// given.
		PathManager path = Child(parent, pathName, 0f, 0f).AddComponent<PathManager>();
		path.waypoints = new Transform[points.Length];
		for (int i = 0; i < points.Length; i++)
		{
			path.waypoints[i] = Child(path.gameObject, "Waypoint " + i, points[i].x, points[i].y).transform;
		}
		return path;
	}

	/// <summary>
	/// Yields lazily, and yields nothing when there is no TrafficManager, so callers need no null
	/// check.
	/// </summary>
	private IEnumerable<ParkingSlot> ParkedSlots()
	{
		if (TrafficManager.Instance == null)
		{
			yield break;
		}
		foreach (ParkingSlot slot in TrafficManager.Instance.slots.Values)
		{
			if (slot != null && slot.IsFull && slot.parkedCar != null)
			{
				yield return slot;
			}
		}
	}

	public bool IsCarInteractable(GameObject carObject)
	{
		if (carObject == null || !carObject.activeInHierarchy)
		{
			return false;
		}
		Car car = carObject.GetComponent<Car>();
		TrafficCar tc = carObject.GetComponent<TrafficCar>();
		// Only a parked car that is neither towed nor a service car counts as interactable.
		return car != null && tc != null && tc.isParked && !car.isTowed && !car.isService;
	}

	public void HideOutlines()
	{
		foreach (ParkingSlot slot in ParkedSlots())
		{
			slot.parkedCar.SetOutline(false);
		}
	}

	public void SetOutlineOnCarsForTicket()
	{
		foreach (ParkingSlot slot in ParkedSlots())
		{
			// A slot can force the outline even when the car itself cannot be ticketed.
			slot.parkedCar.SetOutline(slot.parkedCar.CanBeTicketed() || slot.forceTicketsActivation == true);
		}
	}

	public void TrySetOutlineOnCarsForReport()
	{
		foreach (ParkingSlot slot in ParkedSlots())
		{
			slot.parkedCar.SetOutline(slot.parkedCar.CanBeReported());
		}
	}

	public bool TrySetOutlineOnCarsForTow()
	{
		bool any = false;
		foreach (ParkingSlot slot in ParkedSlots())
		{
			bool towable = slot.parkedCar.CanBeTowed();
			slot.parkedCar.SetOutline(towable);
			// Every car's outline is still set; the result only says whether any car can be towed.
			any |= towable;
		}
		return any;
	}

	/// <summary>
	/// After a wrong car is reported, the wanted car's driver comes back and drives it away.
	/// </summary>
	public void UnparkWantedCar()
	{
		foreach (ParkingSlot slot in ParkedSlots())
		{
			// Every wanted, untowed car with a traffic car is sent to wait for its driver, not
			// just the first one.
			if (slot.parkedCar.info != null && slot.parkedCar.info.wanted && !slot.parkedCar.isTowed && slot.trafficCar != null)
			{
				slot.trafficCar.CurrentState = TrafficCarState.WaitForDriver;
			}
		}
	}

	/// <summary>
	/// Waits until some parked car is free to be robbed, marks the nearest one as the thief's
	/// target and hands its slot to the callback.
	/// </summary>
	public IEnumerator GetNearestSlotWithParkedCar(Vector3 position, Action<ParkingSlot> callback)
	{
		while (true)
		{
			ParkingSlot nearest = null;
			float best = float.MaxValue;
			foreach (ParkingSlot slot in ParkedSlots())
			{
				Car car = slot.parkedCar;
				// Skips service, towed and already targeted cars, and slots with a driver inside,
				// a tow coming, no driver, or a traffic car that is not parked.
				if (car.isService || car.isTowed || car.isThiefTarget || slot.isDriverInside || slot.isTowCarComing
					|| slot.trafficCar == null || slot.trafficCar.CurrentState != TrafficCarState.Parked || slot.driver == null)
				{
					continue;
				}
				// Nearness is horizontal distance only.
				float dist = Mathf.Abs(car.transform.position.x - position.x);
				if (dist < best)
				{
					best = dist;
					nearest = slot;
				}
			}
			if (nearest != null)
			{
				// Marked before the callback, so another search that runs meanwhile skips this
				// car.
				nearest.parkedCar.isThiefTarget = true;
				callback(nearest);
				yield break;
			}
			// Polls once a second and keeps running until some car qualifies.
			yield return new WaitForSeconds(1f);
		}
	}

	/// <summary>
	/// Registrations are written "STATE:NUMBER"; one without a state is from NY.
	/// </summary>
	public string GetRegistrationState(string registration)
	{
		if (string.IsNullOrEmpty(registration))
		{
			return "NY";
		}
		int colon = registration.IndexOf(':');
		// For example, PA:KXR 417 gives PA, and KXR 417 with no colon gives NY.
		return colon < 0 ? "NY" : registration.Substring(0, colon);
	}

	public string GetRegistrationNumber(string registration)
	{
		if (string.IsNullOrEmpty(registration))
		{
			return string.Empty;
		}
		int colon = registration.IndexOf(':');
		// For example, PA:KXR 417 gives KXR 417; without a colon, the whole string is returned.
		return colon < 0 ? registration : registration.Substring(colon + 1);
	}

}
