using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

// The debriefing's pay, quota and row rules (src/Debrief.cs) and the day table (src/DaysHandler.cs).
public class DebriefTests
{
	const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;

	// A finished day as the level leaves it: the day's counters, then the debrief scene until it has paid.
	static void Finish(int day, int required, int issued, Action more = null, Game.EndDayReasons end = Game.EndDayReasons.None)
	{
		World.Start();
		Engine.Frames(3);
		Globals.ClearGameVariables();
		Globals.ClearAllFlags();
		Globals.ClearGlobalVariables();
		Globals.CurrentDay = day;
		DaysHandler.SetupDay();
		Globals.Goals["any"] = required;
		Globals.TicketsRequired = required;
		Globals.TicketsIssued = issued;
		Globals.TicketsValid = issued;
		Globals.Money = 1000;
		if (more != null) more();
		Globals.EndDay = end;
		UnityEngine.SceneManagement.SceneManager.LoadScene("debrief");
		// Initialize_Exit pays as the debrief leaves Initialize for WaitForFadeIn (passed at once when the fader is already clear).
		PropertyInfo state = typeof(Debrief).GetProperty("currentState", Private);
		Assert.True(World.RunUntil(() => Debrief.Instance != null && (DebrifingStates)state.GetValue(Debrief.Instance) is DebrifingStates.WaitForFadeIn or DebrifingStates.ShowDebriefing));
		Assert.Contains("[Debrief] Loaded data from: Beat Cop Data Day " + (day == 1 ? "001/Debriefing001" : "002/Debriefing002"), World.Log);
	}

	static GameState Next { get { return (GameState)typeof(Debrief).GetField("nextState", Private).GetValue(World.Live<Debrief>()); } }

	static void Restore()
	{
		GameSettings.Load(Resources.Load<TextAsset>("GameSettings").text);
	}

	[Fact]
	public void TheQuotaIsPaidDoubledOrCutWithTheSettingsEconomy()
	{
		try
		{
			GameSettings.Load("{ \"Paycheck\": 200, \"MoneyBonus\": 0.25, \"MoneyPenalty\": 0.45, \"TicketQuotaPoliceBonus\": 7, \"NoTicketQuotaPolicePenalty\": -9 }");
			Finish(2, 3, 3);
			Assert.Equal(1200, Globals.Money);
			Assert.Equal(7, Globals.Police);
			Assert.DoesNotContain("Required tasks failed", World.Log);

			Finish(2, 3, 6);
			Assert.Equal(1250, Globals.Money);
			Assert.Equal(7, Globals.Police);

			// Missed: the row's -2 and the quota's -9; the pay keeps only its 45% (truncated 90).
			Finish(2, 3, 2);
			Assert.Contains("[Debrief] Required tasks failed", World.Log);
			Assert.Equal(1090, Globals.Money);
			Assert.Equal(-11, Globals.Police);

			// Per-type goals: every type must reach its own goal; the police stat follows the total count.
			Finish(2, 3, 3, () => { Globals.Goals["any"] = 0; Globals.Goals["parking"] = 2; Globals.Goals["tires"] = 1; Globals.Tickets["parking"] = 3; });
			Assert.Contains("[Debrief] Required tasks failed", World.Log);
			Assert.Equal(1090, Globals.Money);
			Assert.Equal(7, Globals.Police);

			// No quota: the pay alone, with no bonus and no quota change to the police stat.
			Finish(2, 0, 0);
			Assert.Equal(1200, Globals.Money);
			Assert.Equal(0, Globals.Police);
		}
		finally { Restore(); }
	}

	[Fact]
	public void InvalidTicketsAreReportedExceptOnNoCheckDays()
	{
		try
		{
			GameSettings.InvalidTicketReportChance = 2f;
			Finish(2, 2, 4, () => Globals.TicketsValid = 2);
			Assert.Equal(5 - 4, Globals.Police);
			Finish(1, 2, 4, () => Globals.TicketsValid = 2);
			// Day 1 only loses the honest_day row's point: the two reports (-4) are not rolled.
			Assert.Equal(5 - 1, Globals.Police);
		}
		finally { Restore(); }
	}

