using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Ionic.Zip;
using TelteVel;
using UnityEngine;
using Xunit;

// Day saves, in-day saves, pruning, the profile info, cloud sync; Continue, load a day, rewind, load game.
// Each job fills the data folder in one start and is played in a second start on the same folder, as two host runs are.
public class SaveTests : IDisposable
{
	const BindingFlags Statics = BindingFlags.NonPublic | BindingFlags.Static;

	static GameState Scene { get { return Game.Instance.sceneManager.GetCurrentState(); } }
	static MainMenuStates Menu { get { return MainMenu.Instance.GetCurrentState(); } }
	static string InDay(string name) { return Path.Combine(InGameSaveManager.BeatCopInDaySavesPath, name); }
	static string Day(string name) { return Path.Combine(InGameSaveManager.BeatCopSavesPath, name); }
	static int Count(string line) { return World.Log.Split(line).Length - 1; }
	static string[] Saves(string folder) { return Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(n => n).ToArray(); }

	// The save paths are fixed on first use, so the data folder is set before.
	public SaveTests() { Engine.DataPath = World.Data; NewProcess(); }

	// The save manager's statics as a new process has them (each host run is one).
	static void NewProcess()
	{
		InGameSaveManager.profileStruct = default(InGameSaveManager.ProfileInfoStruct);
		InGameSaveManager.Synchronizing = false;
		InGameSaveManager.loadingSave = false;
		typeof(InGameSaveManager).GetField("_platformConnected", Statics).SetValue(null, false);
		typeof(InGameSaveManager).GetField("_gSaves", Statics).SetValue(null, null);
		typeof(InGameSaveManager).GetField("notEndYet", Statics).SetValue(null, true);
		typeof(InGameSaveManager).GetField("cloudConnectionState", Statics).SetValue(null, ConnectionState.Connected);
	}

	static readonly CultureInfo Culture = CultureInfo.CurrentCulture;

	public void Dispose()
	{
		CultureInfo.CurrentCulture = Culture;
		AndroidInAppPurchaseManager.Client.TestForgetPurchases();
		Game.IsLoadSpecificDay = false;
		InGameSaveManager.profileStruct.GameOver = false;
	}

	// World.Start without wiping the data folder: the next launch on the same --data.
	static void Restart()
	{
		Engine.Reset();
		NewProcess();
		typeof(MainMenu).GetField("StartApp", Statics).SetValue(null, false);
		typeof(MainMenu).GetField("firstTimeInWaitForFadeIn", Statics).SetValue(null, true);
		Program.Start(World.Data);
	}

	// The front end as the player walks it: the demo tap, no sign-in (asked on the first launch only), the tap to continue.
	static void ToMenu()
	{
		Assert.True(World.RunUntil(() => MainMenu.Instance != null && Menu == MainMenuStates.ShowTapToContinueDemo));
		Engine.PressMouse(0);
		Assert.True(World.RunUntil(() => Menu == MainMenuStates.SignToGamingPlatform || Menu == MainMenuStates.TapToContinue, 10));
		if (Menu == MainMenuStates.SignToGamingPlatform) World.Live<ConfirmationWindow>().Cancel();
		Assert.True(World.RunUntil(() => Menu == MainMenuStates.TapToContinue, 100));
		Engine.PressMouse(0);
		Assert.True(World.RunUntil(() => Menu == MainMenuStates.ShowMenu, 300));
	}

	// Intro and briefing skipped as their buttons do, until the working day plays.
	static void ToWork()
	{
		Assert.True(World.RunUntil(() => Scene == GameState.Intro || Scene == GameState.Briefing, 600));
		while (Scene == GameState.Intro)
		{
			Engine.Frames(100);
			if (World.Live<Intro>() != null) World.Live<Intro>().EndScene();
		}
		GoToWork();
	}

	// The briefing's "go to work" button, once it is shown.
	static void GoToWork()
	{
		int briefings = Count("[Brief] Enabling go to work button"), days = Count("[Game Level Controller] PlayGame_Enter");
		Assert.True(World.RunUntil(() => Count("[Brief] Enabling go to work button") > briefings, 1200));
		World.Live<Precinct>().EndScene();
		Assert.True(World.RunUntil(() => Count("[Game Level Controller] PlayGame_Enter") > days, 3000));
	}

