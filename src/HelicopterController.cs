/*
 * Schedules a random number of helicopter flybys. On Start it draws one to four distinct arrival
 * times from a fixed list, or restores the saved cAT list when loading, and sorts them. Update
 * compares each time against the game clock and launches one flyby per due time, removing that
 * time. InitHelicopter picks direction, heights and duration and posts a sound. One second later
 * FlyHelicopter spawns a pooled helicopter, tweens it linearly across and despawns it on arrival.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class HelicopterController : MonoBehaviour
{
	private List<int> allArrivalTimes;

	public List<int> currentArrivalTimes;

	private float minHeight = 100f;

	private float maxHeight = 200f;

	private int minHeliAmount = 1;

	private int maxHeliAmount = 4;

	public static HelicopterController Instance;

	private Vector2 startPos;

	private Vector2 endPos;

	private Vector2 scale;

	private float travelTime;

	private void Start()
	{
		HelicopterController.Instance = this;
		// Candidate arrival times, compared directly with Game.CurrentGameTime(). Picks are made
		// without replacement, so no two flights share a time.
		this.allArrivalTimes = new List<int>
		{
			830,
			900,
			930,
			1000,
			1030,
			1100,
			1130,
			1200,
			1230,
			1300,
			1330,
			1400,
			1430,
			1500,
			1530,
			1600,
			1630
		};
		// Clamps keep max within 1..17 (the list size) and min within 0..max. The integer
		// Random.Range excludes its upper bound, hence +1, so with 1 and 4 the flight count is 1,
		// 2, 3 or 4.
		this.maxHeliAmount = Mathf.Clamp(this.maxHeliAmount, 1, this.allArrivalTimes.Count);
		this.minHeliAmount = Mathf.Clamp(this.minHeliAmount, 0, this.maxHeliAmount);
		int flights = UnityEngine.Random.Range(this.minHeliAmount, this.maxHeliAmount + 1);
		this.currentArrivalTimes = new List<int>();
		// When loading, the saved times replace the random draw entirely.
		if (!InGameSaveManager.tryToLoad)
		{
			for (int i = 0; i < flights; i++)
			{
				if (this.allArrivalTimes.Count > 0)
				{
					int index = UnityEngine.Random.Range(0, this.allArrivalTimes.Count);
					this.currentArrivalTimes.Add(this.allArrivalTimes[index]);
					this.allArrivalTimes.RemoveAt(index);
				}
				else
				{
					UnityEngine.Debug.LogFormat("[HelicopterController] Not enough arrival times", new object[0]);
				}
			}
		}
		else
		{
			foreach (int item in InGameSaveManager.DataToSave.cAT)
			{
				this.currentArrivalTimes.Add(item);
			}
		}
		// Sorting ascending means the earliest pending flight sits at index 0.
		this.currentArrivalTimes.Sort();
	}

	private void Update()
	{
		if (!Globals.ProcessingEnabled)
		{
			return;
		}
		// At most one helicopter launches per frame, because the loop breaks right after removing
		// the due time and so never walks a list that just shrank. Several overdue times fire on
		// successive frames.
		int count = this.currentArrivalTimes.Count;
		if (count > 0)
		{
			for (int i = 0; i < count; i++)
			{
				int gameTime = Game.CurrentGameTime();
				if (gameTime >= this.currentArrivalTimes[i])
				{
					this.InitHelicopter();
					this.currentArrivalTimes.RemoveAt(i);
					break;
				}
			}
		}
	}

	private void FlyHelicopter()
	{
		// Spawns from the "Helicopters" pool; the tween's completion returns the same transform to
		// that pool.
		Transform chopper = PathologicalGames.PoolManager.Pools["Helicopters"].Spawn("Helicopter");
		chopper.position = this.startPos;
		chopper.localScale = this.scale;
		Go.to(chopper, this.travelTime, new GoTweenConfig().position(this.endPos, false).onComplete(delegate(AbstractGoTween c)
		{
			PathologicalGames.PoolManager.Pools["Helicopters"].Despawn(chopper);
		}).setEaseType(GoEaseType.Linear));
	}

	private void InitHelicopter()
	{
		float viewportLeft = Game.Instance.gameCamera.viewportLeft;
		float viewportRight = Game.Instance.gameCamera.viewportRight;
		// Duration is viewport width divided by a random speed of 200–300 units per second. For
		// example, a width of 1200 at speed 240 gives 5 s.
		this.travelTime = Mathf.Abs(viewportLeft - viewportRight) / UnityEngine.Random.Range(200f, 300f);
		// This branch starts 100 units left of the view and ends 350 units past the right with a
		// scale of -0.5 on both axes; the other branch mirrors it. Start and end heights are drawn
		// separately, so the path can slope.
		if (UnityEngine.Random.value >= 0.5f)
		{
			this.startPos = new Vector2(viewportLeft - 100f, UnityEngine.Random.Range(this.minHeight, this.maxHeight));
			this.endPos = new Vector2(viewportRight + 350f, UnityEngine.Random.Range(this.minHeight, this.maxHeight));
			this.scale = -1f * Vector2.one * 0.5f;
			Sounds.PostEvent("Play_HelicopterFlybyRight", base.gameObject);
		}
		else
		{
			this.startPos = new Vector2(viewportRight + 100f, UnityEngine.Random.Range(this.minHeight, this.maxHeight));
			this.endPos = new Vector2(viewportLeft - 350f, UnityEngine.Random.Range(this.minHeight, this.maxHeight));
			this.scale = Vector2.one * 0.5f;
			Sounds.PostEvent("Play_HelicopterFlybyLeft", base.gameObject);
		}
		// Invoke passes no arguments, which is why the path, scale and duration are carried in
		// fields until FlyHelicopter runs.
		base.Invoke("FlyHelicopter", 1f);
	}
}
