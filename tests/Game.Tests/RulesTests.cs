/*
 * Exercises the rule data the game loads: settings JSON applied over the defaults, random cars
 * rolled for parking and the fixed wanted car, the private ticket check against a parked car and
 * meter, and the conditions and rewards strings, Lua rows included. Every row passes through
 * CleanData and the precompile step before it is checked or applied, and Boot clears game, flag
 * and variable state first.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

// The settings file, the car info that parking rests on and the conditions/rewards language.
public class RulesTests
{
	// A started game with its game, flag and variable state cleared.
	internal static void Boot()
	{
		World.Start();
		// Three frames let the start settle before its state is cleared.
		Engine.Frames(3);
		Globals.ClearGameVariables();
		Globals.ClearAllFlags();
		Globals.ClearGlobalVariables();
		Globals.ClearLocalVariables();
	}

	// As the conversation, story and debrief loaders read a list.
	static List<string> Conditions(params string[] rows) { return Globals.PrecompileConditions(Globals.CleanData(new List<string>(rows))); }
	static void Rewards(params string[] rows) { Globals.Rewards(Globals.PrecompileRewards(Globals.CleanData(new List<string>(rows)))); }
	internal static bool Holds(params string[] rows) { return Globals.CheckConditions(Conditions(rows)); }

	[Fact]
	public void TheSettingsFileSetsWhatItNamesAndLeavesTheRest()
	{
		World.Start();
		int money = GameSettings.InitialMoney;
		try
		{
			GameSettings.Load(Resources.Load<TextAsset>("GameSettings").text);
			Assert.DoesNotContain("Unknown setting", World.Log);
			GameSettings.Load("{ \"Paycheck\": 150, \"Days\": [2, 1], \"NoSuchSetting\": 1 }");
			Assert.Equal(150, GameSettings.Paycheck);
			// The Days list gains a leading 0: [2, 1] reads back as 0, 2, 1.
			Assert.Equal(new List<int> { 0, 2, 1 }, GameSettings.GetDaysList());
			// A setting the JSON does not name keeps its value; an unknown name is only logged.
			Assert.Equal(money, GameSettings.InitialMoney);
			Assert.Contains("[Game Settings] Unknown setting: NoSuchSetting", World.Log);
		}
		finally
		{
			GameSettings.Load(Resources.Load<TextAsset>("GameSettings").text);
		}
		// Reloading the shipped file in finally puts Paycheck back at 100.
		Assert.Equal(100, GameSettings.Paycheck);
	}

	[Fact]
	public void RandomCarsAreRolledAsTheChecksReadThem()
	{
		Boot();
		// A fixed seed makes the 40 rolls repeat from run to run.
		Random.InitState(7);
		CarManager cars = new GameObject("cars").AddComponent<CarManager>();
		Globals.CarStats.Reset();
		int bad = 0;
		for (int i = 0; i < 40; i++)
		{
			CarInfo info = cars.GetRandomCarToPark().GetComponent<Car>().info;
			Assert.InRange(info.paidTime, 0, 149);
			Assert.InRange(info.parkTime, 30, info.paidTime + 119);
			Assert.Matches(new Regex("^(NY|NJ|PA|CT):[A-Z]{3} [0-9]{3}$"), info.registration);
			// A registration reads STATE:ABC 123, and the two getters split it at the colon back
			// into the same string.
			Assert.Equal(info.registration, cars.GetRegistrationState(info.registration) + ":" + cars.GetRegistrationNumber(info.registration));
			// ShowTire shows one image per character; ShowLight one lamp per flag.
			Assert.Matches(new Regex("^[gb]{4}$"), info.tireSet);
			// Bad tires mean exactly one b among the four characters, okay tires none; bad lights
			// likewise mean exactly one dark lamp.
			Assert.Equal(info.tires == "okay" ? 0 : 1, Regex.Matches(info.tireSet, "b").Count);
			CarInfo.LightSet l = info.lightSet;
			int dark = (l.frontL ? 0 : 1) + (l.frontR ? 0 : 1) + (l.rearL ? 0 : 1) + (l.rearR ? 0 : 1);
			Assert.Equal(info.lights == "okay" ? 0 : 1, dark);
			bad += info.tires == "okay" ? 0 : 1;
		}
		Assert.Equal(40, Globals.CarStats.spawned);
		Assert.Equal(bad, Globals.CarStats.badTires);
		// With this seed both good and bad tires occur among the 40 cars.
		Assert.InRange(bad, 1, 39);

		// The named car takes fixed values rather than rolled ones.
		CarInfo wanted = cars.GetCar("wanted_sedan").GetComponent<Car>().info;
		Assert.Equal("NJ", cars.GetRegistrationState(wanted.registration));
		Assert.Equal("KLX 442", cars.GetRegistrationNumber(wanted.registration));
		Assert.Equal("gggg", wanted.tireSet);
		Assert.True(wanted.wanted && wanted.lightSet.frontL && wanted.lightSet.rearR);
		Assert.Equal(new List<string> { "police:2" }, wanted.towRewards);
	}

	[Fact]
	public void ATicketIsValidOnlyForWhatTheCarReallyBreaks()
	{
		Boot();
		Game game = Game.Instance;
		// Timer of 1800 at time 600; the wanted car gets bad tires while its lights stay fine, as
		// the failing lights ticket shows.
		game.ResetTimer(1800);
		game.SkipToTime(600);
		CarManager cars = new GameObject("cars").AddComponent<CarManager>();
		Car car = cars.GetCar("wanted_sedan").GetComponent<Car>();
		car.info.tires = "bad";
		ParkingSlot slot = new GameObject("slot").AddComponent<ParkingSlot>();
		slot.parkedCar = car;
		slot.hasParkingMeter = true;
		slot.timeToPaid = Game.AddTime(car.info.paidTime);
		Player pc = game.PC;
		Ticket ticket = pc.ticket;
		pc.lastParkingSlot = slot;
		// TicketValid is private; issue sets the three ticket boxes and asks it.
		MethodInfo valid = typeof(Player).GetMethod("TicketValid", BindingFlags.NonPublic | BindingFlags.Instance);
		System.Func<bool, bool, bool, bool> issue = (lights, tires, parking) =>
		{
			ticket.lights.isOn = lights;
			ticket.tires.isOn = tires;
			ticket.parking.isOn = parking;
			return (bool)valid.Invoke(pc, null);
		};

		// Ticking only what the car breaks passes; adding lights, or ticking parking alone while
		// 60 remain on the meter, fails.
		Assert.True(issue(false, true, false));
		Assert.False(issue(true, true, false));
		Assert.False(issue(false, false, true));
		Assert.Equal(60, slot.GetTimeLeftToPaidTimerComplete());
		game.SkipToTime(660);
		// At 660 the 60 remaining are used up, so parking becomes a valid charge next to tires.
		Assert.True(issue(false, true, true));
		game.SkipToTime(600);
		slot.noParking = true;
		// Back at 600 with time still paid, a no-parking slot or the f_no_parking_anywhere flag
		// makes parking valid anyway.
		Assert.True(issue(false, false, true));
		slot.noParking = false;
		Globals.SetFlag("f_no_parking_anywhere");
		Assert.True(issue(false, false, true));
	}

	[Fact]
	public void ComparisonsReadPredefinedGlobalAndLocalValues()
	{
		Boot();
		Globals.Money = 150;
		Globals.SetGlobalVariable("g_count", 3);
		Globals.SetLocalVariable("l_count", 5);
		// Bare names are predefined values, $ marks globals and # locals; spaces around the
		// operator are allowed and every row must hold.
		Assert.True(Holds("money >= 100", "money<151", "money!=149", "$g_count==3", "#l_count>$g_count", "$g_count<=#l_count"));
		// Money 150 passes the first row but $g_count>3 fails, so the list fails.
		Assert.False(Holds("money>=100", "$g_count>3"));
		// Unset variables read as 0, random passes both its bounds, and day is 1 after Boot.
		Assert.True(Holds("$g_unset==0", "#l_unset<1", "random>=1", "random<=100", "day==1"));
		// Reading an unset global creates its entry.
		Assert.True(Globals.GlobalVariables.ContainsKey("g_unset"));
		Holds("money>=$g_missing");
		Assert.Contains("[Globals] Undefined global variable: $g_missing", World.Log);
		// Predefined names are case-sensitive, so Money is rejected and logged.
		Holds("Money>=1000");
		Assert.Contains("Invalid predefined variable: Money", World.Log);
		// A null list and an empty row both hold; an empty fail list does not fail.
		Assert.True(Globals.CheckConditions(null) && Holds("") && !Globals.CheckFailConditions(new List<string>()));
	}

	[Fact]
	public void FlagsDailyFlagsAndTheirNegationsAreSetByRewards()
	{
		Boot();
		// CleanData drops the space after the colon.
		Rewards("flag:f_door", "daily: d_coffee");
		// A daily flag also satisfies flag:, and auto: holds for a set flag.
		Assert.True(Holds("flag:f_door", "daily:d_coffee", "flag:d_coffee", "not:f_other", "auto:f_door"));
		Assert.False(Holds("not:f_door"));
		Globals.ClearDailyFlags();
		// ClearDailyFlags removes d_coffee but keeps f_door.
		Assert.True(Holds("not:d_coffee", "flag:f_door"));
		Rewards("clear:f_door");
		Assert.False(Holds("flag:f_door"));
	}

	[Fact]
	public void StatRewardsAddWithinTheirLimits()
	{
		Boot();
		Globals.Police = 95;
		// Police 95 plus 10 stops at 100 and people at -100, stamina ends at 10, money goes to
		// -500 with no limit, and a non-number leaves gang at 0.
		Rewards("police:+10", "people: -250", "stamina:15", "money:-500", "bribes:2", "gang:abc");
		Assert.Equal(100, Globals.Police);
		Assert.Equal(-100, Globals.People);
		Assert.Equal(10, Globals.Stamina);
		Assert.Equal(-500, Globals.Money);
		Assert.Equal(2, Globals.Bribes);
		Assert.Equal(0, Globals.Gang);
		// For variables a signed value adds and a bare one assigns: 5 then +2 gives 7, 4 then -6
		// gives -2, and a later 3 sets g_x to 3.
		Rewards("$g_x:5", "$g_x:+2", "#l_y:4", "#l_y:-6");
		Assert.Equal(7, Globals.GlobalVariables["g_x"]);
		Assert.Equal(-2, Globals.LocalVariables["l_y"]);
		Rewards("$g_x:3");
		Assert.Equal(3, Globals.GlobalVariables["g_x"]);
	}

	[Fact]
	public void LuaConditionsAndRewardsRunOnTheSameState()
	{
		Boot();
		// Lua rows keep their text as written, spaces included, while other rows lose the space
		// after the colon.
		Assert.Equal(new List<string> { "lua: a  b", "police:5" }, Globals.CleanData(new List<string> { "lua: a  b", "police: 5" }));
		List<string> rich = Conditions("lua: game.money >= 100 and flags.f_lua", "money>=0");
		// A precompiled Lua condition is replaced by a generated key.
		Assert.StartsWith("lua_condition_", rich[0]);
		Globals.Money = 100;
		// Money is 100 but f_lua is unset, so the Lua condition fails.
		Assert.False(Globals.CheckConditions(rich));
		// The unset global is read as 0 (0 + 4 = 4), daily writes go to local variables, and mafia
		// drops from 0 by 300 but stops at -100.
		Rewards("lua: flags.f_lua = true; globals.g_lua = globals.g_lua + 4; daily.l_lua = 9; game.mafia = game.mafia - 300");
		Assert.True(Globals.CheckConditions(rich));
		Assert.Equal(4, Globals.GlobalVariables["g_lua"]);
		Assert.Equal(9, Globals.LocalVariables["l_lua"]);
		Assert.Equal(-100, Globals.Mafia);
		Assert.True(Holds("lua: globals.g_lua == 4 and not flags.f_none"));
		// A malformed Lua expression makes the condition fail rather than hold.
		Assert.False(Holds("lua: game.money >="));
	}
}
