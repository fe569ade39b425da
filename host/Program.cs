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
	// Scene name -> the root objects of that scene, each "TypeA,TypeB" (from the classes the code ties to each scene),
	// and the placeholders completed as FillPlaceholders says.
	public static readonly Dictionary<string, string[]> Scenes = new Dictionary<string, string[]>()
	{
		{ "start", new[] { "Game,GameScenesManager,ScreenFader,Strings,Conversations,ExBTrees,CustomCursor",
			"GameCamera,GameCameraPost,Camera,ShadowEffect,ColorCorrectionController,ProCamera2D,ProCamera2DForwardFocus,ProCamera2DCameraWindow,ProCamera2DNumericBoundaries,ProCamera2DShake,Persistent",
			"Player,PolyNavAgent,MoveVector,BehaviorTree,splineMove,Persistent",
			"Replay,Persistent", "ConfirmationWindow,Persistent", "RewindTimeMenu,Persistent", "CarLights,Persistent", "EventSystem,Persistent",
			"IntercomGUI,Persistent", "BCAchievements,Persistent", "MiniGamesManager,Persistent", "Menus,Persistent", "Persistent,Notebook", "Persistent,LoadGameMenu", "Belt", "GUIHelpers,Persistent", "TextEmitter,Persistent", "DebugConsole,Persistent", "ShowFPS,Persistent",
			"Menus.optionsMenu=OptionsMenu", "@Menus/Backdrop/ConfirmationWindow", "LoadGameMenu.loadGameScrollView=ScrollRect", "LoadGameMenu.loadButtonPrefab=Asset,RectTransform,Button,LoadButton", "Menus.topMenu=Button,Image,TopMenu", "TopMenu.achievementsButton>TextMeshProUGUI", "TopMenu.loadGameButton>TextMeshProUGUI",
			"Player.avatar=Animator,Actor,ParkedSort,Autosort", "Player.slotMenu=ParkingSlotMenu", "Player.slotMenu>RectTransform", "Player.meter=ParkingMeterDisplay,Inactive", "Player.carTicketMenu=Ticket", "Player.ticket=Ticket", "Player.tiresRefs[g,b]=SpriteRenderer",
			"@Player.registrationsParent/NY", "@Player.registrationsParent/NJ", "@Player.registrationsParent/PA", "@Player.registrationsParent/CT", "TextEmitter.carrier=Inactive,Rigidbody2D,FlyingText", "TextEmitter.content=Inactive,Image", "TextEmitter.content>TextMeshProUGUI",
			"ExBTrees.externalTrees[empty,npc_radio,npc_car,npc_goto_wait_leave,npc_goto_wait_stay,npc_goto_spawn_wait_stay,npc_goto_leave,npc_goto_despawn,npc_idle_leave,npc_goto_repeat_leave,"
				+ "player_check_lights,player_check_plates,player_check_tires,player_check_tires_return,player_place_ticket,player_search_car,driver_approach,driver_leave,driver_return,"
				+ "fireman_approach,fireman_return,garbageman_approach,garbageman_leave,garbageman_throw,policeman_arrest_begin,policeman_arrest_return,prisoner_arrest_return,towdriver_approach,towdriver_return]=ExternalBehaviorTree",
			"Bubbles/SpeechBubble,SpeechBubbleMiddle,KellyBubble,OptionsBubble,PhoneBubble,RadioBubble,ThoughtBubble=Bubble",
			"Entries/NotebookEntry,NotebookSeparator,NotebookTires,NotebookSuspect0,NotebookSuspect1,NotebookSuspect2,NotebookSuspect3=RectTransform,Image",
			"Entries/NotebookEntry,NotebookSeparator,NotebookTires,NotebookSuspect0,NotebookSuspect1,NotebookSuspect2,NotebookSuspect3>TextMeshProUGUI",
			"Debrief/Comment=TextMeshProUGUI", "Debrief/DebriefBubble=BubbleFX", "Timers/StoryTimer=RectTransform,TextMeshProUGUI", "Shadows/people_shadow=SpriteRenderer",
			"Markers/offscreen_left,offscreen_right,marker_npc,marker_story=SpriteRenderer,NPCMarker",
			"People/man,woman,kid,fireman,garbageman,policewoman1=%People,SpriteRenderer,Animator,Actor,-AutoAnimate,-PolyNavAgent,-BehaviorTree,-StoryNPC,-PassingNPC,-SpectatorNPC,-DriverNPC",
			"People/policewoman1=PolicemanNPC", "People/garbageman=GarbagemanNPC", "People/fireman/water_final=ParticleSystem,ParticleSystemRenderer", "People/fireman/puddle=SpriteRenderer",
			"Resources/Gameplay/HandcuffsIcon=HandcuffsIcon", "Resources/CrossSight=CrossSight", "Player.arrestCloudPrefab=SpriteRenderer", "Animals/pigeonpoop=SpriteRenderer,Autosort,PigeonPoop", "StoryItems/wallet=SpriteRenderer,Animator,BoxCollider2D,StoryItem",
			"IntercomGUI.buttons[tenant_1,tenant_2,tenant_3,tenant_4,tenant_5,tenant_6,tenant_7,tenant_8,tenant_9,tenant_10]=Button",
			"IntercomGUI.names[name_1,name_2,name_3,name_4,name_5,name_6,name_7,name_8,name_9,name_10]=TextMeshProUGUI" } },
		{ "splash", new[] { "GameRestarter,SplashScreens,VideoPlayer" } },
		{ "menu", new[] { "GameRestarter,MainMenu", "DisplayVersion", "MainMenu.profilePanel=ProfileChooser", "MainMenu.DemoCanvas=DemoCanvasController" } },
		{ "intro", new[] { "GameRestarter,Intro,VideoPlayer" } },
		{ "precinct", new[] { "GameRestarter,Precinct", "Precinct.sceneActors[sarge,captain]=PrecinctActor" } },
		{ "game", new[] { "GameRestarter,GameLevelController,HelicopterController,CarManager,StoryManager,Story,People,CrowdGenerator,ParkingSlotManager,GarbageManager,AnimalManager",
			"GameLevelController[StartPoint]=#StartPoint", "GameLevelController[walkmesh]=PolyNav2D", "GameLevelController[intercom]=Intercom", "StoryManager.radioNPC=-StoryNPC,Actor,-BehaviorTree,-PolyNavAgent",
			"@TrafficLanes/SlowLeftLane/Waypoint 0", "@TrafficLanes/SlowLeftLane/Waypoint 1", "@TrafficLanes/FastLeftLane/Waypoint 0", "@TrafficLanes/FastLeftLane/Waypoint 1",
			"@TrafficLanes/FastRightLane/Waypoint 0", "@TrafficLanes/FastRightLane/Waypoint 1", "TrafficManager", "GarbageContainer", "SpriteRenderer,Animator,Cat", "PayWall", "PuddleManager", "PuddleManager.prefab=SpriteRenderer,Puddle", "SpawnPointsPool", "PropMaster", "PropMaster[closed_sign,police_tape]=SpriteRenderer,StoryProp,Inactive", "InteriorsManager", "InteriorsManager[diner,pawnshop,tenement]=BoxCollider2D,InteriorNPC",
			"InteriorsManager[casino]=BoxCollider2D,InteriorNPC,MGPoker,InteriorCasino", "InteriorCasino.allCards[card*52]=Sprite", "InteriorCasino.playerCards[player*5]=SpriteRenderer",
			"InteriorCasino.opponentCards[opponent*5]=SpriteRenderer", "@InteriorsManager/casino/interiorObject/player", "@InteriorsManager/casino/interiorObject/middle", "@InteriorsManager/casino/interiorObject/actor",
			"@InteriorsManager/diner/interiorObject/player", "@InteriorsManager/diner/interiorObject/middle", "@InteriorsManager/diner/interiorObject/actor", "@InteriorsManager/pawnshop/interiorObject/player", "@InteriorsManager/pawnshop/interiorObject/middle", "@InteriorsManager/pawnshop/interiorObject/actor", "@InteriorsManager/tenement/interiorObject/player", "@InteriorsManager/tenement/interiorObject/middle", "@InteriorsManager/tenement/interiorObject/actor" } },
		{ "debrief", new[] { "GameRestarter,Debrief,DebriefAnimated,EndDebrief", "Debrief.Paywall=PayWall" } },
		{ "gameover", new[] { "GameRestarter,GameOver", "@GameOver/title/GameOver.gameOver", "@GameOver/backgrounds/go_fired", "@GameOver/backgrounds/go_terminated", "@GameOver/backgrounds/go_killed",
			"@GameOver/backgrounds/go_bomb", "@GameOver/backgrounds/pay_wall", "@GameOver/backgrounds/the_end" } },
		{ "credits", new[] { "GameRestarter,Credits" } },
	};

	// The variables each behaviour tree asset declares, by name and shared type, as the code writes them.
	static readonly Dictionary<string, string> TreeVariables = new Dictionary<string, string>()
	{
		{ "driver_leave,driver_return,fireman_approach,fireman_return,garbageman_approach,policeman_arrest_begin,policeman_arrest_return,prisoner_arrest_return",
			"path=SharedObject,driver=SharedGameObject,destination=SharedVector3" },
		{ "garbageman_leave,garbageman_throw,towdriver_approach,towdriver_return", "path=SharedObject,driver=SharedGameObject" },
		{ "driver_approach", "destination=SharedVector3" },
		{ "player_check_lights,player_check_plates,player_check_tires,player_check_tires_return,player_place_ticket,player_search_car",
			"CurrentPath=SharedObject,Player=SharedGameObject,Animator=SharedGameObject,Slot=SharedGameObject,Wait=SharedFloat" },
		{ "player_place_ticket", "ticket=SharedGameObject" },
		{ "npc_goto_wait_leave,npc_goto_repeat_leave", "goal=SharedVector3,despawn=SharedVector3,speed=SharedFloat" },
		{ "npc_goto_wait_stay", "goal=SharedVector3,speed=SharedFloat" },
		{ "npc_idle_leave", "despawn=SharedVector3,speed=SharedFloat" },
	};

	// The tasks of the trees that a job's result goes through, in order, each "Task field=value": a value that names one
	// of the tree's variables binds the field to it, any other is the field's own. The other trees hold no task.
	const string CheckStart = "SWSStart walkerObject=Player pathObject=CurrentPath waitForWaypointIndex=";
	const string CheckResume = "SWSResume walkerObject=Player waitForWaypointIndex=";
	static readonly Dictionary<string, string> TreeTasks = new Dictionary<string, string>()
	{
		{ "npc_goto_wait_leave", "PolyNavGoTo destination=goal;StoryNPCReady;WaitForNPCDone;PolyNavGoTo destination=despawn" },
		{ "npc_goto_wait_stay", "PolyNavGoTo destination=goal;StoryNPCReady;WaitForNPCDone" },
		{ "player_check_plates", CheckStart + "-1;CommenCarCheck;ShowPlates" },
		// Tires 1 and 2 on the left pair of the tires path, 3 and 4 on the right pair.
		{ "player_check_tires", CheckStart + "0;ShowTire tire=1;" + CheckResume + "2;ShowTire tire=2;" + CheckResume + "3;ShowTire tire=3;" + CheckResume + "5;ShowTire tire=4" },
		{ "player_check_tires_return", CheckStart + "-1" },
		// The lights path goes front left, front right, rear right, rear left (lamps 3, 0, 2, 1 of ShowLight).
		{ "player_check_lights", CheckStart + "0;ShowLight light=3;" + CheckResume + "1;ShowLight light=0;" + CheckResume + "2;ShowLight light=2;" + CheckResume + "3;ShowLight light=1;CommenCarCheck" },
		{ "player_search_car", CheckStart + "-1;Wait waitTime=Wait" },
		{ "player_place_ticket", CheckStart + "-1;Wait waitTime=Wait" },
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
		// A screen as wide as the street: the game scene's camera (half height 140) shows 1200 units across, a unit a pixel.
		Screen.SetResolution(1200, 280, true);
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
				// "mouse N X Y": the button pressed with the pointer at that screen point.
				string[] point = command.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
				if (point.Length == 4) Engine.SetMousePosition(new Vector3(float.Parse(point[2]), float.Parse(point[3]), 0f));
				Engine.PressMouse(int.Parse(words[1]));
				Engine.Frame();
				return true;
			case "drag":
				// "drag X1 Y1 X2 Y2": a mouse drag between those screen points; "drag" alone only shows the trunk's board.
				string[] ends = command.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
				if (ends.Length == 5 && !Engine.Drag(new Vector2(float.Parse(ends[1]), float.Parse(ends[2])), new Vector2(float.Parse(ends[3]), float.Parse(ends[4]))))
					Console.WriteLine("[Host] Nothing to drag at " + ends[1] + "," + ends[2]);
				Board();
				return true;
			case "call":
				Call(words[1], words.Length > 2 ? words[2] : null);
				return true;
			case "quit":
				return false;
			default:
				Console.Error.WriteLine("[Host] Unknown command: " + words[0] + " (frames N, key NAME, mouse N [X Y], drag [X1 Y1 X2 Y2], call Type.Method [arg], quit)");
				return true;
		}
	}

	// The trunk's board as the screen shows it: five rows of seven cells, each the number of the piece on it or 0.
	static void Board()
	{
		MGTrunk trunk = MiniGamesManager.Instance.currentMiniGame as MGTrunk;
		if (trunk == null) { Console.WriteLine("[Host] No trunk open"); return; }
		int[,] cells = new int[trunk.height, trunk.width];
		foreach (MGTrunkElement piece in trunk.container.GetComponentsInChildren<MGTrunkElement>())
		{
			int column = Mathf.RoundToInt(piece.rect.anchoredPosition.x / trunk.cellSize), row = Mathf.RoundToInt(-piece.rect.anchoredPosition.y / trunk.cellSize);
			for (int y = row; y < row + piece.elementHeightInCells; y++)
				for (int x = column; x < column + piece.elementWidthInCells; x++) cells[y, x] = int.Parse(piece.presetElementType);
		}
		for (int y = 0; y < trunk.height; y++) Console.WriteLine("[Host] Trunk " + string.Join(" ", Enumerable.Range(0, trunk.width).Select(x => cells[y, x])));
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
		return entries.Where(e => !e.Contains("=") && !e.Contains(">") && !e.StartsWith("@")).Select(e => e.Split(',').Select(n => Find(n)).ToArray()).ToArray();
	}

	static readonly string[] namespaces = { "", "UnityEngine.", "UnityEngine.UI.", "UnityEngine.EventSystems.", "UnityEngine.Video.", "TMPro.", "Com.LuisPedroFonseca.ProCamera2D.", "BehaviorDesigner.Runtime.", "BehaviorDesigner.Runtime.Tasks.", "BehaviorDesigner.Runtime.Tasks.SimpleWaypointSystem.", "SWS." };

	static BehaviorDesigner.Runtime.Tasks.Task Task(string[] step, BehaviorDesigner.Runtime.BehaviorSource tree)
	{
		var task = (BehaviorDesigner.Runtime.Tasks.Task)Activator.CreateInstance(Find(step[0]));
		foreach (string[] value in step.Skip(1).Select(v => v.Split('=')))
		{
			FieldInfo field = task.GetType().GetField(value[0]);
			var shared = (BehaviorDesigner.Runtime.SharedVariable)Activator.CreateInstance(field.FieldType);
			if (tree.GetVariable(value[1]) != null) shared.Name = value[1];
			else shared.SetValue(Convert.ChangeType(value[1], field.FieldType.GetProperty("Value").PropertyType, System.Globalization.CultureInfo.InvariantCulture));
			field.SetValue(task, shared);
		}
		return task;
	}

	static Type Find(string name, bool required = true)
	{
		Type type = namespaces.Select(ns => game.GetType(ns + name)).FirstOrDefault(t => t != null);
		if (type == null && required) throw new TypeLoadException("no type " + name);
		return type;
	}

	// The scene file would have put these components on the objects the inspector points at:
	// "Owner.field=Types" on the placeholder object of that field, "Owner.field>Types" on a new child of it,
	// "Owner.field[a,b]=Types" named objects (or assets) gathered into that array or list field ("name*N": name0 to
	// nameN-1), "Owner[a,b]=Types" named children of the owner, "Pool/prefabA,prefabB=Types" prefabs of a persistent
	// pool of the start scene ("Pool/prefab/child" a named child of it), "Resources/path=Types" the asset that
	// Resources.Load gives for that path,
	// "@a/b/c" plain objects that the code looks up by path (a name that is a type: its live component's object, and
	// "Type.field" the object that field points at, moved under the path before it); "Owner.field=Asset,Types" a prefab
	// asset outside the scene in that field.
	static void FillPlaceholders(string scene)
	{
		string[] entries;
		if (!Scenes.TryGetValue(scene, out entries)) return;
		foreach (string entry in entries.Where(e => e.Contains("=") || e.Contains(">")))
		{
			string[] sides = entry.Split('=', '>');
			if (entry.StartsWith("Resources/"))
			{
				Apply(Resources.Load<GameObject>(sides[0].Substring(10)), sides[1]);
				continue;
			}
			if (entry.Contains("/"))
			{
				string[] path = sides[0].Split('/');
				Pool(path[0], path[1].Split(','), sides[1], entry.Contains(">"), path.Length > 2 ? path[2] : null);
				continue;
			}
			string[] owner = sides[0].Split('.', '[', ']');
			Type ownerType = Find(owner[0]);
			Component live = (Component)UnityEngine.Object.FindObjectOfType(ownerType);
			FieldInfo field = sides[0].Contains(".") ? ownerType.GetField(owner[1], BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance) : null;
			if (field == null)
			{
				foreach (string name in owner[1].Split(',')) Apply(Child(live.transform, name), sides[1]);
				continue;
			}
			if (field.FieldType.IsArray || field.FieldType.IsGenericType)
			{
				string[] names = owner[2].Contains("*") ? Enumerable.Range(0, int.Parse(owner[2].Split('*')[1])).Select(n => owner[2].Split('*')[0] + n).ToArray() : owner[2].Split(',');
				Type element = field.FieldType.IsArray ? field.FieldType.GetElementType() : field.FieldType.GetGenericArguments()[0];
				Array items = Array.CreateInstance(element, names.Length);
				for (int i = 0; i < names.Length; i++)
				{
					UnityEngine.Object item;
					if (typeof(Component).IsAssignableFrom(element)) item = Apply(Child(live.transform, names[i]), sides[1]).GetComponent(element);
					else (item = (UnityEngine.Object)Activator.CreateInstance(element)).name = names[i];
					BehaviorDesigner.Runtime.BehaviorSource tree = (item as BehaviorDesigner.Runtime.ExternalBehavior)?.GetBehaviorSource();
					foreach (string variable in TreeVariables.Where(t => t.Key.Split(',').Contains(names[i])).SelectMany(t => t.Value.Split(',')))
						tree.SetVariable(variable.Split('=')[0], (BehaviorDesigner.Runtime.SharedVariable)Activator.CreateInstance(Find(variable.Split('=')[1])));
					if (TreeTasks.ContainsKey(names[i])) foreach (string step in TreeTasks[names[i]].Split(';')) tree.Tasks.Add(Task(step.Split(' '), tree));
					items.SetValue(item, i);
				}
				field.SetValue(live, field.FieldType.IsArray ? items : Activator.CreateInstance(field.FieldType, items));
				continue;
			}
			object value = live == null ? null : field.GetValue(live);
			GameObject holder = value is Component ? ((Component)value).gameObject : value as GameObject;
			if (holder == null && live != null && typeof(Component).IsAssignableFrom(field.FieldType))
			{
				// A reference to one of the game's own components: the one an earlier entry made, else a new child's.
				field.SetValue(live, UnityEngine.Object.FindObjectOfType(field.FieldType) ?? Apply(Child(live.transform, owner[1]), sides[1]).GetComponent(field.FieldType));
				continue;
			}
			if (sides[1].StartsWith("Asset,"))
			{
				// A prefab: an asset of the project, outside the scene.
				field.SetValue(live, holder = Resources.Load<GameObject>("Prefabs/" + owner[1]));
				sides[1] = sides[1].Substring(6);
			}
			if (holder == null) { Console.Error.WriteLine("[Host] No placeholder for " + sides[0]); continue; }
			Apply(entry.Contains(">") ? Child(holder.transform, sides[1]) : holder, sides[1]);
		}
		if (scene == "start")
		{
			TrunkPrefab();
			// People walk in one scene only: the PoolCleaner beside their pool empties it at each scene change.
			Apply(GameObject.Find("People"), "PoolCleaner");
			// The TV pointer on its own canvas (off TV it removes the canvas and keeps its place for the trunk's pieces).
			Apply(Child(Apply(new GameObject("PointerCanvas"), "RectTransform").transform, "Pointer"), "RectTransform,Image,MouseEmulatorScript");
		}
		if (scene == "debrief") StatRows();
		foreach (string entry in entries.Where(e => e.StartsWith("@")))
		{
			Transform parent = null;
			foreach (string name in entry.Substring(1).Split('/'))
			{
				// A name that is a type: its live component's object, "Type.field" the object of that field (moved under the
				// path so far).
				string[] parts = name.Split('.');
				Type type = Find(parts[0], false);
				Component found = type != null ? (Component)UnityEngine.Object.FindObjectOfType(type) : null;
				if (parts.Length > 1) found = (Component)type.GetField(parts[1]).GetValue(found);
				if (found != null && parent != null) found.transform.SetParent(parent);
				if (found != null) parent = found.transform;
				else if (parent != null) parent = parent.Find(name) ?? Child(parent, name).transform;
				else parent = (GameObject.Find(name) ?? new GameObject(name)).transform;
			}
		}
		if (scene == "game") StreetLayout();
	}

	// The trunk search's prefab, with blank art: a 7x5 grid of 32 px cells centred on it, pieces 1 (3x3), 2 (2x2), 3-4
	// (2x1), 5-7 (1x1) and the hidden gun, each sized in cells from its top-left. The mini-games' canvas fills the screen,
	// so their manager sits at the screen's centre.
	static void TrunkPrefab()
	{
		MGTrunk trunk = Apply(Resources.Load<GameObject>("Prefabs/MGTrunkPrefab"), "RectTransform,MGTrunk").GetComponent<MGTrunk>();
		MiniGamesManager manager = UnityEngine.Object.FindObjectOfType<MiniGamesManager>();
		manager.MGTrunkPrefab = trunk.gameObject;
		manager.transform.position = new Vector3(600f, 140f, 0f);
		trunk.container.transform.localPosition = new Vector3(-112f, 80f, 0f);
		Apply(trunk.bingo, "Animator");
		Apply(trunk.fail, "Animator");
		int[] sizes = { 3, 3, 2, 2, 2, 1, 2, 1, 1, 1, 1, 1, 1, 1, 2, 1 };
		trunk.trunkElements = Enumerable.Range(1, 7).Select(n => TrunkPiece("piece" + n, sizes[2 * n - 2], sizes[2 * n - 1], "MGTrunkElement")).ToList();
		trunk.trunkElements.ForEach(piece => piece.GetComponent<MGTrunkElement>().presetElementType = piece.name.Substring(5));
		trunk.hiddenElementPrefabs = new List<GameObject> { TrunkPiece("Contraband_gun", 2, 1, "#MGTrunkContrabandItem,Animator") };
	}

	// The street the camera shows from the start point (x -600 to 600): the three lanes, parking slots "Slot 01" to
	// "Slot 11" with meters along the parking lane (x = 100 * number - 600), 17 middle slots 75 apart, the spawn points by
	// the tags SpawnPointsPool reads (the bus stop on the sidewalk before the slots), the crowd's ends past the screen's,
	// the garbage container and a burning building (aux 1) with two windows and the ledge where the cat waits for the
	// pigeons.
	static void StreetLayout()
	{
		foreach (string lane in new[] { "SlowLeftLane,800,-1000,40", "FastLeftLane,800,-1000,80", "FastRightLane,-1000,800,110" })
		{
			string[] parts = lane.Split(',');
			GameObject.Find("TrafficLanes/" + parts[0] + "/Waypoint 0").transform.position = new Vector3(float.Parse(parts[1]), float.Parse(parts[3]), 0f);
			GameObject.Find("TrafficLanes/" + parts[0] + "/Waypoint 1").transform.position = new Vector3(float.Parse(parts[2]), float.Parse(parts[3]), 0f);
		}
		Transform slots = new GameObject("ParkingSlots").transform;
		UnityEngine.Object.FindObjectOfType<ParkingSlotManager>().parkingSlotArr = Enumerable.Range(1, 11).Select(n => ParkingSlot(slots, n, 100f * n - 600f)).ToArray();
		UnityEngine.Object.FindObjectOfType<TrafficManager>().middleSlots = Enumerable.Range(0, 17).Select(i => Point(null, "Middle " + i, 75f * i - 600f, 60f).gameObject).ToList();
		// Named as InteriorsManager finds the spot before a shop's door: "SpawnPoints/RandomSpawns/<interior>".
		Transform pool = UnityEngine.Object.FindObjectOfType<SpawnPointsPool>().transform;
		pool.name = "SpawnPoints";
		Transform random = Point(pool, "RandomSpawns", 0f, 0f);
		foreach (string spawn in new[] { "Spawn:-500:left_1,left_2,left_3,left_4,left_5", "Spawn:500:right_1,right_2,right_3,right_4,right_5", "RandomSpawn:100:bus_stop:-60", "RandomSpawn:-450:left",
			"RandomSpawn:450:right", "RandomSpawn:200:pizza", "RandomSpawn:-200:diner", "RandomSpawn:300:pawnshop", "AttractionSpawn:0:attraction_square", "PreacherSpawn:-300:preacher_1",
			"PreacherSpawn:-100:preacher_2", "GraffitiSpawn:-350:diner_graffiti", "StoryItemSpawn:-560:item_alley" })
		{
			string[] parts = spawn.Split(':');
			foreach (string name in parts[2].Split(','))
				Point(parts[0] == "RandomSpawn" ? random : pool, name, float.Parse(parts[1]), parts.Length > 3 ? float.Parse(parts[3]) : 0f).gameObject.tag = parts[0];
		}
		CrowdGenerator crowd = UnityEngine.Object.FindObjectOfType<CrowdGenerator>();
		crowd.left.position = new Vector3(-650f, 0f, 0f);
		crowd.right.position = new Vector3(650f, 0f, 0f);
		UnityEngine.Object.FindObjectOfType<GarbageContainer>().transform.position = new Vector3(20f, -120f, 0f);
		Transform house = Point(null, "building_611", 0f, 100f);
		Apply(Point(house, "ledge", 0f, -100f).gameObject, "BoxCollider2D,Ledge");
		FireBuilding building = Apply(Point(house, "fire", 0f, 0f).gameObject, "FireBuilding,Inactive").GetComponent<FireBuilding>();
		for (int i = 0; i < 2; i++)
		{
			FireWindow window = Apply(Child(building.transform, "window_" + i), "FireWindow").GetComponent<FireWindow>();
			window.individualNumber = i;
			window.fireBuilding = building;
			foreach (ParticleSystem ps in new[] { window.PSSparks, window.PSTopFire, window.PSSmoke, window.PSBottomFire }) Apply(ps.gameObject, "ParticleSystemRenderer");
			building.windows.Add(window);
		}
		UnityEngine.Object.FindObjectOfType<InteriorsManager>().fireBuildings = new List<FireBuilding> { building };
	}

	// A parking slot with its meter, the spots and paths its car and driver take, and its colliders.
	static ParkingSlot ParkingSlot(Transform slots, int n, float x)
	{
		GameObject go = Apply(Point(slots, "Slot " + n.ToString("00"), x, 0f).gameObject, "#ParkingSlot,PolygonCollider2D,BoxCollider2D,ParkingSlot");
		ParkingSlot slot = go.GetComponent<ParkingSlot>();
		slot.number = n;
		slot.address = n + " Main St";
		slot.hasParkingMeter = true;
		slot.gotoSlot = Point(go.transform, "goto", 0f, -60f);
		slot.parkingPosition = Point(go.transform, "park", 0f, 0f);
		slot.parkingPath = SlotPath(go.transform, "parking", 40f, 0f);
		slot.unparkingPath = SlotPath(go.transform, "unparking", 0f, 40f);
		slot.driverExits = new[] { Point(go.transform, "exit", 0f, -200f) };
		return slot;
	}

	static SWS.PathManager SlotPath(Transform parent, string name, float dx, float dy)
	{
		SWS.PathManager path = Apply(Point(parent, name, 0f, 0f).gameObject, "PathManager").GetComponent<SWS.PathManager>();
		path.waypoints = new[] { Point(path.transform, "Waypoint 0", dx, dy), Point(path.transform, "Waypoint 1", 0f, 0f) };
		return path;
	}

	// A plain object at that place under parent (a root of the scene when there is none).
	static Transform Point(Transform parent, string name, float x, float y)
	{
		Transform made = parent == null ? new GameObject(name).transform : Child(parent, name).transform;
		made.localPosition = new Vector3(x, y, 0f);
		return made;
	}

	// The debriefing's stat rows, one per stat it shows, each with its text.
	static void StatRows()
	{
		DebriefAnimated debrief = UnityEngine.Object.FindObjectOfType<DebriefAnimated>();
		debrief.statsUIEdit = new[] { "Money", "Police", "Mafia", "Gang", "People" }.Select(name => new StatsUI
		{
			type = (StatsChange.StatChangeType)Enum.Parse(typeof(StatsChange.StatChangeType), name),
			statText = Apply(Child(debrief.transform, name), "TextMeshProUGUI").GetComponent<TMPro.TextMeshProUGUI>()
		}).ToArray();
	}

	static GameObject TrunkPiece(string name, int width, int height, string types)
	{
		GameObject piece = Apply(Resources.Load<GameObject>("Prefabs/MGTrunk/" + name), "RectTransform,BoxCollider2D," + types);
		piece.GetComponent<RectTransform>().sizeDelta = new Vector2(width * 32, height * 32);
		piece.GetComponent<RectTransform>().pivot = new Vector2(0f, 1f);
		piece.GetComponent<BoxCollider2D>().size = new Vector2(width * 32, height * 32);
		piece.GetComponent<BoxCollider2D>().offset = new Vector2(width * 16, -height * 16);
		return piece;
	}

	static void Pool(string poolName, string[] prefabs, string types, bool onChild, string child)
	{
		GameObject holder = GameObject.Find(poolName);
		if (holder == null)
		{
			holder = new GameObject(poolName);
			holder.AddComponent<PathologicalGames.SpawnPool>().poolName = poolName;
			holder.AddComponent<Persistent>();
		}
		PathologicalGames.SpawnPool pool = holder.GetComponent<PathologicalGames.SpawnPool>();
		foreach (string name in prefabs)
		{
			Transform template;
			if (!pool.prefabs.TryGetValue(name, out template))
			{
				template = pool.prefabs[name] = Child(holder.transform, name).transform;
				template.gameObject.SetActive(false);
			}
			Apply(onChild ? Child(template, types) : child != null ? (template.Find(child) ?? Child(template, child).transform).gameObject : template.gameObject, types);
			// A RectTransform takes the place of the template's Transform.
			pool.prefabs[name] = template.gameObject.transform;
		}
	}

	static GameObject Child(Transform parent, string name)
	{
		GameObject made = new GameObject(name);
		made.transform.SetParent(parent);
		return made;
	}

	// Adds the components named ("-Type": switched off), "#Tag" sets the tag, "%Layer" the layer, "Inactive" switches the
	// object off.
	static GameObject Apply(GameObject holder, string types)
	{
		foreach (string typeName in types.Split(','))
		{
			if (typeName == "Inactive") { holder.SetActive(false); continue; }
			if (typeName.StartsWith("#")) { holder.tag = typeName.Substring(1); continue; }
			if (typeName.StartsWith("%")) { holder.layer = LayerMask.NameToLayer(typeName.Substring(1)); continue; }
			Type type = Find(typeName.TrimStart('-'));
			Component made = holder.GetComponent(type) ?? holder.AddComponent(type);
			Engine.Wire(made);
			if (typeName.StartsWith("-")) ((Behaviour)made).enabled = false;
		}
		return holder;
	}
}
