using UnityEngine;

// Wwise events of the game. Events without a game object (global music and mix states) are posted
// on the persistent Game object.
public static class Sounds
{
	public static uint PostEvent(string eventName, GameObject gameObject)
	{
		if (gameObject == null && Game.Instance != null)
		{
			gameObject = Game.Instance.gameObject;
		}
		return AkSoundEngine.PostEvent(eventName, gameObject);
	}
}
