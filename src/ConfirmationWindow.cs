using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// Modal dialog of the menus (Menus.Instance.confirmationWindow): a message with Accept/Cancel, or
// with Restart Day/Load Day. Each Show clears the handlers of the previous dialog; a pressed button
// runs the handlers added for it.
public class ConfirmationWindow : MonoBehaviour
{
	public enum ButtonType
	{
		Accept,
		Cancel,
		RestartDay,
		LoadDay
	}

	public TextMeshProUGUI title;
	public TextMeshProUGUI message;
	public Button acceptButton;
	public Button cancelButton;
	public Button restartDayButton;
	public Button loadDayButton;

	private Dictionary<ButtonType, Action> listeners = new Dictionary<ButtonType, Action>();
	private List<ButtonType> shownButtons = new List<ButtonType>();

	// With acceptCancel the dialog offers Accept (and Cancel when showCancel), otherwise Restart Day
	// and Load Day. The message is a code string id; the title is shown as given.
	public void Show(string messageId, bool acceptCancel, string titleText = "", bool showCancel = true)
	{
		listeners.Clear();
		shownButtons.Clear();
		if (acceptCancel)
		{
			shownButtons.Add(ButtonType.Accept);
			if (showCancel)
			{
				shownButtons.Add(ButtonType.Cancel);
			}
		}
		else
		{
			shownButtons.Add(ButtonType.RestartDay);
			shownButtons.Add(ButtonType.LoadDay);
		}
		string text = Strings.GetCodeString(messageId);
		if (message != null)
		{
			message.text = text;
		}
		if (title != null)
		{
			title.text = titleText;
		}
		ShowButton(acceptButton, ButtonType.Accept);
		ShowButton(cancelButton, ButtonType.Cancel);
		ShowButton(restartDayButton, ButtonType.RestartDay);
		ShowButton(loadDayButton, ButtonType.LoadDay);
		// The parent is the dimmed backdrop of the dialog (a bare root object is left alone).
		if (transform.parent != null && transform.parent.parent != null)
		{
			transform.parent.gameObject.SetActive(true);
		}
		gameObject.SetActive(true);
		Debug.Log("[Confirmation Window] " + (string.IsNullOrEmpty(titleText) ? "" : titleText + ": ") + text + " [" + string.Join("/", shownButtons) + "]");
	}

	public void AddListener(ButtonType button, Action handler)
	{
		Action current;
		listeners.TryGetValue(button, out current);
		listeners[button] = current + handler;
	}

	public void Hide()
	{
		listeners.Clear();
		shownButtons.Clear();
		gameObject.SetActive(false);
		if (transform.parent != null && transform.parent.parent != null)
		{
			transform.parent.gameObject.SetActive(false);
		}
	}

	public void Accept()
	{
		Press(ButtonType.Accept);
	}

	public void Cancel()
	{
		Press(ButtonType.Cancel);
	}

	public void RestartDay()
	{
		Press(ButtonType.RestartDay);
	}

	public void LoadDay()
	{
		Press(ButtonType.LoadDay);
	}

	// Only a shown button works. Handlers usually Hide or Show another dialog, so they are taken out
	// before they run.
	private void Press(ButtonType button)
	{
		if (!gameObject.activeInHierarchy || !shownButtons.Contains(button))
		{
			Debug.LogWarning("[Confirmation Window] No " + button + " button shown");
			return;
		}
		Debug.Log("[Confirmation Window] " + button);
		Action handler;
		listeners.TryGetValue(button, out handler);
		if (handler != null)
		{
			handler();
		}
	}

	private void ShowButton(Button button, ButtonType type)
	{
		if (button != null)
		{
			button.gameObject.SetActive(shownButtons.Contains(type));
		}
	}
}
