/*
 * Action that shows one of the parked car's lights as a good or bad image above the player for
 * wait seconds. OnStart picks the image from the player's light sets by the car's set name and the
 * light index, flips and scales it, shows it and registers it as a shadow occluder. OnUpdate keeps
 * it above the avatar until the timer runs out, and Hide undoes both steps, also from OnEnd.
 */
using System;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using PygmyMonkey.PolyNav;


[TaskCategory("Beat Cop")]
public class ShowLight : BehaviorDesigner.Runtime.Tasks.Action
{
    public SharedGameObject slot;
    public SharedInt light;
    public SharedFloat wait;

	private ParkingSlot parkingSlot;
    private float timer;

    private GameObject lightImage;

    public override void OnStart()
    {
		parkingSlot = slot.Value.GetComponent<ParkingSlot>();
		
		timer = 0f;
		
		Show(light.Value);
    }
    
    /// <summary>
    /// Index 0 is front right, 1 rear left, 2 rear right and 3 front left; left and right share one
    /// front image and one rear image, so right-side lights mirror it with an x scale of -1, and
    /// every choice is scaled by 1.5.
    /// </summary>
    private void Show(int lightIndex)
    {
        CarLights.LightRef lightRef = Game.Instance.PC.carLights.lightSets[parkingSlot.parkedCar.lightsSetName];

		if (lightIndex == 0)
		{
			if (parkingSlot.parkedCar.info.lightSet.frontR)
			{
				lightImage = lightRef.frontGood;
				lightImage.transform.localScale = new Vector3(-1f, 1f, 1f) * 1.5f;
			}
			else
			{
				lightImage = lightRef.frontBad;
				lightImage.transform.localScale = new Vector3(-1f, 1f, 1f) * 1.5f;
			}
		}
		else if (lightIndex == 1)
		{
			if (parkingSlot.parkedCar.info.lightSet.rearL)
			{
				lightImage = lightRef.rearGood;
				lightImage.transform.localScale = Vector3.one * 1.5f;
			}
			else
			{
				lightImage = lightRef.rearBad;
				lightImage.transform.localScale = Vector3.one * 1.5f;
			}
		}
		else if (lightIndex == 2)
		{
			if (parkingSlot.parkedCar.info.lightSet.rearR)
			{
				lightImage = lightRef.rearGood;
				lightImage.transform.localScale = new Vector3(-1f, 1f, 1f) * 1.5f;
			}
			else
			{
				lightImage = lightRef.rearBad;
				lightImage.transform.localScale = new Vector3(-1f, 1f, 1f) * 1.5f;
			}
		}
		else if (lightIndex == 3)
		{
			if (parkingSlot.parkedCar.info.lightSet.frontL)
			{
				lightImage = lightRef.frontGood;
				lightImage.transform.localScale = Vector3.one * 1.5f;
			}
			else
			{
				lightImage = lightRef.frontBad;
				lightImage.transform.localScale = Vector3.one * 1.5f;
			}
		}
		
        lightImage.gameObject.SetActive(true);
        Game.Instance.gameCamera.AddShadowOccluder(lightImage.gameObject);
    }
    
    /// <summary>
    /// Clearing lightImage makes a second call, such as OnEnd after a successful finish, do
    /// nothing.
    /// </summary>
    private void Hide()
    {
        if (lightImage != null)
        {
            Game.Instance.gameCamera.RemoveShadowOccluder(lightImage.gameObject);
            lightImage.SetActive(false);
            lightImage = null;
        }
    }

    /// <summary>
    /// Also runs when the task is stopped early, so the image does not stay on screen.
    /// </summary>
    public override void OnEnd()
    {
        Hide();
    }
    
    public override TaskStatus OnUpdate()
    {
        if (timer >= wait.Value)
        {
            Hide();
            return TaskStatus.Success;
        }
		
        if (lightImage != null)
        {
            // Follows the avatar each frame, 60 units above it.
            lightImage.transform.position = Game.Instance.PC.AvatarTransform.position + new Vector3(0f, 60f, 0f);
        }

        timer += Time.deltaTime;
        
        return TaskStatus.Running;
    }
}
