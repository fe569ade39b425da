using TMPro;
using UnityEngine;

// Close-up of a slot's parking meter (Player.CheckMeter): shows the paid time left until a click
// (after a short dead zone) or the close button hides it.
public class ParkingMeterDisplay : MonoBehaviour
{
	private const float DEAD_ZONE = 0.3f;

	[HideInInspector] public ParkingSlot slot;
	public TextMeshProUGUI timeText;

	private float shownTime;

	private void OnEnable()
	{
		shownTime = 0f;
		if (slot == null)
		{
			return;
		}
		string time = TimeLeftText();
		if (timeText != null)
		{
			timeText.text = time;
		}
		Debug.Log("[Parking Meter] Slot " + slot.number + ": " + time);
	}

	private void Update()
	{
		shownTime += Time.unscaledDeltaTime;
		if (slot != null && timeText != null)
		{
			timeText.text = TimeLeftText();
		}
		if (shownTime >= DEAD_ZONE && (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1)))
		{
			Close();
		}
	}

	public void Close()
	{
		gameObject.SetActive(false);
	}

	// Minutes and seconds of paid time left; "EXPIRED" when none is left.
	private string TimeLeftText()
	{
		int left = slot.GetTimeLeftToPaidTimerComplete();
		if (left <= 0)
		{
			return "EXPIRED";
		}
		return string.Format("{0}:{1:D2}", left / 60, left % 60);
	}
}
