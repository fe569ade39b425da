using System.Collections.Generic;
using BehaviorDesigner.Runtime;
using UnityEngine;
using Xunit;

// The street: the game scene's traffic and parking slots, then the player's own handlers driven as
// the clicks and belt buttons do.
public class StreetTests
{
	static TrafficManager traffic;
	static Player pc;

	// The game scene as a day loads it, the story manager running no rows (as at a launch: a played day or the NPC tests
	// leave it on) and the clock at 08:00: slots "Slot 01".."Slot 11" along the parking lane (x = 100 * number - 600).
	static void Street()
	{
		RulesTests.Boot();
		DaysHandler.SetupDay();
		Globals.ProcessingEnabled = false;
		GarbageManager.IsActive = false;
		pc = Game.Instance.PC;
		GameScene(false);
		Game.Instance.ResetTimer(0);
		Game.Instance.ResetTimer(1800);
		Game.Instance.SkipToTime(Game.MilitaryTimeToSeconds(800, 800));
		Engine.Frames(2);
		pc.ChangeState(PlayerState.Idle);
		traffic = TrafficManager.Instance;
	}

	// The game state entered as the day starts it; the game scene's level controller, which would speed the first
	// seconds up and park the first cars, and the crowd (unless asked for) are switched off.
	internal static void GameScene(bool crowd)
	{
		Game.Instance.CurrentState = GameState.Game;
		World.Live<GameLevelController>().enabled = false;
		World.Live<CrowdGenerator>().enabled = crowd;
	}

	// As TrafficManager.PopulateParkingSlots parks a car, with the car named.
	internal static Car Park(int number, string carName, int paidTime = 30, int parkTime = 240)
	{
		TrafficManager traffic = TrafficManager.Instance;
		ParkingSlot slot = traffic.slots[number];
		TrafficCar tc = CarManager.Instance.GetCar(carName).GetComponent<TrafficCar>();
		tc.GetComponent<Car>().info.paidTime = paidTime;
		tc.GetComponent<Car>().info.parkTime = parkTime;
		tc.transform.position = slot.parkingPosition.position;
		tc.slot = slot;
		tc.speed = new Vector3(-TrafficManager.PARKING_LANE_SPEED, 0f, 0f);
		slot.IsFull = true;
		tc.CurrentState = TrafficCarState.Parked;
		traffic.AddRunningCar(tc);
		Engine.Frame();
		return tc.GetComponent<Car>();
	}

	// A left click at a point of the street, as the mouse gives it.
	static void Click(Vector3 world)
	{
		Engine.SetMousePosition(Camera.main.WorldToScreenPoint(world));
		Engine.PressMouse(0);
		Engine.Frame();
	}

	static void Clock(int hhmm) { Game.Instance.SkipToTime(Game.MilitaryTimeToSeconds(hhmm, 800)); Engine.Frame(); }

	// A click on the slot: the player walks to it and the slot menu opens.
	static void OpenMenu(int number)
	{
		Click(traffic.slots[number].transform.position);
		Assert.True(World.RunUntil(() => pc.CurrentState == PlayerState.ShowSlotMenu, 300), "menu of slot " + number + ": " + pc.CurrentState);
	}

	// The ticket button on the belt, a click on the car, the offences ticked and Issue pressed.
	static void WriteTicket(int number, bool lights, bool tires, bool parking)
	{
		pc.ActivateTicket();
		Engine.Frame();
		Click(traffic.slots[number].transform.position);
		Assert.True(World.RunUntil(() => pc.CurrentState == PlayerState.FillOutTicket, 300), "ticket form: " + pc.CurrentState);
		pc.ticket.lights.isOn = lights;
		pc.ticket.tires.isOn = tires;
		pc.ticket.parking.isOn = parking;
		pc.IssueTicket();
	}

