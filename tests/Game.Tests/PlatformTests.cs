/*
 * Runs the platform side of a first launch with purchases and achievements reset: the demo's tap
 * screen, the sign-in prompt and what accepting or declining it leaves, achievement unlocks, the
 * buy button, objects that hide once the game is bought, and the pay wall, shown directly or
 * reached at the end of day 3's debriefing. Purchases are recorded through the purchase client's
 * test hooks, and each test checks menu and scene states, PlayerPrefs, saves and log lines.
 */
using System;
using System.IO;
using System.Reflection;
using TelteVel;
using UnityEngine;
using Xunit;

// Sign-in from the main menu, the store answering unpaid, the demo canvas, HideIfGameIsBought and the pay wall.
public class PlatformTests : IDisposable
{
	/// <summary>
	/// Used to reach the private static achievements array in Fresh.
	/// </summary>
	const BindingFlags Statics = BindingFlags.NonPublic | BindingFlags.Static;

	static GameState Scene { get { return Game.Instance.sceneManager.GetCurrentState(); } }
	static MainMenuStates Menu { get { return MainMenu.Instance.GetCurrentState(); } }

	// The store stand-in and these statics outlive a start: each test begins and ends on an unpaid first launch.
	public PlatformTests() { Fresh(); }
	/// <summary>
	/// xUnit builds a new instance for each test and disposes it afterwards, so Fresh runs before
	/// and after every test.
	/// </summary>
	public void Dispose() { Fresh(); }

	static void Fresh()
	{
		AndroidInAppPurchaseManager.Client.TestForgetPurchases();
		HideIfGameIsBought.YouBoughtGame = false;
		// Day 4 is the wall day the debriefing tests rely on.
		Debrief.PayWallDay = 4;
		// Every achievement's isAchieved field is cleared so unlocks from an earlier test cannot
		// block new ones.
		foreach (object achievement in (Array)typeof(BCAchievements).GetField("achievements", Statics).GetValue(null))
			achievement.GetType().GetField("isAchieved").SetValue(achievement, false);
	}

	static void ToDemoTap()
	{
		World.Start();
		Assert.True(World.RunUntil(() => MainMenu.Instance != null && Menu == MainMenuStates.ShowTapToContinueDemo));
	}

	static void ToSignIn()
	{
		ToDemoTap();
		Engine.PressMouse(0);
		// One tap on the demo screen leads to the sign-in prompt within a limit of 10.
		Assert.True(World.RunUntil(() => Menu == MainMenuStates.SignToGamingPlatform, 10));
	}

	[Fact]
	public void SignInAcceptedConnectsThenSynchronizes()
	{
		ToSignIn();
		Assert.False(GamingPlatformManager.Initialized);
		World.Live<ConfirmationWindow>().Accept();
		// Accepting stores TryLogin as 1 and sets up the platform before any further frame runs.
		Assert.Equal(1, PlayerPrefs.GetInt("TryLogin"));
		Assert.True(GamingPlatformManager.Initialized);
		Assert.Equal(GamingPlatformType.GooglePlay, GamingPlatformManager.GetPlatformType());
		Assert.True(OptionsMenu.ShowAchievementButton);
		// After sign-in the menu synchronizes, waits for a tap and then reaches the main menu.
		Assert.True(World.RunUntil(() => Menu == MainMenuStates.Synchronize, 10));
		Assert.True(World.RunUntil(() => Menu == MainMenuStates.TapToContinue));
		Engine.PressMouse(0);
		Assert.True(World.RunUntil(() => Menu == MainMenuStates.ShowMenu, 300));
	}

	// Once signed in, a flag or a counter BCAchievements polls unlocks its achievement through the platform, once.
	[Fact]
	public void AchievementsUnlockOnceThroughThePlatform()
	{
		ToSignIn();
		World.Live<ConfirmationWindow>().Accept();
		Globals.SetFlag("achievement_cat");
		Globals.SetGlobalVariable("achv_bribe", 10);
		// With the flag and the counter set, the first unlock line appears within a limit of 200.
		Assert.True(World.RunUntil(() => World.Log.Contains("Achievement unlocked: achievement_first_time_is_not_a_crime"), 200));
		Engine.Frames(100);
		// After 100 more polling frames the cat_person unlock is still on exactly one log line,
		// and sticky_fingers never appears.
		Assert.Single(World.Log.Split('\n'), l => l.Contains("Achievement unlocked: achievement_cat_person"));
		Assert.DoesNotContain("achievement_sticky_fingers", World.Log);
		Assert.True(GamingPlatformManager.Achievements.IsAchievementUnlocked("achievement_cat_person"));
	}

	[Fact]
	public void SignInDeclinedLeavesThePlatformOff()
	{
		ToSignIn();
		World.Live<ConfirmationWindow>().Cancel();
		// Declining stores TryLogin as 0 and keeps the achievements button hidden.
		Assert.Equal(0, PlayerPrefs.GetInt("TryLogin"));
		Assert.False(GamingPlatformManager.Initialized);
		Assert.False(OptionsMenu.ShowAchievementButton);
		Assert.True(World.RunUntil(() => Menu == MainMenuStates.TapToContinue, 10));
		Assert.Contains("RejectSigningToGamingPlatform", World.Log);
	}