	// A first launch that plays into day 1 and saves through the game's own calls: in-day saves (day, HHMM), then day saves.
	static void Fill(int[][] inDay, params int[] days)
	{
		World.Start();
		ToMenu();
		MainMenu.Instance.NewGame();
		ToWork();
		foreach (int[] at in inDay)
		{
			Globals.CurrentDay = at[0];
			Game.Instance.SkipToTime(Game.MilitaryTimeToSeconds(at[1], 800));
			InGameSaveManager.SaveGameOnDemand();
		}
		foreach (int day in days)
		{
			Globals.CurrentDay = day;
			Globals.SaveGame();
		}
		Restart();
		ToMenu();
	}

	[Fact]
	public void ContinueResumesTheDaySaveThenTheNewestInDaySave()
	{
		// Quit at day 2's briefing: the debriefing wrote day 2's save; day 1's autosaves are older.
		Fill(new[] { new[] { 1, 1000 }, new[] { 1, 1130 } }, 2);
		MainMenu.Instance.Continue();
		Assert.True(World.RunUntil(() => Scene == GameState.Briefing && World.Live<Precinct>() != null, 600));
		Assert.Equal(2, Globals.CurrentDay);
		Assert.Contains("[Globals] Loading game from: " + Day("BeatCopSave02.json"), World.Log);

		// Quit mid-day: the newest in-day save (day 2 at 10:45) wins over the day save.
		GoToWork();
		Game.Instance.SkipToTime(Game.MilitaryTimeToSeconds(1045, 800));
		InGameSaveManager.SaveGameOnDemand();
		Globals.Money = 1;
		Restart();
		ToMenu();
		Assert.Equal("BeatCopInDaySave02_1045.json", InGameSaveManager.GetLastAutoSave().Name);
		MainMenu.Instance.Continue();
		Assert.True(World.RunUntil(() => Scene == GameState.Game && World.Log.Contains("===---===DONE"), 3000));
		Assert.Equal(2, Globals.CurrentDay);
		Assert.Equal(1045, Game.CurrentGameTime());
		Assert.NotEqual(1, Globals.Money);
	}

	[Fact]
	public void ContinueAndLoadFromThePayWallDayAskForThePurchase()
	{
		Fill(new[] { new[] { 4, 1000 } }, 2);
		MainMenu.Instance.Continue();
		Engine.Frames(60);
		Assert.Equal(MainMenuStates.ShowMenu, Menu);
		Assert.Contains("[Billing] Purchase of FullGame cancelled", World.Log);

		MainMenu.Instance.ShowLoadGame();
		World.Live<LoadButton>().onButtonPress();
		LoadGameMenu.Instance.acceptBtn();
		Engine.Frames(60);
		Assert.False(LoadGameMenu.Instance.gameObject.activeSelf);
		Assert.Equal(string.Empty, LoadGameMenu.savePath);
		Assert.Equal(GameState.MainMenu, Scene);
		Assert.True(File.Exists(InDay("BeatCopInDaySave04_1000.json")));
	}

	[Fact]
	public void LoadGameListsTheInDaySavesAndLoadsTheChosenOne()
	{
		Fill(new[] { new[] { 1, 1000 }, new[] { 1, 1100 }, new[] { 1, 1130 } }, 2);
		MainMenu.Instance.ShowLoadGame();
		LoadButton[] buttons = UnityEngine.Object.FindObjectsOfType<LoadButton>();
		Assert.Equal(Saves(InGameSaveManager.BeatCopInDaySavesPath), buttons.Select(b => b.saveName).OrderBy(n => n).ToArray());
		Assert.Contains(buttons, b => b.GameTimeText.text.EndsWith("11:30"));

		// An older save than the newest asks first; accepting drops the later ones and the later day save.
		buttons.Single(b => b.saveName == "BeatCopInDaySave01_1000.json").onButtonPress();
		LoadGameMenu.Instance.acceptBtn();
		World.Live<ConfirmationWindow>().Accept();
		Assert.True(World.RunUntil(() => Scene == GameState.Game && World.Log.Contains("===---===DONE"), 3000));
		Assert.Equal(1000, Game.CurrentGameTime());
		Assert.Equal(new[] { "BeatCopInDaySave01_1000.json" }, Saves(InGameSaveManager.BeatCopInDaySavesPath));
		Assert.Empty(Saves(InGameSaveManager.BeatCopSavesPath));
	}

	// Quit in the middle of day 1: only in-day saves, which Load lists; Rewind lists day saves.
	[Fact]
	public void WithOnlyInDaySavesLoadIsOnAndRewindOff()
	{
		Fill(new[] { new[] { 1, 1000 } });
		Assert.Empty(Saves(InGameSaveManager.BeatCopSavesPath));
		Assert.True(MainMenu.Instance.loadGameBtn.interactable);
		Assert.False(MainMenu.Instance.rewindBtn.interactable);
	}

