// Stand-in for Wwise (AkSoundEngine): posting an event answers a new playing id; no sound is played.
using UnityEngine;

public static class AkSoundEngine
{
	private static uint lastPlayingId;

	public static uint PostEvent(string eventName, GameObject gameObject)
	{
		return ++lastPlayingId;
	}
}