	[Fact]
	public void DemoCanvasShowsAndTheBuyButtonBuysNothing()
	{
		ToDemoTap();
		Assert.True(MainMenu.Instance.DemoCanvas.activeSelf);
		Assert.NotEmpty(MainMenu.Instance.DemoCanvas.GetComponent<DemoCanvasController>().textContainer.text);
		// The buy button starts a FullGame purchase that the client cancels, so nothing is owned.
		MainMenu.Instance.BuyFullGameBtnHandler();
		Assert.Contains("BUY DLC FullGame", World.Log);
		Assert.Contains("[Billing] Purchase of FullGame cancelled", World.Log);
		Assert.False(GamingPlatformManager.InAppPurchases.IsDlcPurchased("FullGame"));
	}

	[Fact]
	public void HideIfGameIsBoughtStaysUntilATestRecordsAPurchase()
	{
		ToDemoTap();
		GameObject badge = Engine.CreateSceneObject("Badge", typeof(HideIfGameIsBought));
		Engine.Frames(10);
		Assert.Contains("You don't bought this game", World.Log);
		// Unity's overloaded equality makes a destroyed object compare equal to null, so the badge
		// is still alive here.
		Assert.True(badge != null);
		AndroidInAppPurchaseManager.Client.TestRecordPurchase("FullGame");
		// Recording the purchase destroys the existing badge, and a badge created afterwards is
		// destroyed too.
		Assert.True(World.RunUntil(() => badge == null, 30));
		GameObject later = Engine.CreateSceneObject("Later", typeof(HideIfGameIsBought));
		Assert.True(World.RunUntil(() => later == null, 30));
	}

	// The story's Paywall event shows the wall through PayWall.Instance: the clock stops, a refused purchase keeps it up.
	[Fact]
	public void AStoryWallStopsTheClockUntilAPurchase()
	{
		ToDemoTap();
		GameObject holder = Engine.CreateSceneObject("PayWall", typeof(PayWall));
		// The holder stays inactive until ShowPayWall is called.
		Assert.False(holder.activeSelf);
		Engine.Frame();
		PayWall.Instance.ShowPayWall();
		Assert.True(holder.activeSelf);
		Assert.True(Game.Instance.TimePaused);
		Engine.Frames(5);
		MainMenu.Instance.BuyFullGameBtnHandler();
		// A buy attempt with nothing recorded leaves the wall up and time paused after 60 frames.
		Engine.Frames(60);
		Assert.True(holder.activeSelf);
		Assert.True(Game.Instance.TimePaused);
		AndroidInAppPurchaseManager.Client.TestRecordPurchase("FullGame");
		// Recording the purchase unpauses time at once, before any frame; the wall then hides
		// within 120.
		Assert.False(Game.Instance.TimePaused);
		Assert.True(World.RunUntil(() => !holder.activeSelf, 120));
	}

	// Day 3's debriefing, the day before the wall day (the start's table puts PayWall on Debrief.Paywall).
	static PayWall ToDebriefWall()
	{
		ToDemoTap();
		// Setting day 3 and the Debriefing state directly skips playing the day; with PayWallDay
		// at 4 from Fresh, ending this scene brings up the wall.
		Globals.CurrentDay = 3;
		Globals.EndDay = Game.EndDayReasons.None;
		Game.Instance.CurrentState = GameState.Debriefing;
		Assert.True(World.RunUntil(() => World.Log.Contains("[Analytics] Summary Started")));
		PayWall wall = Debrief.Instance.Paywall.GetComponent<PayWall>();
		Assert.False(wall.gameObject.activeSelf);
		Debrief.Instance.EndScene();
		Assert.True(World.RunUntil(() => wall.gameObject.activeSelf, 300));
		return wall;
	}

	static string DaySave(int day)
	{
		// {0:D2} pads the day to two digits, so day 4 gives 04 in the file name.
		return Path.Combine(InGameSaveManager.BeatCopSavesPath, string.Format("BeatCopSave{0:D2}.json", day));
	}

	[Fact]
	public void TheWallsBackButtonReturnsToTheMenuWithoutSavingTheDay()
	{
		PayWall wall = ToDebriefWall();
		// The wall holds the game in Debriefing through 120 frames.
		Engine.Frames(120);
		Assert.Equal(GameState.Debriefing, Scene);
		wall.BackToMenuBtnHandler();
		Assert.True(World.RunUntil(() => Scene == GameState.MainMenu, 10));
		// Leaving through the wall writes no save for day 4.
		Assert.False(File.Exists(DaySave(4)));
	}

	[Fact]
	public void APurchaseRecordedByTheTestLetsTheDayGoOn()
	{
		PayWall wall = ToDebriefWall();
		AndroidInAppPurchaseManager.Client.TestRecordPurchase("FullGame");
		Assert.True(World.RunUntil(() => Scene == GameState.Briefing, 300));
		// Buying lets the day go on to the briefing, writes day 4's save and logs day 3's summary
		// as ended.
		Assert.True(File.Exists(DaySave(4)));
		Assert.Contains("[Analytics] Summary Ended {Day=3}", World.Log);
	}
}
