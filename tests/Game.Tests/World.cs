using System;
using System.IO;
using System.Reflection;
using UnityEngine;

// Starts the game as the host does, on a fresh data folder, and keeps its log for the assertions.
public static class World
{
	public static readonly string Data = Path.Combine(Path.GetTempPath(), "game-tests-" + Environment.ProcessId);
	static StringWriter log;

	public static string Log { get { return log.ToString(); } }

	// Each start is a first launch: the statics of the menu and the text emitter that outlive a restart are put back.
	public static void Start()
	{
		Engine.Reset();
		const BindingFlags statics = BindingFlags.NonPublic | BindingFlags.Static;
		typeof(MainMenu).GetField("StartApp", statics).SetValue(null, false);
		typeof(MainMenu).GetField("firstTimeInWaitForFadeIn", statics).SetValue(null, true);
		((System.Collections.IList)typeof(TextEmitter).GetField("texts", statics).GetValue(null)).Clear();
		typeof(TextEmitter).GetField("flush", statics).SetValue(null, false);
		Globals.ActualGame = false;
		if (Directory.Exists(Data)) Directory.Delete(Data, true);
		log = new StringWriter();
		Console.SetOut(log);
		Program.Start(Data);
	}

	// Runs frames until the condition holds; false when it never did.
	public static bool RunUntil(Func<bool> condition, int maxFrames = 3000)
	{
		for (int i = 0; i < maxFrames; i++)
		{
			if (condition()) return true;
			Engine.Frame();
		}
		return condition();
	}

	public static T Live<T>() where T : UnityEngine.Object
	{
		return UnityEngine.Object.FindObjectOfType<T>();
	}
}