	[Fact]
	public void RewindTimeGoesBackADayAndDropsTheLaterSaves()
	{
		Fill(new[] { new[] { 3, 1000 } }, 2, 3);
		MainMenu.Instance.ShowRewindTime();
		RewindTimeMenu rewind = World.Live<RewindTimeMenu>();
		Assert.Equal("003", rewind.DayCounterText.text);
		rewind.PrevDayBtnHandler();
		rewind.PrevDayBtnHandler();
		Assert.Equal("002", rewind.DayCounterText.text);
		rewind.PlayBtnHandler();
		World.Live<ConfirmationWindow>().Accept();
		Assert.True(World.RunUntil(() => Scene == GameState.Briefing && World.Live<Precinct>() != null, 600));
		Assert.Equal(2, Globals.CurrentDay);
		Assert.Contains("Day To=0}", World.Log);
		Assert.Equal(new[] { "BeatCopSave02.json" }, Saves(InGameSaveManager.BeatCopSavesPath));
		Assert.Empty(Saves(InGameSaveManager.BeatCopInDaySavesPath));
	}

	[Fact]
	public void LoadSpecificDayTakesTheFieldsNumberAndThrowsOnAnEmptyField()
	{
		Fill(new int[0][], 2);
		MainMenu.Instance.dayField.text = string.Empty;
		Assert.Throws<FormatException>(() => MainMenu.Instance.LoadSpecificDay());
		Engine.Frames(30);
		Assert.Equal(MainMenuStates.ShowMenu, Menu);

		MainMenu.Instance.dayField.text = "2";
		MainMenu.Instance.LoadSpecificDay();
		Assert.True(World.RunUntil(() => Scene == GameState.Briefing && World.Live<Precinct>() != null, 600));
		Assert.Equal(2, Globals.CurrentDay);
		Assert.Equal(2, MainMenu.dayToLoad);
		Assert.False(Game.IsLoadSpecificDay);
		Assert.True(Belt.Instance.isTicketVisible);
	}

	static InGameSaveManager.ProfileInfoStruct ProfileInfo()
	{
		InGameSaveManager.ReadProfileInfo();
		return InGameSaveManager.profileStruct;
	}

	[Fact]
	public void AGameOverIsKeptInTheProfileAndASecondProfileStartsEmpty()
	{
		Fill(new[] { new[] { 1, 1000 }, new[] { 1, 1100 } }, 2);
		Assert.True(MainMenu.Instance.continueBtn.interactable);
		MainMenu.Instance.NewGame();
		World.Live<ConfirmationWindow>().Accept();
		ToWork();
		Globals.SetFlag("took_envelope");
		Assert.True(World.RunUntil(() => Scene == GameState.GameOver, 6000));
		Engine.Frames(10);
		Assert.True(ProfileInfo().GameOver);

		// A second profile (another data folder) starts with no saves; the first keeps its own.
		string first = World.Data + "-first";
		Directory.Move(World.Data, first);
		try
		{
			Restart();
			ToMenu();
			Assert.False(MainMenu.Instance.continueBtn.interactable);
			Assert.False(MainMenu.Instance.loadGameBtn.interactable);
			Assert.False(ProfileInfo().GameOver);
			Assert.Equal(new DateTime(2010, 1, 1), ProfileInfo().LastSaveTime);
			MainMenu.Instance.ProfileBtn();
			Assert.True(World.RunUntil(() => Menu == MainMenuStates.ShowMenu, 10));
		}
		finally
		{
			Directory.Delete(World.Data, true);
			Directory.Move(first, World.Data);
		}

		// Back on the first: Continue after a game over offers restart or load; restart clears it.
		Restart();
		ToMenu();
		MainMenu.Instance.Continue();
		World.Live<ConfirmationWindow>().RestartDay();
		Assert.True(World.RunUntil(() => Scene == GameState.Briefing, 600));
		Assert.False(ProfileInfo().GameOver);
	}

