/*
 * Action that speaks a line about the car parked in a given slot, chosen by what the player is
 * doing at the moment: checking lights, checking plates or searching. The slot component, the game
 * and the player are fetched at start, and the line is said once before the task succeeds.
 */
using System;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using PygmyMonkey.PolyNav;

[TaskCategory("Beat Cop")]
public class CommenCarCheck : BehaviorDesigner.Runtime.Tasks.Action
{
	public SharedGameObject slot;
	private ParkingSlot parkingSlot;

    private Player PC;
    private Game game;

    /// <summary>
    /// Row 0 holds string codes for good results and row 1 for bad ones; one entry is picked at
    /// random for each check.
    /// </summary>
    private string[][] lightsMessages = new string[][] { new string[] { "M_LIGHTS_GOOD_1", "M_LIGHTS_GOOD_2", "M_LIGHTS_GOOD_3" }, new string[] { "M_LIGHTS_BAD_1", "M_LIGHTS_BAD_2", "M_LIGHTS_BAD_3" } };
    private string[][] searchMessages = new string[][] { new string[] { "M_SEARCH_GOOD_1", "M_SEARCH_GOOD_2", "M_SEARCH_GOOD_3" }, new string[] { "M_SEARCH_BAD_1", "M_SEARCH_BAD_2", "M_SEARCH_BAD_3" } };

    public override void OnStart()
    {
        parkingSlot = slot.Value.GetComponent<ParkingSlot>();
        game = Game.Instance;
        PC = game.PC;
    }

    public override TaskStatus OnUpdate()
    {
        switch (PC.CurrentState)
        {
            case PlayerState.CheckLights:
                // Only the exact text "okay" counts as good lights; any other value uses the bad
                // lines.
                if (parkingSlot.parkedCar.info.lights == "okay")
                {
                    game.conversations.Say(Strings.GetCodeString(Globals.RandomElement<string>(lightsMessages[0])), false);
                }
                else
                {
                    game.conversations.Say(Strings.GetCodeString(Globals.RandomElement<string>(lightsMessages[1])), false);
                }
                break;
            case PlayerState.CheckPlates:
				// The plate line fills the localized M_REGISTRATION format with the car's
				// registration number and upper-cases the whole sentence.
				game.conversations.Say(string.Format(Strings.GetCodeString("M_REGISTRATION"), CarManager.Instance.GetRegistrationNumber(parkingSlot.parkedCar.info.registration)).ToUpper(), false);
				break;
            case PlayerState.CheckTires:
				break;
            // Searches only ever draw from the good row.
            case PlayerState.SearchCar:
                game.conversations.Say(Strings.GetCodeString(Globals.RandomElement<string>(searchMessages[0])), false);
                break;
        }

		// Succeeds whatever the state, including states with no line such as CheckTires.
		return TaskStatus.Success;
    }
}
