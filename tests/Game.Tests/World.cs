using System;
using System.IO;
using UnityEngine;

// Starts the game as the host does, on a fresh data folder, and keeps its log for the assertions.
public static class World
{
	public static readonly string Data = Path.Combine(Path.GetTempPath(), "game-tests-" + Environment.ProcessId);
	static StringWriter log;

	public static string Log { get { return log.ToString(); } }

	public static void Start()
	{
		Engine.Reset();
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
