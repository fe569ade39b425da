using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// Context menu of the parking slot the player stands at (meter, plates, search, tires, lights,
// ticket; the buttons call Player.SetMenuSelection). It follows that slot on screen. Which menu
// buttons the story allows is kept in the static buttons table, saved with the game.
public class ParkingSlotMenu : MonoBehaviour
{
	private static readonly string[] buttonNames = { "meter", "plates", "search", "tires", "lights", "ticket" };

	public static ParkingSlotMenu Instance { get; private set; }
	public static Dictionary<string, bool> buttons = new Dictionary<string, bool>();

	public static bool IsPSlotSearchBtnActive
	{
		get { return IsButtonEnabled("search"); }
	}

	public Button ticketButton;
	public Button searchButton;
	public GameObject meterButton;
	public Slider searchBtnBar;

	// Every menu button allowed again, as at the start of a day.
	public static void EnableButtons()
	{
		buttons = new Dictionary<string, bool>();
		foreach (string name in buttonNames)
		{
			buttons[name] = true;
		}
	}

	// A button missing from the table (or a table missing from an old save) counts as allowed.
	private static bool IsButtonEnabled(string name)
	{
		bool enabled;
		return buttons == null || !buttons.TryGetValue(name, out enabled) || enabled;
	}

	private void Awake()
	{
		Instance = this;
	}

	// Each opening starts from the allowed state; Player then turns the ticket button off for a car
	// that cannot be ticketed.
	private void OnEnable()
	{
		if (ticketButton != null)
		{
			ticketButton.interactable = IsButtonEnabled("ticket");
		}
		FollowSlot();
	}

	private void LateUpdate()
	{
		FollowSlot();
	}

	private void FollowSlot()
	{
		if (Game.Instance == null || Game.Instance.PC == null || Game.Instance.PC.lastParkingSlot == null || Camera.main == null || transform.childCount == 0)
		{
			return;
		}
		RectTransform panel = transform.GetChild(0).GetComponent<RectTransform>();
		if (panel == null)
		{
			return;
		}
		Vector2 p = RectTransformUtility.WorldToScreenPoint(Camera.main, Game.Instance.PC.lastParkingSlot.transform.position);
		GUIHelpers.SetAnchoredPosition(panel, p);
	}

	public void ShowSearchBtnBar()
	{
		if (searchBtnBar != null)
		{
			searchBtnBar.gameObject.SetActive(true);
		}
	}

	public void HideSearchBtnBar()
	{
		if (searchBtnBar != null)
		{
			searchBtnBar.gameObject.SetActive(false);
		}
	}

	// The bar shows the part of the search cooldown left.
	public void UpdateSearchBtnBar(float value, float max)
	{
		if (searchBtnBar != null)
		{
			searchBtnBar.value = max > 0f ? Mathf.Clamp01(value / max) : 0f;
		}
	}

	private void OnDestroy()
	{
		if (Instance == this)
		{
			Instance = null;
		}
	}
}
