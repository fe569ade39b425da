using System.Collections.Generic;
using PathologicalGames;
using UnityEngine;

/// <summary>
/// While garbage collection is on (reward "garbage:enable"), containers fill up over time; when one
/// is full the parking lane is cleared and a dump truck is called to the middle slot nearest it.
/// </summary>
public class GarbageManager : MonoBehaviour
{
	public static GarbageManager Instance { get; private set; }
	public static bool IsActive;

	[HideInInspector] public GarbageContainer currentContainer;
	[HideInInspector] public bool dumptruckCalled;
	[HideInInspector] public DumpTruck truck;

	// Seconds between two bags appearing in some container.
	public float fillInterval = 30f;

	private float fillTimer;
	private readonly List<GarbageContainer> containers = new List<GarbageContainer>();

	private void Awake()
	{
		Instance = this;
	}

	private void OnDestroy()
	{
		if (Instance == this)
		{
			Instance = null;
		}
	}

	private void Start()
	{
		containers.AddRange(FindObjectsOfType<GarbageContainer>());
		fillTimer = fillInterval;
	}

	private void Update()
	{
		if (!IsActive || containers.Count == 0)
		{
			return;
		}
		fillTimer -= Time.deltaTime;
		if (fillTimer <= 0f)
		{
			fillTimer = fillInterval;
			GarbageContainer c = containers[Random.Range(0, containers.Count)];
			if (!c.isBusy)
			{
				c.AddBag();
			}
		}
		if (!dumptruckCalled && truck == null && !Fire.TruckCalled && TrafficManager.Instance != null)
		{
			GarbageContainer full = containers.Find(c => c.IsFull && !c.isBusy);
			if (full != null)
			{
				CallDumpTruck(full);
			}
		}
	}

	private void CallDumpTruck(GarbageContainer container)
	{
		GameObject slot = TrafficManager.Instance.FindNearestMiddleSlot(container.transform.position);
		if (slot == null)
		{
			return;
		}
		Debug.Log("[Garbage Manager] Dump truck called to " + container.name);
		dumptruckCalled = true;
		currentContainer = container;
		// The truck drives and parks behind the parking lane (Lane1_5), so the lane runs again once it is called: the
		// garbageman crosses it between cars (CanGarbagemanCrossStreet waits while it is stopped).
		StartCoroutine(TrafficManager.Instance.ClearParkingLane(() => { TrafficManager.Instance.CallDumpTruck(slot); TrafficManager.Instance.IsParkingLaneStopped = false; }));
	}

	/// <summary>
	/// The nearest container to the truck that still shows bags and nobody works on.
	/// </summary>
	public GarbageContainer GetFullContainer()
	{
		Vector3 from = truck != null ? truck.transform.position : Vector3.zero;
		GarbageContainer best = null;
		float bestDist = float.MaxValue;
		foreach (GarbageContainer c in containers)
		{
			if (c == null || c.isBusy || c.shownBagsAmount <= 0)
			{
				continue;
			}
			float dist = Mathf.Abs(c.transform.position.x - from.x);
			if (dist < bestDist)
			{
				bestDist = dist;
				best = c;
			}
		}
		return best;
	}

	public void ResetContainerValue()
	{
		foreach (GarbageContainer c in containers)
		{
			if (c != null)
			{
				c.isBusy = false;
			}
		}
		currentContainer = null;
	}

	/// <summary>
	/// A thrown bag leaves some litter on the street where it landed.
	/// </summary>
	public void AddLitter(Vector3 position)
	{
		PoolManager.Pools["Garbage"].Spawn("litter", position, Quaternion.identity);
	}
}
