/*
 * Pulses a pooled marker sprite's alpha and, for story markers, keeps a shared static list of live
 * transforms in step with pool spawn and despawn.
 */
using System.Collections.Generic;
using PathologicalGames;
using UnityEngine;

public class NPCMarker : MonoBehaviour
{
	public bool storyMarker = false;
	SpriteRenderer ren;
	Color color;
	float stime;

	public static List<Transform> storyMarkers = new List<Transform>();

	// Use this for initialization
	void Start ()
	{
		ren = GetComponent<SpriteRenderer>();
		color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
	}

	void OnEnable()
	{
		stime = Time.time;
	}

	void OnSpawned()
	{
		if (storyMarker)
		{
			storyMarkers.Add(transform);
		}
	}

	public void OnDespawned()
	{
		if (storyMarker)
		{
			storyMarkers.Remove(transform);
		}
		transform.SetParent(PoolManager.Pools["Markers"].transform);
	}

	void Update()
	{
		// Alpha is (cos(6·elapsed)+1)/2, which cycles 1→0→1 about every 1.05 s. It is 1 at enable
		// and 0 at about 0.52 s.
		color.a = ((Mathf.Cos((Time.time - stime) * 6.0f) + 1.0f) * 0.5f);
		ren.color = color;
	}
}
