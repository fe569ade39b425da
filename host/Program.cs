// The start: does the engine's part and no more. It sets the data folder, loads the start scene (the root object
// carrying Game and the persistent components), runs the frame loop, answers LoadScene from the scene table below,
// and reads typed commands that stand in for the player's hands.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;

public static class Program
{
	// Scene name -> the root components that scene holds (from the classes the code ties to each scene).
	// "Owner.field=TypeA,TypeB" puts those components on the placeholder object of that field.
	public static readonly Dictionary<string, string[]> Scenes = new Dictionary<string, string[]>()
	{
		{ "start", new[] { "Game", "GameScenesManager", "ScreenFader", "GameCamera", "Strings", "Menus", "CustomCursor", "Notebook", "Belt", "LoadGameMenu", "Conversations", "GUIHelpers", "ExBTrees", "TextEmitter", "Player", "PoolCleaner" } },
		{ "splash", new[] { "GameRestarter", "SplashScreens" } },
		{ "menu", new[] { "GameRestarter", "MainMenu", "MainMenu.profilePanel=ProfileChooser", "MainMenu.DemoCanvas=DemoCanvasController" } },
		{ "intro", new[] { "GameRestarter", "Intro" } },
		{ "precinct", new[] { "GameRestarter", "Precinct" } },
		{ "game", new[] { "GameRestarter", "GameLevelController", "TrafficManager", "CarManager", "StoryManager", "Story", "People", "SpawnPointsPool", "CrowdGenerator", "InteriorsManager", "PropMaster", "ParkingSlotManager" } },
		{ "debrief", new[] { "GameRestarter", "Debrief", "DebriefAnimated", "EndDebrief" } },
		{ "gameover", new[] { "GameRestarter", "GameOver" } },
		{ "credits", new[] { "GameRestarter", "Credits" } },
	};

	static readonly Assembly game = typeof(GameScenesManager).Assembly;

	public static int Main(string[] args)
	{
		string script = null;
		int maxFrames = -1;
		Engine.DataPath = Path.GetFullPath("userdata");
		for (int i = 0; i < args.Length; i++)
		{
			if (args[i] == "--data" && i + 1 < args.Length) Engine.DataPath = Path.GetFullPath(args[++i]);
			else if (args[i] == "--script" && i + 1 < args.Length) script = args[++i];
			else if (args[i] == "--frames" && i + 1 < args.Length) maxFrames = int.Parse(args[++i]);
			else { Console.Error.WriteLine("usage: Host [--data DIR] [--script FILE] [--frames N]"); return 2; }
		}
		Directory.CreateDirectory(Engine.DataPath);
		Engine.SceneComponents = SceneTypes;
		UnityEngine.SceneManagement.SceneManager.sceneLoaded += (scene, mode) => FillPlaceholders(scene.name);

		var commands = new Queue<string>();
		bool inputDone = false;
		if (script != null)
		{
			foreach (string line in File.ReadAllLines(script)) commands.Enqueue(line);
			inputDone = true;
		}
		else
		{
			var reader = new Thread(() =>
			{
				string line;
				while ((line = Console.ReadLine()) != null) lock (commands) commands.Enqueue(line);
				inputDone = true;
			});
			reader.IsBackground = true;
			reader.Start();
		}

		UnityEngine.SceneManagement.SceneManager.LoadScene("start");
		while (!Engine.QuitRequested && (maxFrames < 0 || Time.frameCount < maxFrames))
		{
			string command = null;
			lock (commands) if (commands.Count > 0) command = commands.Dequeue();
			if (command == null)
			{
				// Nothing typed: the game goes on by itself, at the pace of a real frame while someone may still type.
				Engine.Frame();
				if (!inputDone) Thread.Sleep(33);
				continue;
			}
			command = command.Trim();
			if (command.Length == 0 || command.StartsWith("#")) continue;
			Console.WriteLine("[Host] > " + command);
			try
			{
				if (!Run(command, maxFrames)) break;
			}
			catch (Exception e)
			{
				Console.Error.WriteLine("[Host] " + command + ": " + (e.InnerException ?? e).Message);
			}
		}
		Console.WriteLine("[Host] Stopped at frame " + Time.frameCount);
		return 0;
	}

	static bool Run(string command, int maxFrames)
	{
		string[] words = command.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
		switch (words[0])
		{
			case "frames":
				for (int n = int.Parse(words[1]); n > 0 && !Engine.QuitRequested && (maxFrames < 0 || Time.frameCount < maxFrames); n--) Engine.Frame();
				return true;
			case "key":
				foreach (string key in command.Substring(4).Split(new[] { ' ', '+' }, StringSplitOptions.RemoveEmptyEntries))
					Engine.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), key, true));
				Engine.Frame();
				return true;
			case "mouse":
				Engine.PressMouse(int.Parse(words[1]));
				Engine.Frame();
				return true;
			case "call":
				Call(words[1], words.Length > 2 ? words[2] : null);
				return true;
			case "quit":
				return false;
			default:
				Console.Error.WriteLine("[Host] Unknown command: " + words[0] + " (frames N, key NAME, mouse N, call Type.Method [arg], quit)");
				return true;
		}
	}

	// What a button wired to that public method does: calls it on the live component of that type.
	static void Call(string target, string arg)
	{
		int dot = target.LastIndexOf('.');
		Type type = game.GetType(target.Substring(0, dot), true);
		string name = target.Substring(dot + 1);
		MethodInfo method = type.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static)
			.FirstOrDefault(m => m.Name == name && m.GetParameters().Length == (arg == null ? 0 : 1));
		if (method == null) throw new MissingMethodException(target);
		object instance = null;
		if (!method.IsStatic)
		{
			instance = UnityEngine.Object.FindObjectOfType(type);
			if (instance == null) throw new InvalidOperationException("no live " + type.Name);
		}
		object[] values = arg == null ? new object[0] : new[] { Convert.ChangeType(arg, method.GetParameters()[0].ParameterType) };
		method.Invoke(instance, values);
	}

	static Type[] SceneTypes(string scene)
	{
		string[] entries;
		if (!Scenes.TryGetValue(scene, out entries)) return new Type[0];
		return entries.Where(e => !e.Contains("=")).Select(e => game.GetType(e, true)).ToArray();
	}

	// The scene file would have put these components on the objects the inspector points at.
	static void FillPlaceholders(string scene)
	{
		string[] entries;
		if (!Scenes.TryGetValue(scene, out entries)) return;
		foreach (string entry in entries.Where(e => e.Contains("=")))
		{
			string[] sides = entry.Split('=');
			string[] owner = sides[0].Split('.');
			UnityEngine.Object live = UnityEngine.Object.FindObjectOfType(game.GetType(owner[0], true));
			GameObject holder = live == null ? null : game.GetType(owner[0]).GetField(owner[1]).GetValue(live) as GameObject;
			if (holder == null) continue;
			foreach (string typeName in sides[1].Split(','))
				Engine.Wire(holder.AddComponent(game.GetType(typeName, true)));
		}
	}
}
