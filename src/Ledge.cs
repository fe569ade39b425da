using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A building ledge pigeons sit and walk on, maybe with a cat. Its area is the box of its
/// collider, taken when it wakes, so it stays the same while the collider is off.
/// </summary>
public class Ledge : MonoBehaviour
{
	/// <summary>
	/// The rectangle of the ledge.
	/// </summary>
	public struct Area
	{
		public Vector2 min;
		public Vector2 max;

		public Vector2 GetRandomPoint()
		{
			return new Vector2(Random.Range(min.x, max.x), Random.Range(min.y, max.y));
		}
	}

	public AnimalManager.LedgeGroup group;
	public Cat Cat;
	[HideInInspector]
	public List<Pigeon> Pigeons = new List<Pigeon>();

	public Collider2D Collider { get; private set; }
	public Area Bounds { get; private set; }

	private void Awake()
	{
		Collider = GetComponent<Collider2D>();
		if (Collider == null)
		{
			Collider = gameObject.AddComponent<BoxCollider2D>();
		}
		var box = Collider.bounds;
		Bounds = new Area { min = box.min, max = box.max };
	}
}
