using UnityEngine;
using Prime31.StateKitLite;

// Skips game time by attachedEvent.aux[0] minutes (a "skip:" reward or a Skip story event): fade
// out, move the clock on while the screen is black, fade back in. The player stays inactive while
// IsActive; never past 17:55.
public class SkipTime : StateKitLite<SkipTimeStates>
{
	public static bool IsActive = false;

	public Story.Event attachedEvent;

	private const float WAIT_TIME = 1.0f;
	private const int LAST_SKIP_TIME = 1755;
	private float waitStart;

	public void Run()
	{
		IsActive = true;
		initialState = SkipTimeStates.FadeOut;
	}

	private void FadeOut_Enter()
	{
		Debug.LogFormat("[Skip Time] Skipping {0} minutes from {1}", attachedEvent.aux[0], Game.CurrentGameTime());
		Game.Instance.screenFader.FadeOut();
	}

	private void FadeOut_Tick()
	{
		if (Game.Instance.screenFader.IsBlack())
		{
			currentState = SkipTimeStates.Wait;
		}
	}

	private void Wait_Enter()
	{
		int now = Game.CurrentGameTime();
		int target = Mathf.Max(now, Mathf.Min(Game.AddTime(attachedEvent.aux[0]), LAST_SKIP_TIME));
		Game.Instance.SkipToTime(Game.MilitaryTimeToSeconds(target, now));
		waitStart = Time.realtimeSinceStartup;
	}

	private void Wait_Tick()
	{
		if (Time.realtimeSinceStartup >= waitStart + WAIT_TIME)
		{
			currentState = SkipTimeStates.FadeIn;
		}
	}

	private void FadeIn_Enter()
	{
		Game.Instance.screenFader.FadeIn();
	}

	private void FadeIn_Tick()
	{
		if (Game.Instance.screenFader.IsClear())
		{
			currentState = SkipTimeStates.None;
			Debug.Log("[Skip Time] Done at " + Game.CurrentGameTime());
			IsActive = false;
			Globals.Sleep = 0;
			Globals.SetDailyFlag(attachedEvent.name);
			Globals.Rewards(attachedEvent.rewards);
			Destroy(gameObject);
		}
	}

	private void OnDestroy()
	{
		IsActive = false;
	}
}
