// Stand-in for Simple Waypoint System (SWS): PathManager holds waypoints; splineMove walks them in straight lines at its speed.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace SWS
{
	public class PathManager : MonoBehaviour
	{
		public Transform[] waypoints;
	}

	public class splineMove : MonoBehaviour
	{
		public PathManager pathContainer;
		public float speed = 40f;
		public bool reverse;
		public List<UnityEvent> events = new List<UnityEvent>();
		[HideInInspector] public Vector3[] waypoints;
		[HideInInspector] public int currentPoint;

		[System.NonSerialized] private bool moving;
		[System.NonSerialized] private bool paused;
		[System.NonSerialized] private float pauseLeft;
		[System.NonSerialized] private int nextPoint;

		public void StartMove()
		{
			if (pathContainer == null || pathContainer.waypoints == null || pathContainer.waypoints.Length == 0)
			{
				Debug.LogWarning("[SWS] " + name + " has no path to move on");
				return;
			}
			Transform[] points = pathContainer.waypoints;
			waypoints = new Vector3[points.Length];
			for (int i = 0; i < points.Length; i++)
			{
				waypoints[i] = points[i].position;
			}
			while (events.Count < waypoints.Length)
			{
				events.Add(new UnityEvent());
			}
			nextPoint = reverse ? waypoints.Length - 1 : 0;
			currentPoint = nextPoint;
			moving = true;
			paused = false;
		}

		// 0 seconds pauses until Resume.
		public void Pause(float seconds = 0f)
		{
			paused = true;
			pauseLeft = seconds;
		}

		public void Resume()
		{
			paused = false;
		}

		public void ChangeSpeed(float value)
		{
			speed = value;
		}

		private void Update()
		{
			if (paused && pauseLeft > 0f)
			{
				pauseLeft -= Time.deltaTime;
				paused = pauseLeft > 0f;
			}
			if (!moving || paused)
			{
				return;
			}
			Vector3 target = waypoints[nextPoint];
			Vector3 delta = target - transform.position;
			float dist = delta.magnitude;
			float step = speed * Time.deltaTime;
			if (dist > step)
			{
				transform.position += delta * (step / dist);
				return;
			}
			transform.position = target;
			int reached = nextPoint;
			currentPoint = reached;
			nextPoint += reverse ? -1 : 1;
			// Past either end of the path, the walk just stops. This stub has no looping, unlike
			// SWS, whose splineMove has a loopType setting for looping or ping-pong.
			if (nextPoint < 0 || nextPoint >= waypoints.Length)
			{
				moving = false;
			}
			if (reached < events.Count && events[reached] != null)
			{
				events[reached].Invoke();
			}
		}
	}
}
