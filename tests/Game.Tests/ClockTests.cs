using UnityEngine;
using Xunit;

// The day clock in HHMM, as GameLevelController, the parking meters, SkipTime and the debug skips use it.
public class ClockTests
{
	// What GameLevelController.Initialize_Exit does for a fresh day: the end time, then the start time (800 when unset).
	static Game NewDay(int startTime)
	{
		World.Start();
		Game game = Game.Instance;
		game.ResetTimer(0);
		game.ResetTimer(1800);
		game.SkipToTime(Game.MilitaryTimeToSeconds(startTime, 800));
		return game;
	}

	[Fact]
	public void ADayRunsAMinuteASecondFromItsStartToItsEnd()
	{
		Game game = NewDay(GameSettings.CustomStartTime);
		Assert.Equal(800, Game.CurrentGameTime());
		Assert.Equal(600, game.GetTime());

		game.SkipToTime(Game.MilitaryTimeToSeconds(1059, 800));
		Engine.Frames(45);
		Assert.Equal(1100, Game.CurrentGameTime());
		Assert.True(Globals.CheckConditions(new System.Collections.Generic.List<string> { "time>=1100", "time<1101" }));

		game.PauseTime(true);
		Engine.Frames(300);
		Assert.Equal(1100, Game.CurrentGameTime());
		game.PauseTime(false);
		Engine.Frames(60);
		Assert.Equal(1102, Game.CurrentGameTime());
		Assert.Equal(418, game.GetTime());

		// GameLevelController ends the day when GetTime() reaches 0; the clock stops at the end time.
		game.SkipToTime(Game.MilitaryTimeToSeconds(1759, 800));
		Engine.Frames(45);
		Assert.Equal(0, game.GetTime());
		Assert.Equal(1800, Game.CurrentGameTime());

		// A start time that is no time of day falls back to 800.
		Assert.Equal(480, Game.MilitaryTimeToSeconds(2500, 800));
		Assert.Equal(480, Game.MilitaryTimeToSeconds(0, 800));
		Assert.False(Game.ValidateTime(1260));
		Assert.False(Game.ValidateTime(2400));
	}

	[Fact]
	public void MinutesAddedToTheClockCarryIntoTheHours()
	{
		Game game = NewDay(1059);
		Assert.Equal(1158, Game.AddTime(59));
		Assert.Equal(1328, Game.AddTime(149));
		Assert.Equal(1315, Game.CorrectMilitaryTime(1275));
		Assert.Equal(130, Game.CorrectMilitaryTime(90));

		// A parked car's meter (TrafficCar sets it from CarInfo.paidTime) counts down in clock minutes.
		ParkingSlot slot = new GameObject("slot").AddComponent<ParkingSlot>();
		slot.timeToPaid = Game.AddTime(149);
		Assert.Equal(149, slot.GetTimeLeftToPaidTimerComplete());
		game.SkipToTime(Game.MilitaryTimeToSeconds(1300, 800));
		Assert.Equal(28, slot.GetTimeLeftToPaidTimerComplete());
		game.SkipToTime(Game.MilitaryTimeToSeconds(1400, 800));
		Assert.Equal(0, slot.GetTimeLeftToPaidTimerComplete());

		// The debug skips add HHMM and leave the carry to the clock: 14:00 + 30 + 45 = 15:15.
		SROptions.CheckAndAddTime(30);
		SROptions.CheckAndAddTime(45);
		Assert.Equal(1515, Game.CurrentGameTime());
		SROptions.CheckAndAddTime(300);
		Assert.Equal(1755, Game.CurrentGameTime());
	}
}
