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
	// Scene name -> the root objects of that scene, each "TypeA,TypeB" (from the classes the code ties to each scene).
	// "Owner.field=TypeA,TypeB" puts those components on the placeholder object of that field.
	public static readonly Dictionary<string, string[]> Scenes = new Dictionary<string, string[]>()
	{
		{ "start", new[] { "Game,GameScenesManager,ScreenFader,Strings,Conversations,ExBTrees,PoolCleaner,CustomCursor",
			"GameCamera,Camera,ShadowEffect,ColorCorrectionController,ProCamera2D,ProCamera2DForwardFocus,ProCamera2DCameraWindow,ProCamera2DNumericBoundaries,ProCamera2DShake,Persistent",
			"Player,PolyNavAgent,MoveVector,BehaviorTree,splineMove,Persistent",
			"Replay,Persistent", "ConfirmationWindow,Persistent", "RewindTimeMenu,Persistent", "CarLights,Persistent", "EventSystem,Persistent",
			"Menus,Persistent", "Notebook,Persistent", "LoadGameMenu,Persistent", "Belt", "GUIHelpers,Persistent", "TextEmitter,Persistent",
			"Menus.optionsMenu=OptionsMenu", "Menus.topMenu=Button,TopMenu", "TopMenu.achievementsButton>TextMeshProUGUI",
			"Player.avatar=Animator", "TextEmitter.carrier=Inactive,Rigidbody2D,FlyingText", "TextEmitter.content=Inactive,Image", "TextEmitter.content>TextMeshProUGUI" } },
		{ "splash", new[] { "GameRestarter,SplashScreens,VideoPlayer" } },
		{ "menu", new[] { "GameRestarter,MainMenu", "DisplayVersion", "MainMenu.profilePanel=ProfileChooser", "MainMenu.DemoCanvas=DemoCanvasController" } },
		{ "intro", new[] { "GameRestarter,Intro" } },
		{ "precinct", new[] { "GameRestarter,Precinct" } },
		{ "game", new[] { "GameRestarter,GameLevelController,TrafficManager,CarManager,StoryManager,Story,People,SpawnPointsPool,CrowdGenerator,InteriorsManager,PropMaster,ParkingSlotManager,GarbageManager,AnimalManager" } },
		{ "debrief", new[] { "GameRestarter,Debrief,DebriefAnimated,EndDebrief" } },
		{ "gameover", new[] { "GameRestarter,GameOver" } },
		{ "credits", new[] { "GameRestarter,Credits" } },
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
			else if (args[i] == "--settings" && i + 1 < args.Length) GameSettings.Load(File.ReadAllText(args[++i]));
			else { Console.Error.WriteLine("usage: Host [--data DIR] [--settings FILE] [--script FILE] [--frames N]"); return 2; }
		}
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

		Start(Engine.DataPath);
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

	// The engine's start: the data folder, the scene table, then the start scene.
	public static void Start(string dataPath)
	{
		Engine.DataPath = dataPath;
		Directory.CreateDirectory(dataPath);
		Engine.SceneComponents = SceneTypes;
		Engine.SceneWired = FillPlaceholders;
		UnityEngine.SceneManagement.SceneManager.LoadScene("start");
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

	static Type[][] SceneTypes(string scene)
	{
		string[] entries;
		if (!Scenes.TryGetValue(scene, out entries)) return new Type[0][];
		return entries.Where(e => !e.Contains("=") && !e.Contains(">")).Select(e => e.Split(',').Select(Find).ToArray()).ToArray();
	}

	static readonly string[] namespaces = { "", "UnityEngine.", "UnityEngine.UI.", "UnityEngine.EventSystems.", "UnityEngine.Video.", "TMPro.", "Com.LuisPedroFonseca.ProCamera2D.", "BehaviorDesigner.Runtime.", "SWS." };

	static Type Find(string name)
	{
		Type type = namespaces.Select(ns => game.GetType(ns + name)).FirstOrDefault(t => t != null);
		if (type == null) throw new TypeLoadException("no type " + name);
		return type;
	}

	// The scene file would have put these components on the objects the inspector points at ("=": on that object,
	// ">": on a new child of it; "Inactive": a prefab kept switched off).
	static void FillPlaceholders(string scene)
	{
		string[] entries;
		if (!Scenes.TryGetValue(scene, out entries)) return;
		foreach (string entry in entries.Where(e => e.Contains("=") || e.Contains(">")))
		{
			bool child = !entry.Contains("=");
			string[] sides = entry.Split('=', '>');
			string[] owner = sides[0].Split('.');
			Type ownerType = Find(owner[0]);
			UnityEngine.Object live = UnityEngine.Object.FindObjectOfType(ownerType);
			FieldInfo field = ownerType.GetField(owner[1], BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
			object value = live == null ? null : field.GetValue(live);
			GameObject holder = value is Component ? ((Component)value).gameObject : value as GameObject;
			if (holder == null) { Console.Error.WriteLine("[Host] No placeholder for " + sides[0]); continue; }
			if (child)
			{
				GameObject made = new GameObject(sides[1]);
				made.transform.SetParent(holder.transform);
				holder = made;
			}
			foreach (string typeName in sides[1].Split(','))
				if (typeName == "Inactive") holder.SetActive(false);
				else Engine.Wire(holder.GetComponent(Find(typeName)) ?? holder.AddComponent(Find(typeName)));
		}
	}
}
