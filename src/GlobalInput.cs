using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

// Keyboard shortcuts of the game. Keys are ignored while a text field is selected, so typing into
// it does not trigger them.
public static class GlobalInput
{
	public static bool GetKeyDown(KeyCode key)
	{
		return !IsTyping() && Input.GetKeyDown(key);
	}

	public static bool GetKey(KeyCode key)
	{
		return !IsTyping() && Input.GetKey(key);
	}

	private static bool IsTyping()
	{
		EventSystem system = EventSystem.current;
		return system != null && system.currentSelectedGameObject != null && system.currentSelectedGameObject.GetComponent<TMP_InputField>() != null;
	}
}