	[Fact]
	public void RunningLastsByStaminaThenThePlayerIsWindedAndWalksOn()
	{
		Street();
		// From the street's left end to its right end.
		pc.transform.position = new Vector3(-550f, 0f, 0f);
		Vector3 far = new Vector3(550f, -60f, 0f);
		Click(far);
		Assert.Equal(PlayerState.Move, pc.CurrentState);
		Assert.Equal(50f, pc.currentSpeed);
		Click(far);
		Assert.True(pc.run);
		Assert.Equal(100f, pc.currentSpeed);
		int frames = 0;
		Assert.True(World.RunUntil(() => { frames++; return pc.CurrentState == PlayerState.Winded; }, 200));
		Assert.InRange(frames, 118, 122);
		Assert.False(pc.run);
		Engine.Frames(20);
		Assert.Equal(PlayerState.Move, pc.CurrentState);
		Assert.Equal(50f, pc.currentSpeed);
		// Until the cooldown refills a double click does not run.
		Click(far);
		Assert.False(pc.run);
		Engine.Frames(40);
		Click(far);
		Click(far);
		Assert.True(pc.run);
		Assert.True(World.RunUntil(() => pc.CurrentState == PlayerState.Idle, 600));
		Assert.True(Vector3.Distance(pc.transform.position, far) < 15f);

		// Stamina speeds the walk up and lengthens the run.
		Street();
		pc.transform.position = new Vector3(-550f, 0f, 0f);
		Globals.Stamina = 5;
		Click(far);
		Assert.Equal(57.5f, pc.currentSpeed);
		Click(far);
		frames = 0;
		Assert.True(World.RunUntil(() => { frames++; return pc.CurrentState == PlayerState.Winded; }, 200));
		Assert.InRange(frames, 148, 152);
		Globals.Stamina = -5;
		pc.UpdateSpeed();
		Assert.Equal(35f, pc.currentSpeed);
	}

	[Fact]
	public void AParkedCarsMeterPlatesTiresAndLightsAreChecked()
	{
		Street();
		Car car = Park(5, "sedan", paidTime: 30);
		car.info.platesRewards = new List<string> { "police:1" };
		car.info.tiresRewards = new List<string> { "people:2" };
		car.info.lightsRewards = new List<string> { "money:5" };
		int money = Globals.Money;
		OpenMenu(5);
		ParkingSlotMenu menu = pc.slotMenu.GetComponent<ParkingSlotMenu>();
		Assert.True(pc.slotMenu.activeSelf && menu.meterButton.activeSelf && menu.ticketButton.interactable);
		Assert.Same(traffic.slots[5], pc.lastParkingSlot);
		Assert.Contains("[Bubble] A Sedan.", World.Log);

		pc.SetMenuSelection("meter");
		ParkingMeterDisplay meter = pc.meter.GetComponent<ParkingMeterDisplay>();
		Assert.Equal(PlayerState.CheckMeter, pc.CurrentState);
		Assert.Same(traffic.slots[5], meter.slot);
		int left = traffic.slots[5].GetTimeLeftToPaidTimerComplete();
		Assert.InRange(left, 10, 29);
		Assert.Contains("[Parking Meter] Slot 5: 0:" + left, World.Log);
		Assert.Equal("0:" + left, meter.timeText.text);
		Clock(831);
		Assert.Equal("EXPIRED", meter.timeText.text);
		Engine.Frames(10);
		Click(Vector3.zero);
		Engine.Frame();
		Assert.False(pc.meter.activeSelf);
		Assert.Equal(PlayerState.Idle, pc.CurrentState);

		traffic.slots[5].hasParkingMeter = false;
		OpenMenu(5);
		Assert.False(menu.meterButton.activeSelf);
		pc.SetMenuSelection("plates");
		Assert.Equal(PlayerState.CheckPlates, pc.CurrentState);
		Assert.True(traffic.slots[5].isInteractingWithPC);
		// The player walks round the car (the check's tree), shows the plate and says its number.
		Assert.True(World.RunUntil(() => pc.CurrentState == PlayerState.Idle, 300));
		Assert.Contains("[PLATES] FULL PLATES: " + car.info.registration, World.Log);
		Assert.Contains("[Bubble] " + string.Format(Strings.GetCodeString("M_REGISTRATION"), CarManager.Instance.GetRegistrationNumber(car.info.registration)).ToUpper(), World.Log);
		Assert.True(car.isChecked);
		Assert.Equal(1, Globals.Police);

		// Tires and lamps: their images are shown one by one, then hidden.
		CarLights.LightRef lamps = pc.carLights.lightSets["default"];
		foreach (string check in new[] { "tires", "lights" })
		{
			OpenMenu(5);
			pc.SetMenuSelection(check);
			int shown = 0;
			Assert.True(World.RunUntil(() => { if (pc.tires["g"].gameObject.activeSelf || lamps.frontGood.activeSelf || lamps.frontBad.activeSelf) shown++; return pc.CurrentState == PlayerState.Idle; }, 900));
			Assert.True(shown > 0 && !pc.tires["g"].gameObject.activeSelf && !lamps.frontGood.activeSelf && !lamps.frontBad.activeSelf, check);
		}
		Assert.Equal(2, Globals.People);
		Assert.Equal(money + 5, Globals.Money);
		Assert.False(traffic.slots[5].isInteractingWithPC);

		// A search opens the trunk; the trunk's end ends the search.
		OpenMenu(5);
		pc.SetMenuSelection("search");
		Assert.True(World.RunUntil(() => MiniGamesManager.Instance.currentMiniGame != null, 300));
		Engine.Frame();
		((MGTrunk)MiniGamesManager.Instance.currentMiniGame).GameOver(MiniGame.ResultType.TrunkNoMoreMoves);
		Assert.True(World.RunUntil(() => pc.CurrentState == PlayerState.Idle, 120));

		// The lamp images the lights check shows follow the car's lamps.
		car.info.lightSet = new CarInfo.LightSet { frontR = false };
		ShowLight show = new ShowLight { slot = new SharedGameObject { Value = traffic.slots[5].gameObject }, light = new SharedInt { Value = 0 }, wait = new SharedFloat { Value = 1f } };
		show.OnStart();
		Assert.True(lamps.frontBad.activeSelf && !lamps.frontGood.activeSelf);
		pc.HideAllLights();
		show.light.Value = 3;
		show.OnStart();
		Assert.True(lamps.frontGood.activeSelf);
	}

