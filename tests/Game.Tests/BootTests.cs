/*
 * Drives a full start of the game through the simulated engine and checks scene state, main menu
 * state and log lines along the way. The first test follows the splash videos, cancels the gaming
 * platform sign-in, reaches the menu and quits with Escape. The second test checks that the splash
 * can be skipped by a setting or by a click.
 */
using UnityEngine;
using Xunit;

// The start boots through Initialization and the splash to the main menu front end.
public class BootTests
{
	/// <summary>
	/// Read again on every call, so RunUntil predicates see the scene manager's state as it changes
	/// between frames.
	/// </summary>
	static GameState Scene { get { return Game.Instance.sceneManager.GetCurrentState(); } }

	[Fact]
	public void StartPlaysTheSplashThenWalksTheMenuFrontEnd()
	{
		World.Start();
		Assert.True(World.RunUntil(() => Scene == GameState.MainMenu));
		Assert.Contains("[Localization] Language changes to: English", World.Log);
		// Contains only checks that each line appears somewhere in the log, not the order of the
		// two videos.
		Assert.Contains("[Splash] Starting movie playback: lanleNoVideo", World.Log);
		Assert.Contains("[Splash] Starting movie playback: prineFenVideo", World.Log);
		// MainMenu.Instance is tested for null first because the predicate can run before the menu
		// has set its instance.
		Assert.True(World.RunUntil(() => MainMenu.Instance != null && MainMenu.Instance.GetCurrentState() == MainMenuStates.ShowTapToContinueDemo));
		Assert.True(MainMenu.Instance.DemoCanvas.activeSelf);
		Assert.Contains("[Display Version]", World.Log);

		// The click moves the demo prompt on to sign-in, and cancelling its window must leave the
		// TryLogin preference at 0.
		Engine.PressMouse(0);
		Assert.True(World.RunUntil(() => MainMenu.Instance.GetCurrentState() == MainMenuStates.SignToGamingPlatform, 10));
		World.Live<ConfirmationWindow>().Cancel();
		Assert.Equal(0, PlayerPrefs.GetInt("TryLogin"));
		Assert.True(World.RunUntil(() => MainMenu.Instance.GetCurrentState() == MainMenuStates.TapToContinue, 100));
		Engine.PressMouse(0);
		Assert.True(World.RunUntil(() => MainMenu.Instance.GetCurrentState() == MainMenuStates.ShowMenu, 300));
		Assert.True(System.IO.Directory.Exists(InGameSaveManager.BeatCopInDaySavesPath));

		// One more frame is run so the Escape press is handled before QuitRequested is read.
		Engine.PressKey(KeyCode.Escape);
		Engine.Frame();
		Assert.True(Engine.QuitRequested);
	}

	[Fact]
	public void SkipSplashGoesStraightToTheMenuAndAClickSkipsAVideo()
	{
		// The setting is static, so finally restores it even when an assertion fails; otherwise
		// later tests would start without the splash.
		GameSettings.SkipSplash = true;
		try
		{
			World.Start();
			Assert.True(World.RunUntil(() => Scene == GameState.MainMenu, 10));
			Assert.DoesNotContain("[Splash]", World.Log);
		}
		finally
		{
			GameSettings.SkipSplash = false;
		}
		// The second start uses the default setting, so a click during the first video must move
		// playback on to the second and log the skip.
		World.Start();
		Assert.True(World.RunUntil(() => World.Log.Contains("Starting movie playback: lanleNoVideo")));
		Engine.PressMouse(0);
		Assert.True(World.RunUntil(() => World.Log.Contains("prineFenVideo"), 5));
		Assert.Contains("[Analytics] Splash Skipped", World.Log);
	}
}
