/*
 * Action that shows the parked car's licence plate as a UI element above the player until wait
 * seconds pass or the mouse is clicked. OnStart looks up the plate object for the registration's
 * state among the player's plates, falling back to the "NY" one, and writes the upper-cased number
 * into its TextMeshPro text. OnUpdate moves the plate to the avatar's screen position and hides it
 * when the task finishes.
 */
using System;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using PygmyMonkey.PolyNav;
using TMPro;

[TaskCategory("Beat Cop")]
public class ShowPlates : BehaviorDesigner.Runtime.Tasks.Action
{
    public SharedGameObject slot;
    public SharedFloat wait;

    private ParkingSlot parkingSlot;
	private float timer;
    private Transform plate;
    private TextMeshProUGUI registrationTextComponent;
	private string state;
	private string registrationNumber;

	public override void OnStart()
    {
        parkingSlot = slot.Value.GetComponent<ParkingSlot>();

        Debug.Log("[PLATES] FULL PLATES: " + parkingSlot.parkedCar.info.registration);

        state = CarManager.Instance.GetRegistrationState(parkingSlot.parkedCar.info.registration.ToUpper());

        if (!Game.Instance.PC.registrations.ContainsKey(state))
		{
			state = "NY";
		}
		
        if (Game.Instance.PC.registrations.ContainsKey(state))
        {
            timer = 0f;
            plate = Game.Instance.PC.registrations[state];
            plate.gameObject.SetActive(true);

            // Passing true also finds the text when it sits on an inactive child.
            registrationTextComponent = plate.GetComponentInChildren<TextMeshProUGUI>(true);

            if (registrationTextComponent != null)
            {
                registrationNumber = CarManager.Instance.GetRegistrationNumber(parkingSlot.parkedCar.info.registration.ToUpper()).ToUpper();

                registrationTextComponent.text = registrationNumber;

                Debug.Log("[PLATES] STATE: " + state + "    NUMBER: " + registrationNumber);
            }
        }
    }

    public override TaskStatus OnUpdate()
    {
        // A left click ends the display before the timer runs out.
        if (timer >= wait.Value || Input.GetMouseButtonDown(0))
        {
            if (plate != null)
            {
                plate.gameObject.SetActive(false);
            }
            return TaskStatus.Success;
        }

        if (plate != null)
        {
            // The avatar's world position is turned into screen pixels, and the plate is placed
            // 140 above that point.
            plate.position = Camera.main.WorldToScreenPoint(Game.Instance.PC.AvatarTransform.position) + new Vector3(0f, 140f, 0f);
        }

        timer += Time.deltaTime;

        return TaskStatus.Running;
    }
}