	[Fact]
	public void AValidParkingTicketCountsInTheDaysGoalsAndMeetsTheDebriefQuota()
	{
		Street();
		// As the day's goals row sets them (r_02_goals).
		Globals.Rewards(Globals.PrecompileRewards(Globals.CleanData(new List<string> { "lua: goals.parking = 1" })));
		Assert.Equal(1, Globals.TicketsRequired);
		Car car = Park(5, "sedan", paidTime: 30);
		car.info.disputeChance = 0;
		Clock(831);
		WriteTicket(5, false, false, true);
		Assert.True(World.RunUntil(() => pc.CurrentState == PlayerState.Idle, 150));
		Assert.Equal(1, Globals.TicketsIssued);
		Assert.Equal(1, Globals.TicketsValid);
		Assert.True(RulesTests.Holds("lua: tickets.parking >= goals.parking and tickets.tires == 0", "valid==1", "invalid==0"));

		UnityEngine.SceneManagement.SceneManager.LoadScene("debrief");
		Assert.True(World.RunUntil(() => Debrief.Instance != null && Debrief.Instance.debriefComments.Count > 0));
		string met = Strings.GetCodeString("M_DEBRIEF_TICKETSMET");
		Assert.Contains(Debrief.Instance.debriefComments, c => c.text.Contains(met));
	}

	[Fact]
	public void ADriverWhoComesBackDisputesTheTicketOrBuysHisWayOut()
	{
		Street();
		Car car = Park(5, "sedan", paidTime: 30);
		car.info.disputeChance = 100;
		Clock(831);
		WriteTicket(5, false, false, true);
		Assert.Equal(PlayerState.Dispute, pc.CurrentState);
		Assert.Contains("[Conversations] Starting talk: c_00_dispute_ticket", World.Log);
		Assert.True(World.RunUntil(() => pc.CurrentState == PlayerState.Idle, 3000));
		Assert.Equal(1, Globals.TicketsIssued);
		Assert.True(car.info.ticketed);

		// An invalid ticket the driver talks the player out of: money, no ticket, a bribe counted.
		Car other = Park(7, "sedan", paidTime: 120);
		other.info.disputeChance = 100;
		other.info.lights = "okay";
		int money = Globals.Money;
		WriteTicket(7, true, false, false);
		Assert.Equal(PlayerState.Dispute, pc.CurrentState);
		Assert.True(World.RunUntil(() => pc.CurrentState == PlayerState.Idle, 3000));
		Assert.Equal(money + 20, Globals.Money);
		Assert.Equal(1, Globals.TicketsIssued);
		Assert.Equal(1, Globals.GlobalVariables["achv_bribe"]);
		Assert.False(other.info.ticketed);
		Assert.True(World.RunUntil(() => traffic.slots[7].isDriverInside, 30));
	}

