/*
 * Boots the game to its main menu and drives the developer tools from outside: keypad faction keys
 * gated by a setting, the console's line limit and idle trimming, option setters that write into
 * Globals, the FPS and memory readout, the version label, and the build script's pre and post
 * steps run by reflection in a temporary directory. Static settings a test changes are put back in
 * finally blocks.
 */
using System.IO;
using TMPro;
using UnityEngine;
using Xunit;

// The console, the debug keys, SROptions, the FPS counter, the version label, the editor build script's version bump.
public class DebugTests
{
	/// <summary>
	/// Each test starts a fresh World and waits until the scene manager reports MainMenu; a false
	/// result from RunUntil fails the test.
	/// </summary>
	static void Started()
	{
		World.Start();
		Assert.True(World.RunUntil(() => Game.Instance != null && Game.Instance.sceneManager.GetCurrentState() == GameState.MainMenu));
	}

	/// <summary>
	/// Sum of the four faction values, so one number shows whether the debug keys moved any of
	/// them.
	/// </summary>
	static int Factions { get { return Globals.Police + Globals.People + Globals.Mafia + Globals.Gang; } }

	[Fact]
	public void DebugKeysActOnlyWhenTheSettingsEnableThem()
	{
		Started();
		// Zeroing all four makes the sum equal exactly what the keys add.
		Globals.Police = Globals.People = Globals.Mafia = Globals.Gang = 0;
		Notebook.Show(Notebook.Tabs.APB);
		Assert.True(Notebook.Instance.gameObject.activeSelf);
		Engine.PressKey(KeyCode.KeypadPlus);
		Engine.Frame();
		// With EnableDebugKeys off, the press leaves the sum at 0.
		Assert.Equal(0, Factions);
		GameSettings.EnableDebugKeys = true;
		try
		{
			Engine.PressKey(KeyCode.KeypadPlus);
			Engine.Frame();
			// One KeypadPlus press raises the sum from 0 to 20, and one KeypadMinus press below
			// takes it back to 0.
			Assert.Equal(20, Factions);
			Engine.Frame();
			Engine.PressKey(KeyCode.KeypadMinus);
			Engine.Frame();
			Assert.Equal(0, Factions);
		}
		finally
		{
			// The setting is static, so it is switched off even when an assertion fails.
			GameSettings.EnableDebugKeys = false;
		}
	}

	[Fact]
	public void ConsoleKeepsTheLastTenLinesAndDropsTheOldestWhenIdle()
	{
		Started();
		var console = World.Live<DebugConsole>();
		for (int i = 1; i <= 12; i++) DebugConsole.Print("line {0}", i);
		Engine.Frame();
		// RemoveEmptyEntries keeps a trailing newline from counting as an extra line.
		Assert.Equal(10, console.console.text.Split('\n', System.StringSplitOptions.RemoveEmptyEntries).Length);
		Assert.DoesNotContain("line 2\n", console.console.text);
		Assert.Contains("| line 12", console.console.text);
		Engine.Frames(10 * 30 + 5);
		Assert.DoesNotContain("line 3\n", console.console.text);
		Assert.Contains("line 4\n", console.console.text);
	}

	[Fact]
	public void OptionsChangeWhatTheyNameAndTheCounterAndVersionShow()
	{
		Started();
		var options = SROptions.Current;
		// The setters write straight through, so Globals read back the values with no frame in
		// between.
		options.MONEY = 1234;
		options.POLICE = 42;
		Assert.Equal(1234, Globals.Money);
		Assert.Equal(42, Globals.Police);
		options.Teleportation = true;
		Assert.True(Globals.TeleportationEnabled);
		options.Teleportation = false;
		options.LogTracking();
		Assert.Contains("[Debug] Tracking L:", World.Log);
		options.EndDay();
		// EndDay ends the day with the Abort reason.
		Assert.Equal(Game.EndDayReasons.Abort, Globals.EndDay);

		var fps = World.Live<ShowFPS>();
		Engine.Frame();
		// The FPS text stays hidden while ShowFPSAndMEM is off; turning it on shows both the FPS
		// and memory texts on the next frame.
		Assert.False(fps.textFPS.gameObject.activeSelf);
		options.ShowFPSAndMEM = true;
		Engine.Frame();
		Assert.True(fps.textFPS.gameObject.activeSelf && fps.textMemory.gameObject.activeSelf);
		options.ShowFPSAndMEM = false;

		// The label is the version string after a size tag and the word Version.
		Assert.Equal("<size=12>Version " + Build.Version.VersionString, World.Live<DisplayVersion>().GetComponent<TextMeshProUGUI>().text);
	}

	[Fact]
	public void BuildScriptBumpsTheBuildNumberAndWritesTheVersionFiles()
	{
		// The process id keeps this temporary root apart from other test processes; the tree below
		// starts at build 41, minor 2 and major 1.
		string root = Path.Combine(Path.GetTempPath(), "build-script-" + System.Environment.ProcessId);
		string back = Directory.GetCurrentDirectory();
		Directory.CreateDirectory(Path.Combine(root, "Assets/Build/Version"));
		Directory.CreateDirectory(Path.Combine(root, "Assets/StreamingAssets/SoundBanks/Windows"));
		Directory.CreateDirectory(Path.Combine(root, "BeatCopAudio/GeneratedSoundBanks/Windows"));
		File.WriteAllText(Path.Combine(root, "Assets/Build/Version/build.txt"), "41");
		File.WriteAllText(Path.Combine(root, "Assets/Build/Version/minor.txt"), "2");
		File.WriteAllText(Path.Combine(root, "Assets/Build/Version/major.txt"), "1");
		File.WriteAllText(Path.Combine(root, "BeatCopAudio/GeneratedSoundBanks/Windows/Init.bnk"), "init");
		File.WriteAllText(Path.Combine(root, "BeatCopAudio/GeneratedSoundBanks/Windows/Soundbank.bnk"), "bank");
		// The build class is found by name; both steps are static, the pre step takes no arguments
		// and the post step one string.
		var build = typeof(Game).Assembly.GetType("BeatCop.Build");
		try
		{
			Directory.SetCurrentDirectory(root);
			build.GetMethod("Windows32Pre").Invoke(null, null);
			Assert.Contains("namespace Build", File.ReadAllText("Assets/Build/Version/Version.cs"));
			// The pre step writes a version one build ahead, padded to three digits (41 becomes
			// 042), without saving the new build number.
			Assert.Contains("return \"1.2.042\";", File.ReadAllText("Assets/Build/Version/Version.cs"));
			// The generated sound bank is copied into the streaming assets folder.
			Assert.Equal("bank", File.ReadAllText("Assets/StreamingAssets/SoundBanks/Windows/Soundbank.bnk"));
			Assert.Equal("41", File.ReadAllText("Assets/Build/Version/build.txt"));
			build.GetMethod("Windows32Post").Invoke(null, new object[] { "out" });
			// Only the post step stores the bumped build, 42, and writes the same version string
			// to version.txt.
			Assert.Equal("42", File.ReadAllText("Assets/Build/Version/build.txt"));
			Assert.Equal("1.2.042", File.ReadAllText("Assets/Build/Version/version.txt"));
			Assert.False(File.Exists("Assets/StreamingAssets/SoundBanks/Windows/Init.bnk"));
		}
		finally
		{
			// The working directory is restored before the temporary tree is deleted, so later
			// tests resolve relative paths from where they began.
			Directory.SetCurrentDirectory(back);
			Directory.Delete(root, true);
		}
	}
}