	[Fact]
	public void RowsGiveRewardsWhenTheirConditionsHoldAndPenaltiesOtherwise()
	{
		// Day 2: a FAIL row whose condition fails cuts the pay even with no quota goal set.
		Finish(2, 3, 1, () => Globals.Goals["any"] = 0);
		Assert.Contains("[Debrief] Required tasks failed", World.Log);
		Assert.Equal(1030, Globals.Money);
		Assert.Equal(-7, Globals.Police);
		Assert.Equal(0, Globals.People);

		Finish(2, 3, 3, () => { Globals.SetFlag("fire_out"); Globals.GlobalVariables["shifts"] = 2; });
		Assert.DoesNotContain("Required tasks failed", World.Log);
		Assert.Equal(3, Globals.People);
		Assert.Equal(1000 + 100 + 25, Globals.Money);

		// Day 1: pay comes from the first row, so the later FAIL row only takes police.
		Finish(1, 3, 3, () => Globals.SetFlag("honest_day"));
		Assert.Equal(5 + 2, Globals.Police);
		Assert.Equal(1100, Globals.Money);
		Finish(1, 3, 3, () => Globals.People = -10);
		Assert.Equal(5 - 1 - 3, Globals.Police);
		Assert.Equal(1100, Globals.Money);
		Assert.DoesNotContain("Required tasks failed", World.Log);
	}

	[Fact]
	public void TheNextStateIsANewDayTheDemoEndOrTheGameOver()
	{
		try
		{
			Finish(1, 0, 0);
			Assert.Equal(GameState.Briefing, Next);
			Assert.Equal(2, Globals.CurrentDay);

			GameSettings.DemoDays = 2;
			Finish(2, 0, 0);
			Assert.Equal(GameState.GameOver, Next);
			Assert.Equal(Game.EndDayReasons.DemoEnd, Globals.EndDay);
			Assert.Equal(2, Globals.CurrentDay);
			GameSettings.DemoDays = 0;

			GameSettings.Days = new List<int> { 1, 2 };
			Finish(2, 0, 0);
			Assert.Equal(GameState.GameOver, Next);
			Assert.Equal(2, Globals.CurrentDay);
			Assert.Equal(Game.EndDayReasons.None, Globals.EndDay);

			Finish(1, 0, 0, null, Game.EndDayReasons.Restart);
			Assert.Equal(1, Globals.CurrentDay);
		}
		finally { Restore(); }
	}

	[Fact]
	public void SetupDayGivesTheStartMoneyOnDayOneOrTheCustomStartDay()
	{
		World.Start();
		try
		{
			GameSettings.InitialMoney = 321;
			Globals.Money = 50;
			Globals.CurrentDay = 1;
			Globals.TicketsIssued = 4;
			DaysHandler.SetupDay();
			Assert.Equal(321, Globals.Money);
			Assert.Equal(0, Globals.TicketsIssued);
			Assert.Equal(321, Globals.GameVariables["money_day_start"]);

			Globals.Money = 50;
			Globals.CurrentDay = 3;
			DaysHandler.SetupDay();
			Assert.Equal(50, Globals.Money);
			GameSettings.CustomLaunchSettings = true;
			GameSettings.CustomStartDay = 3;
			DaysHandler.SetupDay();
			Assert.Equal(371, Globals.Money);
			Globals.CurrentDay = 4;
			DaysHandler.SetupDay();
			Assert.Equal(371, Globals.Money);
		}
		finally { Restore(); }
	}

	[Fact]
	public void TheDayNameIsTheFirstLineOfItsMotd()
	{
		World.Start();
		Assert.Equal("Monday", DaysHandler.DayInLanguage(1));
	}
}