	[Fact]
	public void ATicketedCarIsTowedAway()
	{
		Street();
		Car car = Park(5, "sedan", paidTime: 30);
		car.info.disputeChance = 0;
		car.info.towRewards = new List<string> { "police:3" };
		Clock(831);
		WriteTicket(5, false, false, true);
		Assert.True(World.RunUntil(() => pc.CurrentState == PlayerState.Idle, 150));
		pc.TowBtnHandler();
		Engine.Frame();
		Assert.Equal(PlayerState.ChooseCarForTow, pc.CurrentState);
		Click(traffic.slots[5].transform.position);
		Assert.True(traffic.IsTowing && car.isTowed && traffic.slots[5].isTowCarComing);
		Assert.Contains("[Conversations] Starting talk: m_call_towtrack", World.Log);
		Assert.Equal(3, Globals.Police);
		pc.TowBtnHandler();
		Assert.Equal("The tow truck is on its way.", Game.Instance.guiHelpers.messageText.text);
		Assert.True(World.RunUntil(() => Globals.Towed == 1, 3000), "towing: " + World.Log.Substring(World.Log.Length - 2000));
		Assert.False(traffic.IsTowing || traffic.IsParkingLaneStopped);
		Assert.False(traffic.slots[5].IsFull);
		Assert.False(car.gameObject.activeSelf);
	}

	[Fact]
	public void TheStreetParksItsFirstCarsTrafficPassesAndAReportedCarIsTakenAway()
	{
		Street();
		Random.InitState(3);
		traffic.PopulateParkingSlots();
		// Only slots 8 and 11 take the first cars (the day allows up to four); the squad car stands in 9.
		int parked = 2;
		Assert.True(DaysHandler.InitiallyParked() >= parked);
		Assert.Contains("[Traffice Manager] # of initally parked cars: 2", World.Log);
		Assert.True(traffic.slots[11].IsFull && !traffic.slots[10].IsFull);
		Engine.Frame();
		Car police = traffic.slots[9].parkedCar;
		Assert.True(police.isService && traffic.slots[9].isDriverInside && !police.CanBeTicketed());
		Car reported = traffic.slots[8].parkedCar;
		Assert.True(reported.CanBeTicketed() && reported.CanBeReported() && !reported.CanBeTowed());

		// Passing cars drive through the fast lanes; a parking car takes a free slot.
		Assert.True(World.RunUntil(() => Object.FindObjectsOfType<TrafficCar>().Length > parked + 2, 300));
		Assert.True(World.RunUntil(() => { foreach (ParkingSlot s in traffic.slots.Values) if (s.number != 8 && s.number != 9 && s.number != 11 && s.IsFull) return true; return false; }, 1200));

		pc.ReportCarBtnHandler();
		Engine.Frame();
		Assert.Equal(PlayerState.ChooseCarForReport, pc.CurrentState);
		Click(traffic.slots[8].transform.position);
		Assert.Contains("[Conversations] Starting talk: m_report_car", World.Log);
		Assert.True(reported.isReported && reported.isTowed && traffic.IsTowing);
		Assert.Equal(PlayerState.Idle, pc.CurrentState);
		Assert.True(World.RunUntil(() => Globals.Towed == 1, 3000));
		Assert.False(traffic.slots[8].IsFull || traffic.IsParkingLaneStopped);
	}

