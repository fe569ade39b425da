using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// Contains all references to GUI components
public class IntercomGUI : MonoBehaviour {
    // The buttons the player can push to select an answer
	public Button[] buttons;

    // The text component of each of those buttons
	public TextMeshProUGUI[] names;

    // The script to handle button callbacks
	public Action<int> buttonHandler;
	/// <summary>
	/// Called when the dialog is closed. It must be assigned before Closed is raised, like
	/// buttonHandler.
	/// </summary>
	public Action closeHandler;

    // The transparent GUI control that prevent use of UI outside of the dialog
	public GameObject blocker;

    // The root transform for the player and speaker text boxes
	public RectTransform speaker;
	public RectTransform player;

    public void Clicked(Button button)
    {
        // Passes the button's index in buttons. A button not in the array gives -1.
        buttonHandler(Array.IndexOf(buttons, button));
    }

    public void Closed()
    {
        closeHandler();
    }
}
