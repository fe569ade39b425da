using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Keeps the ledges of the street's buildings and their pigeons: gives every pigeon a home ledge,
/// answers where pigeons may fly and land, and closes a building's ledges while it burns.
/// </summary>
public class AnimalManager : MonoBehaviour
{
	// Ledges are grouped by the building they belong to.
	public enum LedgeGroup
	{
		b611,
		b621,
		b631,
	}

	public static AnimalManager Instance { get; private set; }

	// Pigeons made for each ledge at start, on top of the ones the scene holds.
	public int pigeonsPerLedge = 2;

	private readonly List<Ledge> ledges = new List<Ledge>();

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
		ledges.AddRange(FindObjectsOfType<Ledge>());
		if (ledges.Count == 0)
		{
			Debug.LogWarning("[Animal Manager] No ledges in the scene");
			return;
		}
		foreach (Pigeon pigeon in FindObjectsOfType<Pigeon>())
		{
			pigeon.SetHomeLedge(GetNearestLedge(pigeon.transform.position, false));
		}
		foreach (Ledge ledge in ledges)
		{
			for (int i = 0; i < pigeonsPerLedge; i++)
			{
				GameObject go = new GameObject("pigeon");
				go.transform.SetParent(transform, false);
				go.transform.position = ledge.Bounds.GetRandomPoint();
				go.AddComponent<SpriteRenderer>();
				go.AddComponent<Animator>();
				go.AddComponent<Pigeon>().SetHomeLedge(ledge);
			}
		}
	}

	private IEnumerable<Ledge> ActiveLedges()
	{
		return ledges.Where(l => l != null && l.Collider.enabled);
	}

	public List<Pigeon> GetNearbyPigeons(Vector3 position, int radius)
	{
		List<Pigeon> result = new List<Pigeon>();
		foreach (Ledge ledge in ledges)
		{
			foreach (Pigeon pigeon in ledge.Pigeons)
			{
				if (pigeon != null && !result.Contains(pigeon) && Vector2.Distance(pigeon.transform.position, position) <= radius)
				{
					result.Add(pigeon);
				}
			}
		}
		return result;
	}

	/// <summary>
	/// The nearest open ledge; toAnotherBuilding skips the building of that nearest ledge, when
	/// another building has an open ledge.
	/// </summary>
	public Ledge GetNearestLedge(Vector3 position, bool toAnotherBuilding)
	{
		List<Ledge> open = ActiveLedges().ToList();
		if (open.Count == 0)
		{
			open = ledges;
		}
		Ledge nearest = Nearest(open, position);
		if (toAnotherBuilding)
		{
			Ledge other = Nearest(open.Where(l => l.group != nearest.group), position);
			if (other != null)
			{
				return other;
			}
		}
		return nearest;
	}

	private static Ledge Nearest(IEnumerable<Ledge> from, Vector3 position)
	{
		Ledge best = null;
		float bestDist = float.MaxValue;
		foreach (Ledge ledge in from)
		{
			float dist = Vector2.Distance(ledge.transform.position, position);
			if (dist < bestDist)
			{
				bestDist = dist;
				best = ledge;
			}
		}
		return best;
	}

	/// <summary>
	/// A point somewhere in the sky over the ledges.
	/// </summary>
	public Vector2 GetRandomPoint()
	{
		if (ledges.Count == 0)
		{
			return Vector2.zero;
		}
		float minX = ledges.Min(l => l.Bounds.min.x);
		float maxX = ledges.Max(l => l.Bounds.max.x);
		float minY = ledges.Min(l => l.Bounds.min.y);
		float maxY = ledges.Max(l => l.Bounds.max.y);
		return new Vector2(Random.Range(minX, maxX), Random.Range(minY, maxY + 100f));
	}

	public Ledge GetRandomActiveLedge()
	{
		return Pick(ActiveLedges().ToList());
	}

	public Ledge GetRandomLedgeWithoutCat()
	{
		return Pick(ActiveLedges().Where(l => l.Cat == null).ToList());
	}

	private Ledge Pick(List<Ledge> from)
	{
		if (from.Count == 0)
		{
			from = ledges;
		}
		return from.Count == 0 ? null : from[Random.Range(0, from.Count)];
	}

	public void DisableLedgeGroupColliders(LedgeGroup group)
	{
		foreach (Ledge ledge in ledges)
		{
			if (ledge != null && ledge.group == group)
			{
				ledge.Collider.enabled = false;
			}
		}
	}

	public void EnableAllLedgeGroupColliders()
	{
		foreach (Ledge ledge in ledges)
		{
			if (ledge != null)
			{
				ledge.Collider.enabled = true;
			}
		}
	}
}