	[Fact]
	public void WhenItsParkTimeRunsOutTheDriverComesBackAndTheCarLeavesItsSlot()
	{
		Street();
		// A car that overstays its paid time is ticketed; one whose paid time outlasts its park time leaves first.
		Car over = Park(5, "sedan", paidTime: 30, parkTime: 60);
		over.info.disputeChance = 0;
		Car paid = Park(7, "sedan", paidTime: 120, parkTime: 45);
		paid.info.leaveRewards = new List<string> { "money:3" };
		Clock(831);
		WriteTicket(5, false, false, true);
		Assert.True(World.RunUntil(() => pc.CurrentState == PlayerState.Idle, 150));
		// No task of the player_place_ticket tree shows the ticket on the car.
		over.ticket.SetActive(true);
		Assert.True(over.CanBeTowed() && traffic.CheckVisibleCarsWithTickets());
		int money = Globals.Money;
		TrafficCar tc = paid.GetComponent<TrafficCar>();
		Assert.Equal(TrafficCarState.Parked, tc.CurrentState);
		Clock(846);
		List<string> seen = new List<string>();
		Assert.True(World.RunUntil(() => { string now = tc.CurrentState + (tc.slot != null && tc.slot.IsFull ? "" : " freed"); if (!seen.Contains(now)) seen.Add(now); return !paid.gameObject.activeSelf; }, 1200), string.Join(",", seen));
		Assert.Equal("WaitForDriver,WaitForQueue,WaitForTraffic,Unpark freed,Pass freed,Done freed,Inactive freed", string.Join(",", seen));
		Assert.Equal(money + 3, Globals.Money);

		// The player busy at the slot keeps the driver away until 5 s after the last check; the car then drives off
		// with its ticket and there is nothing left to tow.
		OpenMenu(5);
		Clock(901);
		TrafficCar otc = over.GetComponent<TrafficCar>();
		Engine.Frames(60);
		Assert.Equal(TrafficCarState.Parked, otc.CurrentState);
		pc.SetMenuSelection("plates");
		Assert.True(World.RunUntil(() => pc.CurrentState == PlayerState.Idle, 300));
		int frames = 0;
		Assert.True(World.RunUntil(() => { frames++; return otc.CurrentState != TrafficCarState.Parked; }, 300));
		Assert.InRange(frames, 145, 155);
		Assert.True(World.RunUntil(() => otc.CurrentState == TrafficCarState.Unpark, 900), "unpark: " + otc.CurrentState);
		Assert.False(over.CanBeTowed() || traffic.CheckVisibleCarsWithTickets() || traffic.slots[5].IsFull);
		pc.TowBtnHandler();
		Engine.Frame();
		Assert.Equal(PlayerState.Idle, pc.CurrentState);
		Assert.Equal(1, Globals.TicketsValid);
	}

	static T State<T>(object machine) { return (T)machine.GetType().GetProperty("currentState", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(machine); }

	[Fact]
	public void TheGarbageTruckEmptiesAFullContainerAndLeaves()
	{
		Street();
		GarbageContainer container = World.Live<GarbageContainer>();
		container.shownBagsAmount = 2;
		// As the story's reward switches collection on; the manager's timer adds the third bag.
		Globals.Rewards(new List<string> { "garbage:enable" });
		GarbageManager garbage = GarbageManager.Instance;
		Assert.True(World.RunUntil(() => garbage.truck != null, 1200));
		Assert.Contains("[Garbage Manager] Dump truck called to GarbageContainer", World.Log);
		DumpTruck truck = garbage.truck;
		Assert.True(World.RunUntil(() => truck.garbageManNPC != null, 1200), "arrive: " + State<DumpTruckState>(truck));
		Assert.Equal(DumpTruckState.Work, State<DumpTruckState>(truck));
		Assert.True(Mathf.Abs(truck.transform.position.x + 60f) < 1f);
		GarbagemanNPC man = truck.garbageManNPC;
		List<GarbagemanNPCState> states = new List<GarbagemanNPCState>();
		Assert.True(World.RunUntil(() => { GarbagemanNPCState now = State<GarbagemanNPCState>(man); if (!states.Contains(now)) states.Add(now); return truck.garbageManNPC == null; }, 3000), "job: " + string.Join(",", states));
		Assert.Contains(GarbagemanNPCState.ReturnForNextBag, states);
		Assert.Contains(GarbagemanNPCState.ReturnToCar, states);
		Assert.Equal(0, container.shownBagsAmount);
		Assert.True(World.RunUntil(() => truck == null, 1500), "leave: " + State<DumpTruckState>(truck));
		Assert.False(traffic.IsParkingLaneStopped || garbage.dumptruckCalled || container.isBusy);
	}
}
