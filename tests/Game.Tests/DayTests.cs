/*
 * Plays whole game days through the simulated engine, running frames until a scene, a menu state
 * or a log line shows up. Two helpers build on each other: ToMenu walks from start to the shown
 * menu, and ToWork goes on through a new game, the intro and the briefing into street play. The
 * tests then check the first day up to day 2, a game-over reward leading through the newspaper
 * back to the menu and the credits, and custom launch settings that pick the start day and time.
 * Static settings changed by a test are restored in finally blocks so later tests start from the
 * normal values.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

// A new game from the menu through the intro, the briefing, a working day and the debriefing.
public class DayTests
{
	static GameState Scene { get { return Game.Instance.sceneManager.GetCurrentState(); } }

	/// <summary>
	/// Skips the splash to start faster, then repeats the boot test's front-end steps: click,
	/// cancel sign-in, click. Only the final ShowMenu wait is asserted; the TapToContinue result is
	/// ignored.
	/// </summary>
	static void ToMenu()
	{
		GameSettings.SkipSplash = true;
		try { World.Start(); } finally { GameSettings.SkipSplash = false; }
		Assert.True(World.RunUntil(() => MainMenu.Instance != null && MainMenu.Instance.GetCurrentState() == MainMenuStates.ShowTapToContinueDemo));
		Engine.PressMouse(0);
		Assert.True(World.RunUntil(() => MainMenu.Instance.GetCurrentState() == MainMenuStates.SignToGamingPlatform, 10));
		World.Live<ConfirmationWindow>().Cancel();
		World.RunUntil(() => MainMenu.Instance.GetCurrentState() == MainMenuStates.TapToContinue, 100);
		Engine.PressMouse(0);
		Assert.True(World.RunUntil(() => MainMenu.Instance.GetCurrentState() == MainMenuStates.ShowMenu, 300));
	}

	/// <summary>
	/// Each stage is ended by calling its EndScene directly. Waiting for the go-to-work log line
	/// first makes sure the briefing has got that far before it is ended.
	/// </summary>
	static void ToWork()
	{
		ToMenu();
		World.Live<MainMenu>().NewGame();
		Assert.True(World.RunUntil(() => Scene == GameState.Intro && World.Live<Intro>() != null));
		World.Live<Intro>().EndScene();
		Assert.True(World.RunUntil(() => World.Log.Contains("[Brief] Enabling go to work button")));
		World.Live<Precinct>().EndScene();
		Assert.True(World.RunUntil(() => World.Log.Contains("[Game Level Controller] PlayGame_Enter")));
	}

	[Fact]
	public void ANewGameWorksItsFirstDayAndMovesToTheSecond()
	{
		ToWork();
		Assert.Equal(1, Globals.CurrentDay);
		Assert.Contains("[Bubble] Morning, officer. Welcome to the precinct.", World.Log);
		Assert.Contains("[Story Manager] 19 events ready for current day", World.Log);
		// The large bound gives the whole day room to play out until the debriefing.
		Assert.True(World.RunUntil(() => Scene == GameState.Debriefing, 20000));
		Assert.Contains("[Globals] Goals any: 3", World.Log);
		// The autosave and the time skip are both logged during the day. The file check shows that
		// the autosave was written to the in-day saves folder.
		Assert.Contains("[Game] Autosave at 1000", World.Log);
		Assert.NotEmpty(Directory.GetFiles(InGameSaveManager.BeatCopInDaySavesPath));
		Assert.Contains("[Skip Time] Skipping 30 minutes from 1200", World.Log);
		Assert.True(World.RunUntil(() => World.Log.Contains("[Debrief] Loaded data from: Beat Cop Data Day 001/Debriefing001")));
		// Three tickets were asked for and none was written: the quota penalty and the cut pay.
		Assert.Contains("[Debrief] Required tasks failed", World.Log);
		Assert.True(File.Exists(Path.Combine(InGameSaveManager.BeatCopSavesPath, "BeatCopSave02.json")));
		// This condition is never true, so it always runs the full bound of 60 and lets the
		// debriefing play on before it is ended. Its false result is not asserted.
		World.RunUntil(() => false, 60);
		World.Live<Debrief>().EndScene();
		Assert.True(World.RunUntil(() => World.Log.Contains("[Brief] Loaded data from: Beat Cop Data Day 002/Briefing002")));
		// The day counter is checked only after the day 2 briefing has loaded.
		Assert.Equal(2, Globals.CurrentDay);
	}

	[Fact]
	public void AGameOverRewardEndsTheDayInTheNewspaperThenTheMenu()
	{
		ToWork();
		// After the first autosave: the game over drops the newest in-day save.
		Assert.True(World.RunUntil(() => World.Log.Contains("[Game] Autosave at 900"), 2500));
		// The reward entry carries the reason go_fired. The later checks find that reason in the
		// analytics line and as the name of the active newspaper background.
		Globals.Rewards(new List<string> { "gameover:go_fired" });
		Assert.True(World.RunUntil(() => Scene == GameState.GameOver && World.Live<GameOver>() != null));
		Assert.True(World.RunUntil(() => World.Log.Contains("[Analytics] Game Over {Reason=go_fired}")));
		// The reason's newspaper, then the continue button.
		GameOver over = World.Live<GameOver>();
		// over is looked up once and reused, and the continue button must become active before the
		// newspaper and its background are checked.
		Assert.True(World.RunUntil(() => over.contButton.activeSelf, 300));
		Assert.True(over.newspaper.gameObject.activeSelf && over.backgrounds.transform.Find("go_fired").gameObject.activeSelf);
		over.EndScene();
		Assert.True(World.RunUntil(() => Scene == GameState.MainMenu && MainMenu.Instance != null));
		Assert.True(Game.IsGameOver);
		// After a game over, the test expects the menu to open at TapToContinue without the demo
		// and sign-in steps of a fresh start.
		Assert.True(World.RunUntil(() => MainMenu.Instance.GetCurrentState() == MainMenuStates.TapToContinue));
		Engine.PressMouse(0);
		Assert.True(World.RunUntil(() => MainMenu.Instance.GetCurrentState() == MainMenuStates.ShowMenu, 300));

		// The credits are started from the menu and must return to it on their own, logging
		// Credits Finished.
		MainMenu.Instance.CreditsBtn();
		Assert.True(World.RunUntil(() => Scene == GameState.Credits && World.Live<Credits>() != null));
		Assert.True(World.RunUntil(() => Scene == GameState.MainMenu, 20000));
		Assert.Contains("[Analytics] Credits Finished", World.Log);
	}

	// A custom launch starts on its own day (not behind the purchase wall) and time, with no saves; SkipBriefing goes
	// straight to the street.
	[Fact]
	public void ACustomLaunchGoesStraightToItsDayAndTime()
	{
		// Settings are loaded from a JSON string here. The finally block reloads the GameSettings
		// resource so later tests see the normal values.
		GameSettings.Load("{ \"CustomLaunchSettings\": true, \"CustomStartDay\": 2, \"CustomStartTime\": 1300 }");
		try
		{
			// A launch starts with the variables a new process has.
			Globals.ClearGameVariables();
			World.Start();
			Assert.True(World.RunUntil(() => World.Log.Contains("[Brief] Loaded data from: Beat Cop Data Day 002/Briefing002")));
			Assert.Equal(200, Globals.Money);

			// SkipBriefing stays set for the rest of this block, so the later start also goes
			// straight to the street.
			GameSettings.SkipBriefing = true;
			World.Start();
			Assert.True(World.RunUntil(() => World.Log.Contains("[Game Level Controller] PlayGame_Enter")));
			Assert.Contains("[Scene Manager] Skipping briefing", World.Log);
			Assert.DoesNotContain("[Scene Manager] Loading scene: precinct", World.Log);
			Assert.Equal(2, Globals.CurrentDay);
			// InRange lets the clock have moved on by up to 2 from the start time of 1300 by the
			// time of the check.
			Assert.InRange(Game.CurrentGameTime(), 1300, 1302);
			Assert.Contains("[Game] Autosave skipped", World.Log);

			// The purchase wall's day is not reached by a setting.
			GameSettings.CustomStartDay = Debrief.PayWallDay;
			// Cleared again so the previous launch's day does not carry over; asking for
			// PayWallDay must still start on day 1.
			Globals.ClearGameVariables();
			World.Start();
			Assert.True(World.RunUntil(() => World.Log.Contains("[Game Level Controller] PlayGame_Enter")));
			Assert.Equal(1, Globals.CurrentDay);
		}
		finally { GameSettings.Load(Resources.Load<TextAsset>("GameSettings").text); }
	}
}