	[Fact]
	public void CloudSyncUploadsWhenSignedInAndBringsTheSavesBack()
	{
		Fill(new[] { new[] { 1, 1000 } }, 2);
		string[] local = Saves(InGameSaveManager.BeatCopInDaySavesPath).Concat(Saves(InGameSaveManager.BeatCopSavesPath)).ToArray();

		Assert.False(GamingPlatformManager.Initialized);
		// Not signed in: the sync waits for a platform that never comes and leaves the saves alone.
		InGameSaveManager.CheckCloudSaves();
		Engine.Frames(60);
		Assert.False(InGameSaveManager.Synchronizing);
		Assert.Equal(local, Saves(InGameSaveManager.BeatCopInDaySavesPath).Concat(Saves(InGameSaveManager.BeatCopSavesPath)).ToArray());

		// Signed in (the stand-in's local player): the first sync sends every local file up, from a device in one culture,
		// with a save time whose day (25) no culture could take for a month.
		CultureInfo.CurrentCulture = new CultureInfo("en-US");
		InGameSaveManager.WriteToProfileInfo(false, new DateTime(2026, 3, 25, 10, 0, 0));
		PlayerPrefs.DeleteKey("TryLogin");
		Restart();
		Assert.True(World.RunUntil(() => MainMenu.Instance != null && Menu == MainMenuStates.ShowTapToContinueDemo));
		Engine.PressMouse(0);
		Assert.True(World.RunUntil(() => Menu == MainMenuStates.SignToGamingPlatform, 10));
		World.Live<ConfirmationWindow>().Accept();
		Assert.True(World.RunUntil(() => Menu == MainMenuStates.TapToContinue, 600));
		Assert.True(World.RunUntil(() => !GamingPlatformManager.GameSaves.Synchronizing, 600));
		var cloud = GooglePlaySavedGamesManager.Instance;
		cloud.LoadAvailableSavedGames();
		Assert.Contains("SLOT1__ProfileInfo.json", cloud.AvailableGameSaves.Select(s => s.Title));
		Assert.Contains("SLOT1__BeatCopSaves18__BeatCopSave02.json", cloud.AvailableGameSaves.Select(s => s.Title));
		Assert.Equal(local.Length + 1, cloud.AvailableGameSaves.Count);

		// The local profile is lost (a new device, in another culture): the next sync finds the cloud newer and brings the files back.
		CultureInfo.CurrentCulture = new CultureInfo("de-DE");
		byte[] daySave = File.ReadAllBytes(Day("BeatCopSave02.json"));
		Directory.Delete(InGameSaveManager.Slot1FolderPath, true);
		InGameSaveManager.CheckCloudSaves();
		Assert.True(World.RunUntil(() => File.Exists(InGameSaveManager.ProfileInfoFilePath) && File.Exists(Day("BeatCopSave02.json")) && !InGameSaveManager.Synchronizing && !GamingPlatformManager.GameSaves.Synchronizing, 3000));
		Assert.True(World.RunUntil(() => Saves(InGameSaveManager.BeatCopInDaySavesPath).Concat(Saves(InGameSaveManager.BeatCopSavesPath)).Count() == local.Length, 600));
		Assert.Equal(daySave, File.ReadAllBytes(Day("BeatCopSave02.json")));
		Assert.Contains("Cloud profile is newer, download saves from cloud", World.Log);
	}

	// Empty files under save names: the pruning reads names only.
	static void Files(params string[] names)
	{
		World.Start();
		Engine.Frames(3);
		ProfileChooser.SetStandardFolderStruct();
		foreach (string name in names) File.WriteAllText(name.StartsWith("BeatCopInDaySave") ? InDay(name) : Day(name), string.Empty);
	}

	[Fact]
	public void PruningKeepsAWindowOfEarlierSavesAndDropsLaterOnes()
	{
		// The start of day 2: day 1's saves are shifted back 4 hours against 7:00; later ones and later days go.
		Files("BeatCopInDaySave01_1000.json", "BeatCopInDaySave01_1100.json", "BeatCopInDaySave01_1700.json", "BeatCopInDaySave02_0900.json",
			"BeatCopSave02.json", "BeatCopSave03.json");
		InGameSaveManager.RemoveUnneededSaves("2", "700");
		Assert.Equal(new[] { "BeatCopInDaySave01_1100.json", "BeatCopInDaySave01_1700.json" }, Saves(InGameSaveManager.BeatCopInDaySavesPath));
		Assert.Equal(new[] { "BeatCopSave02.json" }, Saves(InGameSaveManager.BeatCopSavesPath));
		Assert.Contains("BeatCopInDaySave02_0900.json za nowy", World.Log);

		// The end of day 3 (19:00): day 2 keeps 12:00-18:59, day 1 goes; on the day, 6 hours back or more goes.
		Files("BeatCopInDaySave01_1700.json", "BeatCopInDaySave02_1100.json", "BeatCopInDaySave02_1200.json", "BeatCopInDaySave02_1900.json",
			"BeatCopInDaySave03_1300.json", "BeatCopInDaySave03_1301.json");
		InGameSaveManager.RemoveUnneededSaves("03", "1900");
		Assert.Equal(new[] { "BeatCopInDaySave02_1200.json", "BeatCopInDaySave03_1301.json" }, Saves(InGameSaveManager.BeatCopInDaySavesPath));
		Assert.Contains("[InGameSaveManager]RemoveUnneededSaves() 1:1700 is too old compare to 3:1900", World.Log);

		// Before 13:00 on day 1, saves 6 hours back go.
		Files("BeatCopInDaySave01_0600.json", "BeatCopInDaySave01_0601.json");
		InGameSaveManager.RemoveUnneededSaves("01", "1200");
		Assert.Equal(new[] { "BeatCopInDaySave01_0601.json" }, Saves(InGameSaveManager.BeatCopInDaySavesPath));
	}

