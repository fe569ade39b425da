/*
 * Shows the selection arrow for a TV menu button. Each frame it decides whether the mouse or the
 * controller last had control. After the mouse moves, the arrow follows the hover state reported
 * through OnMEn and OnMEx. After axis, submit or cancel input, it follows the EventSystem's
 * current selection. Off tvOS and Android TV, the trigger, the arrow and this component are
 * destroyed.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MenuShowSelection : MonoBehaviour
{
	public EventTrigger thisButtonEventTrigger;

	public GameObject selectArrow;

	private Button parentButton;

	private bool mouseOver;

	private Vector3 lastMousePosition;

	private bool lastMouseMoved;

	private bool decision;

	private void Start()
	{
		if (!Game.isTvOS && !Game.IsAndroidTV)
		{
			Object.Destroy(thisButtonEventTrigger);
			Object.Destroy(selectArrow);
			Object.Destroy(this);
		}
		parentButton = GetComponent<Button>();
	}

	public void OnMEn(BaseEventData BED)
	{
		mouseOver = true;
	}

	public void OnMEx(BaseEventData BED)
	{
		mouseOver = false;
	}

	private void Update()
	{
		if (Input.mousePresent)
		{
			if (Input.mousePosition != lastMousePosition)
			{
				lastMouseMoved = true;
				decision = mouseOver;
			}
			if (Mathf.Abs(Input.GetAxis("Horizontal")) >= 0.05f || Mathf.Abs(Input.GetAxis("Vertical")) >= 0.05f || Input.GetButtonDown("IOSTV SUBMIT") || Input.GetButtonDown("Cancel"))
			{
				// The first controller input after the mouse has moved selects the main menu's
				// new-game button, so navigation starts from a known item.
				if (lastMouseMoved && MainMenu.Instance != null && MainMenu.Instance.newGameBtn != null)
				{
					MainMenu.Instance.newGameBtn.Select();
				}
				lastMouseMoved = false;
				decision = (EventSystem.current.currentSelectedGameObject == parentButton || EventSystem.current.currentSelectedGameObject == base.gameObject);
			}
			lastMousePosition = Input.mousePosition;
		}
		else
		{
			lastMouseMoved = false;
			decision = (EventSystem.current.currentSelectedGameObject == parentButton || EventSystem.current.currentSelectedGameObject == base.gameObject);
		}
		selectArrow.SetActive(decision);
	}
}
