/*
 * Debug label placed 0.3 units to the right of a parking slot. It shows the slot's driver timer
 * and cooldown every frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class SlotInfo : MonoBehaviour
{
    public ParkingSlot slot;
    public Text text;
    Vector3 offset;

    void Start ()
	{
        Transform slotTransform = slot.transform;
        offset = new Vector3 (0.3f, 0, 0);
        transform.position = slotTransform.position + offset;
    }
	
	void Update ()
	{
        // "00" pads to two digits. The cooldown is truncated to an int before formatting.
        text.text = "Timer " + string.Format("{0:00} Cooldown {1:00}", slot.timeToReturnDriver, (int)slot.cooldown);
	}
}
