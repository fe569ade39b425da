/*
 * A coroutine wait that lasts the given real-time seconds, unaffected by Time.timeScale, because
 * it checks against realtimeSinceStartup.
 */
using UnityEngine;

public class WaitForSecondsUnscaled : CustomYieldInstruction
{
	private float waitTime;

	public override bool keepWaiting
	{
		get
		{
			return Time.realtimeSinceStartup < waitTime;
		}
	}

	public WaitForSecondsUnscaled(float time)
	{
		waitTime = Time.realtimeSinceStartup + time;
	}
}