	static void Zip(string name, string json)
	{
		using (ZipFile zip = new ZipFile())
		{
			zip.AddEntry("Save", json);
			zip.Save(InDay(name));
		}
	}

	[Fact]
	public void ContinueComparesTheDaysInTheSaveNames()
	{
		Files("BeatCopSave05.json", "BeatCopSave03.json");
		string save = "{\"SDTS\":{\"GameVariables\":{\"day\":7}}}";
		Zip("BeatCopInDaySave07_0900.json", save);
		Zip("BeatCopInDaySave07_1130.json", save);
		Zip("BeatCopInDaySave06_1700.json", save);
		// Names, not file times, order the saves; a save that does not read is passed over.
		Zip("BeatCopInDaySave07_1200.json", "not json");
		Assert.Equal("BeatCopInDaySave07_1130.json", InGameSaveManager.GetLastAutoSave().Name);
		Assert.Contains("[Globals] AutoSaved game could not be loaded", World.Log);
		Assert.Equal("BeatCopSave05.json", InGameSaveManager.GetLastSavedDay().Name);
		Assert.Equal(7, InGameSaveManager.GiveIntFromString(InGameSaveManager.GetLastAutoSave().Name.Substring(16, 2)));
		Assert.Equal(5, InGameSaveManager.GiveIntFromString(InGameSaveManager.GetLastSavedDay().Name.Substring(11, 2)));
		Assert.Equal(915, InGameSaveManager.GiveIntFromString("0915"));
		Assert.Equal(1130, InGameSaveManager.GiveIntFromString(InGameSaveManager.GetLastAutoSave().Name.Substring(InGameSaveManager.GetLastAutoSave().Name.Length - 9, 4)));
		Assert.Equal(7, InGameSaveManager.ReadDataFromAutoSave(new FileInfo(InDay("BeatCopInDaySave06_1700.json")))["day"]);
		Assert.ThrowsAny<Exception>(() => InGameSaveManager.GiveIntFromString(string.Empty));

		// A file in the in-day folder that is no zip ends the search.
		File.WriteAllText(InDay("BeatCopInDaySave08_0800.json"), "{}");
		Assert.ThrowsAny<Exception>(() => InGameSaveManager.GetLastAutoSave());
	}

	[Fact]
	public void TheErrorPathsTheSaveCodeChecks()
	{
		Files();
		// No profile info: reading it throws; the folder setup writes one dated 2010-01-01.
		File.Delete(InGameSaveManager.ProfileInfoFilePath);
		Assert.ThrowsAny<Exception>(() => InGameSaveManager.ReadProfileInfo());
		ProfileChooser.SetStandardFolderStruct();
		Assert.Equal(new DateTime(2010, 1, 1), ProfileInfo().LastSaveTime);

		// An empty day save makes the whole list unreadable: Rewind's list throws.
		File.WriteAllText(Day("BeatCopSave02.json"), string.Empty);
		Assert.Null(Globals.LoadAllSaveGames());
		Assert.Contains("[Globals] Saved game could not be loaded", World.Log);
		Assert.Throws<ArgumentNullException>(() => World.Live<RewindTimeMenu>().Init());

		// A game over with no in-day save only marks the profile.
		InGameSaveManager.SwitchGameOver(true);
		Assert.True(ProfileInfo().GameOver);
		InGameSaveManager.SwitchGameOver(false);

		// Without the in-day folder the pruning throws.
		Directory.Delete(InGameSaveManager.BeatCopInDaySavesPath, true);
		Assert.Throws<DirectoryNotFoundException>(() => InGameSaveManager.RemoveUnneededSaves("2", "700"));
	}
}
