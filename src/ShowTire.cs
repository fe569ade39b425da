/*
 * Action that shows the image for one of the parked car's tires above the player for wait seconds,
 * then hides it.
 */
using System;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using PygmyMonkey.PolyNav;

[TaskCategory("Beat Cop")]
public class ShowTire : BehaviorDesigner.Runtime.Tasks.Action
{
    public SharedGameObject slot;
    public SharedInt tire;
    public SharedFloat wait;

    private ParkingSlot parkingSlot;
    private int showTire;
    private float timer;
    private Transform tireImage;

    public override void OnStart()
    {
		parkingSlot = slot.Value.GetComponent<ParkingSlot>();
		
        // The input is clamped to 1..4 and made zero-based, e.g. 0 gives index 0 and 7 gives 3.
        showTire = Mathf.Clamp(tire.Value, 1, 4) - 1;

        timer = 0f;
        // tireSet holds one character per tire, and that character is the key into the player's
        // tire images.
        tireImage = Game.Instance.PC.tires[parkingSlot.parkedCar.info.tireSet.Substring(showTire, 1)];
        tireImage.gameObject.SetActive(true);
    }
	
    public override TaskStatus OnUpdate()
    {
        if (timer >= wait.Value)
        {
            tireImage.gameObject.SetActive(false);
            return TaskStatus.Success;
        }
		
        tireImage.position = Game.Instance.PC.AvatarTransform.position + new Vector3(0f, 60f, 0f);
        tireImage.localScale = Vector3.one * 1.5f;
        timer += Time.deltaTime;
        
        return TaskStatus.Running;
    }
}
