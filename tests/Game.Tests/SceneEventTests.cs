using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// Interiors, the intercom and the fire on the street of NpcTests, with its burning building and ledge of
// pigeons.
public partial class NpcTests
{
	// The player clicks a door: the state the door asks for, as the click handler sets it on reaching it.
	internal static void EnterDoor(InteriorNPC door)
	{
		Game.Instance.PC.Other = door.gameObject;
		Game.Instance.PC.ChangeState(door.GetState());
	}

	// The live options bubble of the talk, once it is shown.
	internal static Bubble Options()
	{
		return Object.FindObjectsOfType<Bubble>().FirstOrDefault(b => b.gameObject.activeInHierarchy && b.name.StartsWith("OptionsBubble"));
	}

	// The pawnbroker's offer runs from its row; the envelope taken gives the conversation's rewards, the row's
	// rewards and the interior's exit rewards, and a one-time event is closed.
	[Fact]
	public void AnInteriorConversationRunsToItsEndWithItsRewards()
	{
		Street(1, "r_01_honesty");
		err.GetStringBuilder().Clear();
		InteriorNPC shop = InteriorsManager.interiors["pawnshop"];
		Assert.True(World.RunUntil(() => shop.attachedEvent != null, 120));
		Assert.Equal("i_01_pawn_offer", shop.attachedEvent.name);
		int money = Globals.Money;
		EnterDoor(shop);
		Assert.Equal(PlayerState.Interior, pc.CurrentState);
		Assert.True(shop.interacting);
		Assert.Contains("[Conversations] Starting talk: i_01_pawn_offer", World.Log);
		Assert.True(World.RunUntil(() => Options() != null, 600));
		Options().SelectOption(2);
		Assert.True(World.RunUntil(() => pc.CurrentState == PlayerState.Idle, 1200));
		Assert.True(Holds("flag:took_envelope", "bribes==1", "$pawn_visits==1", "daily:i_01_pawn_offer", "daily:pawnshop", "daily:pawnshop_left", "inactive:i_01_pawn_offer"));
		Assert.Equal(money + 50, Globals.Money);
		Assert.False(shop.interacting);
		Assert.Equal(shop.attachedEvent.startTime, shop.attachedEvent.endTime);
		Assert.True(World.RunUntil(() => shop.attachedEvent == null, 60));
		NoFaults();
	}

	// Intercom: at the tenement's door the panel lists the tenants; an empty flat gives "nobody home", a tenant who
	// sends the officer away leaves the panel open, one who lets him in takes him inside for the interior's talk.
	[Fact]
	public void AnIntercomCallIsAnsweredAndItsConversationRuns()
	{
		Street(1, "r_01_honesty");
		IntercomGUI gui = Game.Instance.intercomGUI;
		err.GetStringBuilder().Clear();
		// As the player finds it when the game scene (with its start point) is loaded.
		Intercom intercom = pc.intercom;
		InteriorNPC house = InteriorsManager.interiors["tenement"];
		Assert.True(World.RunUntil(() => house.attachedEvent != null, 120));
		EnterDoor(house);
		Assert.Equal(PlayerState.Intercom, pc.CurrentState);
		Assert.True(gui.gameObject.activeSelf);
		Assert.Equal(new[] { "Smith", "Novak", "" }, gui.names.Take(3).Select(n => n.text));

		gui.Clicked(gui.buttons[2]);
		Assert.Contains("[Intercom] Nobody home started", World.Log);
		Assert.True(World.RunUntil(() => !gui.blocker.activeSelf, 30));
		gui.Clicked(gui.buttons[1]);
		Assert.True(Holds("flag:intercom_2"));
		Assert.True(World.RunUntil(() => World.Log.Contains("[Conversations] Starting talk: i_00_tenant_2"), 90));
		Assert.True(World.RunUntil(() => !intercom.conversing, 600));
		Assert.Equal(PlayerState.Intercom, pc.CurrentState);
		Assert.True(Holds("not:intercom_2"));

		gui.Clicked(gui.buttons[0]);
		Assert.True(World.RunUntil(() => pc.CurrentState == PlayerState.Interior, 900));
		Assert.False(gui.gameObject.activeSelf);
		Assert.Contains("[Conversations] Starting talk: i_00_tenement_door", World.Log);
		Assert.True(World.RunUntil(() => pc.CurrentState == PlayerState.Idle, 900));
		Assert.True(Holds("daily:i_00_tenement", "daily:tenement", "not:intercom_1"));
		Assert.NotNull(house.attachedEvent);
		NoFaults();
	}

	// The fire starts from its row, the fire engine comes to the row's slot, three firemen put the windows out
	// (sooner than they would burn out), the building's rewards are given, the truck leaves and the event ends with
	// its done rewards. The pigeons on the building's ledge fly off and its ledges close while it burns.
	[Fact]
	public void AFireIsPutOutByTheFiremenOfTheFireEngine()
	{
		Random.InitState(4);
		Street(2, "r_02_fire");
		// The burning building of the row's AUX[0] (the first of InteriorsManager's list).
		FireBuilding building = InteriorsManager.Instance.fireBuildings[0];
		err.GetStringBuilder().Clear();
		int people = Globals.People;
		Pigeon[] pigeons = Object.FindObjectsOfType<Pigeon>();
		Assert.Equal(2, pigeons.Length);
		Assert.True(World.RunUntil(() => pigeons.All(p => p.IsGrounded), 30));
		Assert.True(World.RunUntil(() => Fire.type == Fire.Firetype.Building, 60));
		float started = Time.time;
		Assert.DoesNotContain(pigeons, p => p.IsGrounded);
		Assert.Contains("[Story Manager] Starting fire event: r_02_fire", World.Log);
		Assert.True(building.gameObject.activeSelf);
		Assert.NotNull(building.GetBurningWindow());
		Assert.False(World.Live<Ledge>().Collider.enabled);
		Assert.True(World.RunUntil(() => Object.FindObjectOfType<FireTruck>() != null, 300));
		FireTruck truck = Object.FindObjectOfType<FireTruck>();
		Assert.True(World.RunUntil(() => Object.FindObjectsOfType<FiremanNPC>().Length == 3, 1200));
		Assert.True(World.RunUntil(() => building.GetBurningWindow() == null, 900));
		// The row's windows burn 40 to 50 s each by themselves.
		Assert.InRange(Time.time - started, 1f, 35f);
		Assert.Equal(people + 3, Globals.People);
		Assert.True(World.RunUntil(() => truck == null, 1800));
		Assert.Empty(Object.FindObjectsOfType<FiremanNPC>());
		Assert.True(Holds("flag:fire_out", "daily:r_02_fire"));
		Assert.Equal(Fire.Firetype.Inactive, Fire.type);
		Assert.True(World.Live<Ledge>().Collider.enabled);
		Assert.Null(GameObject.Find("r_02_fire"));
		NoFaults();
	}
}
