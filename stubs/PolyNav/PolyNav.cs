// Stand-in for PolyNav (global-namespace types; PygmyMonkey.PolyNav is only imported): agents walk straight to their destination; the map accepts points inside its collider's bounds.
using System;
using UnityEngine;

public class PolyNav2D : MonoBehaviour
{
	internal static PolyNav2D current;

	private void Awake()
	{
		current = this;
	}

	private void OnDestroy()
	{
		if (current == this)
		{
			current = null;
		}
	}

	public bool PointIsValid(Vector2 point)
	{
		Collider2D area = GetComponent<Collider2D>();
		if (area == null)
		{
			return true;
		}
		Bounds b = area.bounds;
		return point.x >= b.min.x && point.x <= b.max.x && point.y >= b.min.y && point.y <= b.max.y;
	}
}

public class PolyNavObstacle : MonoBehaviour
{
}

public class PolyNavAgent : MonoBehaviour
{
	public float maxSpeed = 3.5f;
	public float stoppingDistance = 0.1f;
	public float slowingDistance = 1f;
	public float accelerationRate = 2f;
	public float decelerationRate = 2f;
	public float lookAheadDistance = 1f;

	private Vector2 goal;
	private bool moving;
	private Action<bool> reachedCallback;

	public bool SetDestination(Vector2 goal, Action<bool> callback = null)
	{
		PolyNav2D map = PolyNav2D.current;
		if (map != null && !map.PointIsValid(goal))
		{
			moving = false;
			reachedCallback = null;
			if (callback != null)
			{
				callback(false);
			}
			return false;
		}
		this.goal = goal;
		moving = true;
		reachedCallback = callback;
		return true;
	}

	// Stops without calling the pending callback.
	public void Stop()
	{
		moving = false;
		reachedCallback = null;
	}

	private void Update()
	{
		if (!moving)
		{
			return;
		}
		Vector3 pos = transform.position;
		Vector2 delta = goal - new Vector2(pos.x, pos.y);
		float dist = delta.magnitude;
		// Moves at full maxSpeed from the first frame. The acceleration, deceleration, slowing and
		// look-ahead settings are never read, unlike in the real agent, which speeds up and slows
		// down.
		float step = maxSpeed * Time.deltaTime;
		if (dist > stoppingDistance && step < dist - stoppingDistance)
		{
			Vector2 move = delta / dist * step;
			transform.position = new Vector3(pos.x + move.x, pos.y + move.y, pos.z);
			return;
		}
		if (dist > stoppingDistance)
		{
			Vector2 move = delta / dist * (dist - stoppingDistance);
			transform.position = new Vector3(pos.x + move.x, pos.y + move.y, pos.z);
		}
		moving = false;
		Action<bool> callback = reachedCallback;
		reachedCallback = null;
		if (callback != null)
		{
			callback(true);
		}
	}
}

namespace PygmyMonkey.PolyNav
{
	internal static class NamespacePlaceholder
	{
	}
}
