// Stand-in for the engine's player loop: the driver that the host and tests call (frames, scene building and wiring, input).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class Engine
	{
		public static Func<string, Type[][]> SceneComponents;
		public static Action<string> SceneWired;    // after a scene's wiring, before its Awake: the host completes the placeholders
		public static string DataPath = Path.GetFullPath("userdata");
		public static string ResourcesPath = Path.Combine(AppContext.BaseDirectory, "Resources");
		public static bool QuitRequested;

		private enum Phase { None, Start, Fixed, Update, Coroutines, Invokes, Late, EndOfFrame, Destroy }

		private class InvokeEntry
		{
			public MonoBehaviour target;
			public string method;
			public double due;
			public float rate;
			public bool cancelled;
		}

		private class DelayedDestroy
		{
			public Object target;
			public double due;
		}

		private const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		private static readonly Type[] coreTypes = { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform) };
		private static readonly List<GameObject> objects = new List<GameObject>();
		private static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		private static readonly List<MonoBehaviour> pendingStarts = new List<MonoBehaviour>();
		private static readonly List<Coroutine> coroutines = new List<Coroutine>();
		private static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
		private static readonly List<Object> destroyQueue = new List<Object>();
		private static readonly List<DelayedDestroy> delayedDestroys = new List<DelayedDestroy>();
		private static readonly Dictionary<string, MethodInfo> methodCache = new Dictionary<string, MethodInfo>();
		private static readonly Dictionary<Type, Type[]> requiredCache = new Dictionary<Type, Type[]>();
		private static readonly HashSet<GameObject> buildingRoots = new HashSet<GameObject>();
		private static string pendingScene;
		private static bool inFrame;
		private static bool quitSent;
		private static Phase phase;
		private static int serial;

		// ---- driver ----

		public static void Frame()
		{
			if (inFrame)
			{
				Debug.LogError("[Engine] Frame() called from inside a frame");
				return;
			}
			inFrame = true;
			serial++;
			try
			{
				Input.BeginFrame();
				phase = Phase.Start;
				ProcessStarts();
				phase = Phase.Fixed;
				// Exactly one FixedUpdate pass runs per Frame, after the Start pass and before
				// Update. Unity runs FixedUpdate on its fixed timestep, so a real frame can have
				// zero passes or several. As a result, WaitForFixedUpdate here always resumes in
				// the next frame's single pass.
				foreach (MonoBehaviour b in behaviours.ToArray())
				{
					if (Ready(b) && b.fixedUpdateCall != null)
					{
						Run(b.fixedUpdateCall);
					}
				}
				ResumeCoroutines(Phase.Fixed);
				phase = Phase.Update;
				foreach (MonoBehaviour b in behaviours.ToArray())
				{
					if (Ready(b) && b.updateCall != null)
					{
						Run(b.updateCall);
					}
				}
				phase = Phase.Coroutines;
				ResumeCoroutines(Phase.Coroutines);
				phase = Phase.Invokes;
				RunInvokes();
				phase = Phase.Late;
				foreach (MonoBehaviour b in behaviours.ToArray())
				{
					if (Ready(b) && b.lateUpdateCall != null)
					{
						Run(b.lateUpdateCall);
					}
				}
				phase = Phase.EndOfFrame;
				ResumeCoroutines(Phase.EndOfFrame);
				phase = Phase.Destroy;
				ProcessDestroys();
				if (pendingScene != null)
				{
					LoadNow(pendingScene);
				}
				if (QuitRequested)
				{
					SendQuit();
				}
				Compact();
			}
			finally
			{
				Time.Advance();
				Input.EndFrame();
				phase = Phase.None;
				inFrame = false;
			}
		}

		public static void Frames(int n)
		{
			for (int i = 0; i < n; i++)
			{
				Frame();
			}
		}

		public static void Reset()
		{
			foreach (GameObject g in objects.ToArray())
			{
				if (!g.destroyed && g.transformComponent.parentTransform == null)
				{
					DestroyNow(g);
				}
			}
			objects.Clear();
			behaviours.Clear();
			pendingStarts.Clear();
			coroutines.Clear();
			invokes.Clear();
			destroyQueue.Clear();
			delayedDestroys.Clear();
			pendingScene = null;
			QuitRequested = false;
			quitSent = false;
			serial = 0;
			Time.Reset();
			Input.Reset();
			SceneManager.Reset();
			Resources.Forget();
			PlayerPrefs.Forget();
		}

		public static GameObject CreateSceneObject(string name, params Type[] components)
		{
			return BuildRoots(name, new[] { components ?? new Type[0] });
		}

		public static void PressKey(KeyCode k)
		{
			Input.pendingKeys.Add(k);
		}

		public static void PressMouse(int button)
		{
			Input.pendingMouse.Add(button);
		}

		public static void PressButton(string name)
		{
			Input.pendingButtons.Add(name);
		}

		public static void SetAxis(string name, float v)
		{
			Input.axes[name] = v;
		}

		public static void SetMousePosition(Vector3 p)
		{
			Input.mousePos = p;
		}

		// A mouse drag as the event system delivers it: the topmost active drag handler whose rect holds the start point
		// (the last made is drawn on top) gets OnBeginDrag, then OnDrag once a frame as the pointer moves to the end point
		// in steps of at most 8 px ("Mouse X" and "Mouse Y" give each step), and OnEndDrag there. False when no handler is
		// under the start point.
		public static bool Drag(Vector2 from, Vector2 to)
		{
			MonoBehaviour handler = null;
			foreach (MonoBehaviour b in behaviours)
			{
				// Unity's input module finds the drag target differently. It raycasts the pointer,
				// takes the first IDragHandler up the parents of the hit object, and calls
				// OnBeginDrag only once the pointer has passed the event system's drag threshold.
				// Here any ready IBeginDragHandler whose own RectTransform holds the start point
				// qualifies, and nothing in front of it blocks it. OnBeginDrag also fires at the
				// start point itself, with no threshold.
				if (b is EventSystems.IBeginDragHandler && Ready(b) && b.transform is RectTransform && RectTransformUtility.RectangleContainsScreenPoint((RectTransform)b.transform, from))
				{
					handler = b;
				}
			}
			if (handler == null)
			{
				return false;
			}
			EventSystems.PointerEventData data = new EventSystems.PointerEventData(EventSystems.EventSystem.current) { position = from };
			SetMousePosition(from);
			((EventSystems.IBeginDragHandler)handler).OnBeginDrag(data);
			Frame();
			int steps = Mathf.CeilToInt(Vector2.Distance(from, to) / 8f);
			for (int i = 1; i <= steps; i++)
			{
				Vector2 p = Vector2.Lerp(from, to, (float)i / steps);
				SetAxis("Mouse X", p.x - data.position.x);
				SetAxis("Mouse Y", p.y - data.position.y);
				SetMousePosition(data.position = p);
				(handler as EventSystems.IDragHandler)?.OnDrag(data);
				Frame();
			}
			SetAxis("Mouse X", 0f);
			SetAxis("Mouse Y", 0f);
			(handler as EventSystems.IEndDragHandler)?.OnEndDrag(data);
			Frame();
			return true;
		}

		// ---- objects and components ----

		internal static void Register(GameObject g)
		{
			objects.Add(g);
		}

		internal static GameObject[] LiveObjects()
		{
			List<GameObject> live = new List<GameObject>(objects.Count);
			foreach (GameObject g in objects)
			{
				if (!g.destroyed)
				{
					live.Add(g);
				}
			}
			return live.ToArray();
		}

		internal static GameObject NewAsset(string name)
		{
			GameObject g = new GameObject(name, typeof(Transform), true);
			g.isAsset = true;
			g.limbo = false;
			return g;
		}

		internal static Component AddComponent(GameObject go, Type type)
		{
			if (Object.IsNull(go))
			{
				Debug.LogError("[Engine] AddComponent on a destroyed GameObject");
				return null;
			}
			// This checks for no DisallowMultipleComponent attribute, so a second copy of such a
			// type is simply added. Unity refuses to add it and logs an error.
			if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
			{
				Debug.LogError("AddComponent asking for invalid type " + (type == null ? "null" : type.FullName));
				return null;
			}
			if (typeof(Transform).IsAssignableFrom(type))
			{
				return type.IsInstanceOfType(go.transformComponent) ? go.transformComponent : ReplaceTransform(go, type);
			}
			foreach (Type req in RequiredTypes(type))
			{
				if (go.GetComponent(req) == null)
				{
					AddComponent(go, req);
				}
			}
			Component c = (Component)Activator.CreateInstance(type, true);
			c.owner = go;
			go.components.Add(c);
			MonoBehaviour b = c as MonoBehaviour;
			if (b != null)
			{
				behaviours.Add(b);
				BindCalls(b);
				if (go.activeInHierarchy)
				{
					Awake(b);
					if (b.enabledFlag && !b.activeEnabled && !b.destroyed && go.activeInHierarchy)
					{
						Enable(b);
					}
				}
			}
			return c;
		}

		private static Transform ReplaceTransform(GameObject go, Type type)
		{
			Transform old = go.transformComponent;
			Transform t = (Transform)Activator.CreateInstance(type, true);
			t.owner = go;
			t.CopyLocal(old);
			t.parentTransform = old.parentTransform;
			if (old.parentTransform != null)
			{
				List<Transform> siblings = old.parentTransform.children;
				siblings[siblings.IndexOf(old)] = t;
			}
			foreach (Transform child in old.children)
			{
				child.parentTransform = t;
				t.children.Add(child);
			}
			old.children.Clear();
			go.components[go.components.IndexOf(old)] = t;
			go.transformComponent = t;
			old.destroyed = true;
			return t;
		}

		private static Type[] RequiredTypes(Type type)
		{
			Type[] found;
			if (requiredCache.TryGetValue(type, out found))
			{
				return found;
			}
			List<Type> list = new List<Type>();
			foreach (object attr in type.GetCustomAttributes(true))
			{
				Type at = attr.GetType();
				if (at.Name != "RequireComponent" && at.Name != "RequireComponentAttribute")
				{
					continue;
				}
				List<object> values = new List<object>();
				foreach (FieldInfo f in at.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
				{
					if (f.FieldType == typeof(Type))
					{
						values.Add(f.GetValue(attr));
					}
				}
				if (values.Count == 0)
				{
					foreach (PropertyInfo p in at.GetProperties(BindingFlags.Instance | BindingFlags.Public))
					{
						if (p.PropertyType == typeof(Type) && p.GetIndexParameters().Length == 0)
						{
							values.Add(p.GetValue(attr));
						}
					}
				}
				foreach (object v in values)
				{
					Type req = v as Type;
					if (req != null && typeof(Component).IsAssignableFrom(req) && !req.IsAbstract && !list.Contains(req) && req != type)
					{
						list.Add(req);
					}
				}
			}
			found = list.ToArray();
			requiredCache[type] = found;
			return found;
		}

		internal static T[] Cast<T>(Component[] found)
		{
			T[] result = new T[found.Length];
			for (int i = 0; i < found.Length; i++)
			{
				result[i] = (T)(object)found[i];
			}
			return result;
		}

		internal static List<GameObject> Subtree(GameObject root)
		{
			List<GameObject> list = new List<GameObject>();
			AddSubtree(root, list);
			return list;
		}

		private static void AddSubtree(GameObject g, List<GameObject> list)
		{
			list.Add(g);
			foreach (Transform c in g.transformComponent.children.ToArray())
			{
				AddSubtree(c.owner, list);
			}
		}

		internal static void CollectInChildren(GameObject g, Type type, bool includeInactive, List<Component> found, bool firstOnly)
		{
			if (!includeInactive && !g.activeInHierarchy)
			{
				return;
			}
			foreach (Component c in g.components)
			{
				if (type.IsInstanceOfType(c))
				{
					found.Add(c);
					if (firstOnly)
					{
						return;
					}
				}
			}
			foreach (Transform child in g.transformComponent.children.ToArray())
			{
				CollectInChildren(child.owner, type, includeInactive, found, firstOnly);
				if (firstOnly && found.Count > 0)
				{
					return;
				}
			}
		}

		// Active in the loaded scenes; the root being built (still inactive) counts as loaded.
		private static bool Live(GameObject g, GameObject building)
		{
			if (g.destroyed)
			{
				return false;
			}
			while (true)
			{
				if (!g.activeFlag)
				{
					return false;
				}
				Transform p = g.transformComponent.parentTransform;
				if (p == null)
				{
					return ReferenceEquals(g, building) || buildingRoots.Contains(g) || (!g.isAsset && !g.limbo);
				}
				g = p.owner;
			}
		}

		internal static Object FindFirst(Type type, GameObject building)
		{
			foreach (GameObject g in objects.ToArray())
			{
				if (!Live(g, building))
				{
					continue;
				}
				if (type.IsInstanceOfType(g))
				{
					return g;
				}
				foreach (Component c in g.components)
				{
					if (type.IsInstanceOfType(c))
					{
						return c;
					}
				}
			}
			return null;
		}

		internal static List<Object> FindAll(Type type)
		{
			List<Object> found = new List<Object>();
			foreach (GameObject g in objects.ToArray())
			{
				if (!Live(g, null))
				{
					continue;
				}
				if (type.IsInstanceOfType(g))
				{
					found.Add(g);
				}
				foreach (Component c in g.components)
				{
					if (type.IsInstanceOfType(c))
					{
						found.Add(c);
					}
				}
			}
			return found;
		}

		internal static GameObject FindGameObject(string name)
		{
			if (name == null)
			{
				return null;
			}
			bool rootOnly = name.StartsWith("/");
			string path = name.TrimStart('/');
			int slash = path.IndexOf('/');
			string first = slash < 0 ? path : path.Substring(0, slash);
			foreach (GameObject g in objects.ToArray())
			{
				if (g.name != first || !g.activeInHierarchy || (rootOnly && g.transformComponent.parentTransform != null))
				{
					continue;
				}
				if (slash < 0)
				{
					return g;
				}
				Transform t = g.transformComponent.Find(path.Substring(slash + 1));
				if (t != null && t.owner.activeInHierarchy)
				{
					return t.owner;
				}
			}
			return null;
		}

		// ---- messages ----

		internal static MethodInfo FindMethod(Type type, string name, int parameterCount)
		{
			string key = type.AssemblyQualifiedName + "|" + name + "|" + parameterCount;
			MethodInfo found;
			if (methodCache.TryGetValue(key, out found))
			{
				return found;
			}
			for (Type t = type; t != null && Array.IndexOf(coreTypes, t) < 0 && t != typeof(object); t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(Declared))
				{
					if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length == parameterCount)
					{
						found = m;
						break;
					}
				}
				if (found != null)
				{
					break;
				}
			}
			methodCache[key] = found;
			return found;
		}

		private static void BindCalls(MonoBehaviour b)
		{
			b.updateCall = Bind(b, "Update");
			b.lateUpdateCall = Bind(b, "LateUpdate");
			b.fixedUpdateCall = Bind(b, "FixedUpdate");
		}

		private static Action Bind(MonoBehaviour b, string name)
		{
			MethodInfo m = FindMethod(b.GetType(), name, 0);
			if (m == null)
			{
				return null;
			}
			if (m.ReturnType == typeof(void))
			{
				return (Action)Delegate.CreateDelegate(typeof(Action), b, m);
			}
			return () => m.Invoke(b, null);
		}

		private static void Run(Action call)
		{
			try
			{
				call();
			}
			catch (Exception e)
			{
				Debug.LogException(e is TargetInvocationException && e.InnerException != null ? e.InnerException : e);
			}
		}

		private static object Run(MonoBehaviour b, MethodInfo m, object[] args)
		{
			try
			{
				if (args == null && m.ReturnType == typeof(void))
				{
					((Action)Delegate.CreateDelegate(typeof(Action), b, m))();
					return null;
				}
				return m.Invoke(b, args);
			}
			catch (Exception e)
			{
				Debug.LogException(e is TargetInvocationException && e.InnerException != null ? e.InnerException : e);
				return null;
			}
		}

		private static void Message(MonoBehaviour b, string name)
		{
			MethodInfo m = FindMethod(b.GetType(), name, 0);
			if (m != null)
			{
				Run(b, m, null);
			}
		}

		internal static bool SendMessage(GameObject go, string name, object value)
		{
			if (go.destroyed || !go.activeInHierarchy)
			{
				return false;
			}
			bool received = false;
			foreach (Component c in go.components.ToArray())
			{
				MonoBehaviour b = c as MonoBehaviour;
				if (b == null || b.destroyed)
				{
					continue;
				}
				Type t = b.GetType();
				MethodInfo m = null;
				object[] args = null;
				if (value != null)
				{
					m = FindMethod(t, name, 1);
					if (m != null && m.GetParameters()[0].ParameterType.IsInstanceOfType(value))
					{
						args = new[] { value };
					}
					else
					{
						m = null;
					}
				}
				if (m == null)
				{
					m = FindMethod(t, name, 0);
				}
				if (m == null)
				{
					m = FindMethod(t, name, 1);
					if (m != null)
					{
						Type pt = m.GetParameters()[0].ParameterType;
						if (value != null && !pt.IsInstanceOfType(value))
						{
							continue;
						}
						args = new[] { value ?? (pt.IsValueType ? Activator.CreateInstance(pt) : null) };
					}
				}
				if (m == null)
				{
					continue;
				}
				received = true;
				Run(b, m, args);
			}
			return received;
		}

		// ---- life cycle ----

		private static bool Ready(MonoBehaviour b)
		{
			return b.started && b.activeEnabled && !b.destroyed;
		}

		private static void Awake(MonoBehaviour b)
		{
			b.awoken = true;
			Message(b, "Awake");
		}

		private static void Enable(MonoBehaviour b)
		{
			b.activeEnabled = true;
			if (!b.started && !b.startQueued)
			{
				b.startQueued = true;
				pendingStarts.Add(b);
			}
			Message(b, "OnEnable");
		}

		private static void Disable(MonoBehaviour b)
		{
			b.activeEnabled = false;
			Message(b, "OnDisable");
		}

		internal static void EnabledChanged(Behaviour behaviour)
		{
			MonoBehaviour b = behaviour as MonoBehaviour;
			if (b == null || b.destroyed || b.owner == null || !b.awoken || !b.owner.activeInHierarchy)
			{
				return;
			}
			if (b.enabledFlag && !b.activeEnabled)
			{
				Enable(b);
			}
			else if (!b.enabledFlag && b.activeEnabled)
			{
				Disable(b);
			}
		}

		internal static void ActiveChanged(GameObject go, bool wasActive)
		{
			bool now = go.activeInHierarchy;
			if (now && !wasActive)
			{
				ActivateTree(go);
			}
			else if (!now && wasActive)
			{
				DeactivateTree(go);
			}
		}

		private static void ActivateTree(GameObject go)
		{
			foreach (Component c in go.components.ToArray())
			{
				if (!go.activeInHierarchy)
				{
					return;
				}
				MonoBehaviour b = c as MonoBehaviour;
				if (b == null || b.destroyed)
				{
					continue;
				}
				if (!b.awoken)
				{
					Awake(b);
				}
				if (b.enabledFlag && !b.activeEnabled && !b.destroyed && go.activeInHierarchy)
				{
					Enable(b);
				}
			}
			foreach (Transform child in go.transformComponent.children.ToArray())
			{
				if (child.owner.activeFlag && child.owner.activeInHierarchy)
				{
					ActivateTree(child.owner);
				}
			}
		}

		private static void DeactivateTree(GameObject go)
		{
			foreach (Component c in go.components.ToArray())
			{
				MonoBehaviour b = c as MonoBehaviour;
				if (b == null)
				{
					continue;
				}
				if (b.activeEnabled)
				{
					Disable(b);
				}
				StopCoroutines(b, x => true);
			}
			foreach (Transform child in go.transformComponent.children.ToArray())
			{
				if (child.owner.activeFlag)
				{
					DeactivateTree(child.owner);
				}
			}
		}

		private static void ProcessStarts()
		{
			for (int guard = 0; pendingStarts.Count > 0 && guard < 1000; guard++)
			{
				MonoBehaviour[] batch = pendingStarts.ToArray();
				pendingStarts.Clear();
				foreach (MonoBehaviour b in batch)
				{
					b.startQueued = false;
					if (b.destroyed || b.started || !b.activeEnabled)
					{
						continue;
					}
					b.started = true;
					MethodInfo m = FindMethod(b.GetType(), "Start", 0);
					if (m == null)
					{
						continue;
					}
					if (typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
					{
						IEnumerator routine = Run(b, m, new object[0]) as IEnumerator;
						if (routine != null)
						{
							StartCoroutine(b, routine, "Start");
						}
					}
					else
					{
						Run(b, m, null);
					}
				}
			}
		}

		private static void SendQuit()
		{
			if (quitSent)
			{
				return;
			}
			quitSent = true;
			foreach (MonoBehaviour b in behaviours.ToArray())
			{
				if (!b.destroyed && b.owner != null && b.owner.activeInHierarchy)
				{
					Message(b, "OnApplicationQuit");
				}
			}
		}

		internal static void RequestQuit()
		{
			QuitRequested = true;
			if (!inFrame)
			{
				SendQuit();
			}
		}

		// ---- coroutines ----

		internal static Coroutine StartCoroutine(MonoBehaviour b, IEnumerator routine, string methodName)
		{
			if (routine == null)
			{
				Debug.LogError("[Engine] StartCoroutine: routine is null");
				return null;
			}
			if (b.owner == null || b.destroyed || !b.owner.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + (b.owner == null ? "?" : b.owner.name) + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine();
			c.owner = b;
			c.root = routine;
			c.methodName = methodName;
			c.stack.Push(routine);
			coroutines.Add(c);
			Step(c);
			return c;
		}

		private static void Step(Coroutine c)
		{
			while (!c.done)
			{
				if (c.stack.Count == 0)
				{
					c.done = true;
					foreach (Coroutine w in coroutines.ToArray())
					{
						if (!w.done && ReferenceEquals(w.wait, c))
						{
							w.wait = null;
							Step(w);
						}
					}
					return;
				}
				IEnumerator top = c.stack.Peek();
				bool moved;
				try
				{
					moved = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					c.done = true;
					return;
				}
				if (c.done)
				{
					return;
				}
				if (!moved)
				{
					c.stack.Pop();
					continue;
				}
				object y = top.Current;
				IEnumerator nested = y as IEnumerator;
				if (nested != null)
				{
					c.stack.Push(nested);
					continue;
				}
				Coroutine other = y as Coroutine;
				if (other != null && other.done)
				{
					continue;
				}
				c.wait = y;
				c.waitSerial = y is WaitForEndOfFrame && !(inFrame && phase < Phase.EndOfFrame) ? serial + 1 : serial;
				WaitForSeconds ws = y as WaitForSeconds;
				if (ws != null)
				{
					c.waitUntil = Time.scaledTime + ws.seconds;
				}
				return;
			}
		}

		private static void ResumeCoroutines(Phase which)
		{
			foreach (Coroutine c in coroutines.ToArray())
			{
				if (c.done)
				{
					continue;
				}
				if (c.owner.destroyed)
				{
					c.done = true;
					continue;
				}
				object w = c.wait;
				bool go;
				if (w is WaitForEndOfFrame)
				{
					go = which == Phase.EndOfFrame && serial >= c.waitSerial;
				}
				else if (w is WaitForFixedUpdate)
				{
					go = which == Phase.Fixed && serial > c.waitSerial;
				}
				else if (which != Phase.Coroutines)
				{
					go = false;
				}
				else if (w is WaitForSeconds)
				{
					go = serial > c.waitSerial && Time.scaledTime + 1e-5 >= c.waitUntil;
				}
				else if (w is Coroutine)
				{
					go = ((Coroutine)w).done;
				}
				else
				{
					go = serial > c.waitSerial;
				}
				if (go)
				{
					Step(c);
				}
			}
			coroutines.RemoveAll(c => c.done);
		}

		internal static void StopCoroutines(MonoBehaviour b, Predicate<Coroutine> which)
		{
			foreach (Coroutine c in coroutines)
			{
				if (!c.done && ReferenceEquals(c.owner, b) && which(c))
				{
					c.done = true;
				}
			}
		}

		// ---- Invoke ----

		internal static void AddInvoke(MonoBehaviour b, string method, float time, float rate)
		{
			InvokeEntry e = new InvokeEntry();
			e.target = b;
			e.method = method;
			e.due = Time.scaledTime + Math.Max(0f, time);
			e.rate = rate;
			invokes.Add(e);
		}

		internal static void CancelInvokes(MonoBehaviour b, string method)
		{
			foreach (InvokeEntry e in invokes)
			{
				if (ReferenceEquals(e.target, b) && (method == null || e.method == method))
				{
					e.cancelled = true;
				}
			}
		}

		internal static bool IsInvoking(MonoBehaviour b, string method)
		{
			foreach (InvokeEntry e in invokes)
			{
				if (!e.cancelled && ReferenceEquals(e.target, b) && (method == null || e.method == method))
				{
					return true;
				}
			}
			return false;
		}

		private static void RunInvokes()
		{
			foreach (InvokeEntry e in invokes.ToArray())
			{
				if (e.cancelled)
				{
					continue;
				}
				if (e.target.destroyed)
				{
					e.cancelled = true;
					continue;
				}
				if (Time.scaledTime + 1e-5 < e.due)
				{
					continue;
				}
				if (e.rate < 0f)
				{
					e.cancelled = true;
				}
				else
				{
					e.due += Math.Max(e.rate, 0f);
				}
				MethodInfo m = FindMethod(e.target.GetType(), e.method, 0);
				if (m == null)
				{
					Debug.LogError("Trying to Invoke method: " + e.target.GetType().Name + "." + e.method + " couldn't be called.");
					e.cancelled = true;
					continue;
				}
				Run(e.target, m, null);
			}
			invokes.RemoveAll(e => e.cancelled);
		}

		// ---- destroy ----

		internal static void QueueDestroy(Object obj, float t, bool delayed)
		{
			if (Object.IsNull(obj))
			{
				return;
			}
			if (delayed && t > 0f)
			{
				DelayedDestroy d = new DelayedDestroy();
				d.target = obj;
				d.due = Time.scaledTime + t;
				delayedDestroys.Add(d);
			}
			else if (!destroyQueue.Contains(obj))
			{
				destroyQueue.Add(obj);
			}
		}

		private static void ProcessDestroys()
		{
			foreach (DelayedDestroy d in delayedDestroys.ToArray())
			{
				if (Time.scaledTime + 1e-5 >= d.due)
				{
					delayedDestroys.Remove(d);
					destroyQueue.Add(d.target);
				}
			}
			for (int guard = 0; destroyQueue.Count > 0 && guard < 100; guard++)
			{
				Object[] batch = destroyQueue.ToArray();
				destroyQueue.Clear();
				foreach (Object o in batch)
				{
					DestroyNow(o);
				}
			}
		}

		internal static void DestroyNow(Object obj)
		{
			if (Object.IsNull(obj))
			{
				return;
			}
			GameObject go = obj as GameObject;
			if (go != null)
			{
				DestroyGameObject(go);
			}
			else if (obj is Transform)
			{
				Debug.LogError("Can't destroy Transform component of '" + obj.name + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead.");
				return;
			}
			else if (obj is Component)
			{
				DestroyComponent((Component)obj);
			}
			else
			{
				obj.destroyed = true;
			}
			if (!inFrame)
			{
				Compact();
			}
		}

		private static void DestroyGameObject(GameObject go)
		{
			List<GameObject> tree = Subtree(go);
			foreach (GameObject g in tree)
			{
				foreach (Component c in g.components.ToArray())
				{
					MonoBehaviour b = c as MonoBehaviour;
					if (b != null && b.activeEnabled && !b.destroyed)
					{
						Disable(b);
					}
				}
			}
			foreach (GameObject g in tree)
			{
				foreach (Component c in g.components.ToArray())
				{
					MonoBehaviour b = c as MonoBehaviour;
					if (b != null && b.awoken && !b.destroyed)
					{
						b.activeEnabled = false;
						Message(b, "OnDestroy");
					}
				}
			}
			foreach (GameObject g in tree)
			{
				g.destroyed = true;
				foreach (Component c in g.components)
				{
					Forget(c);
				}
			}
			Transform t = go.transformComponent;
			if (t.parentTransform != null)
			{
				t.parentTransform.children.Remove(t);
				t.parentTransform = null;
			}
		}

		private static void DestroyComponent(Component c)
		{
			MonoBehaviour b = c as MonoBehaviour;
			if (b != null)
			{
				if (b.activeEnabled)
				{
					Disable(b);
				}
				if (b.awoken && !b.destroyed)
				{
					Message(b, "OnDestroy");
				}
			}
			Forget(c);
			if (c.owner != null)
			{
				c.owner.components.Remove(c);
			}
		}

		private static void Forget(Component c)
		{
			c.destroyed = true;
			MonoBehaviour b = c as MonoBehaviour;
			if (b != null)
			{
				b.activeEnabled = false;
				StopCoroutines(b, x => true);
				CancelInvokes(b, null);
			}
		}

		private static void Compact()
		{
			objects.RemoveAll(g => g.destroyed);
			behaviours.RemoveAll(b => b.destroyed);
			coroutines.RemoveAll(c => c.done);
			invokes.RemoveAll(e => e.cancelled);
			pendingStarts.RemoveAll(b => b.destroyed);
		}

		// ---- Instantiate ----

		internal static Object Clone(Object original, Transform parent, bool placed, Vector3 position, Quaternion rotation)
		{
			if (Object.IsNull(original))
			{
				throw new ArgumentException("The Object you want to instantiate is null.");
			}
			GameObject go = original as GameObject;
			Component comp = original as Component;
			if (go == null && comp == null)
			{
				Object copy = original.CloneAsset();
				copy.name = original.name + "(Clone)";
				return copy;
			}
			GameObject source = go ?? comp.owner;
			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			GameObject root = CloneTree(source, null, map);
			foreach (KeyValuePair<Object, Object> pair in map)
			{
				if (pair.Key is Component)
				{
					CopyFields(pair.Key, pair.Value, map);
				}
			}
			root.name = source.name + "(Clone)";
			Transform rt = root.transformComponent;
			if (parent != null)
			{
				rt.parentTransform = parent;
				parent.children.Add(rt);
			}
			else if (source.transformComponent.parentTransform != null)
			{
				rt.localPosition = source.transformComponent.position;
				rt.localRotation = source.transformComponent.rotation;
			}
			if (placed)
			{
				rt.position = position;
				rt.rotation = rotation;
			}
			root.limbo = false;
			if (root.activeInHierarchy)
			{
				ActivateTree(root);
			}
			return go != null ? root : (Object)map[comp];
		}

		private static GameObject CloneTree(GameObject s, GameObject parentClone, Dictionary<Object, Object> map)
		{
			GameObject n = new GameObject(s.name, s.transformComponent.GetType(), true);
			n.tag = s.tag;
			n.layer = s.layer;
			n.isStatic = s.isStatic;
			n.activeFlag = s.activeFlag;
			n.transformComponent.CopyLocal(s.transformComponent);
			map[s] = n;
			map[s.transformComponent] = n.transformComponent;
			if (parentClone != null)
			{
				n.limbo = false;
				n.transformComponent.parentTransform = parentClone.transformComponent;
				parentClone.transformComponent.children.Add(n.transformComponent);
			}
			foreach (Component c in s.components)
			{
				if (c is Transform)
				{
					continue;
				}
				Component nc = (Component)Activator.CreateInstance(c.GetType(), true);
				nc.owner = n;
				n.components.Add(nc);
				map[c] = nc;
				Behaviour sb = c as Behaviour;
				if (sb != null)
				{
					((Behaviour)nc).enabledFlag = sb.enabledFlag;
				}
				MonoBehaviour b = nc as MonoBehaviour;
				if (b != null)
				{
					behaviours.Add(b);
					BindCalls(b);
				}
			}
			foreach (Transform child in s.transformComponent.children.ToArray())
			{
				CloneTree(child.owner, n, map);
			}
			return n;
		}

		// Outside libraries whose components live in the global namespace, like the game's own.
		private static readonly string[] outsideGlobalTypes = { "PolyNav2D", "PolyNavAgent", "PolyNavObstacle", "Go", "AndroidRateUsPopUp" };

		private static bool IsGameOwn(Type t)
		{
			string ns = t.Namespace;
			if (Array.IndexOf(outsideGlobalTypes, t.Name) >= 0)
			{
				return false;
			}
			return string.IsNullOrEmpty(ns) || ns.StartsWith("BeatCop") || ns.StartsWith("ColliderView") || ns.StartsWith("TelteVel") || ns.StartsWith("LanleTix");
		}

		private static bool HasAttribute(MemberInfo m, string name)
		{
			foreach (object a in m.GetCustomAttributes(true))
			{
				string n = a.GetType().Name;
				if (n == name || n == name + "Attribute")
				{
					return true;
				}
			}
			return false;
		}

		private static bool Serialized(FieldInfo f)
		{
			return !f.IsStatic && !f.IsInitOnly && !f.IsLiteral && !f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || HasAttribute(f, "SerializeField"));
		}

		private static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
		{
			for (Type t = src.GetType(); t != null && t != typeof(object) && Array.IndexOf(coreTypes, t) < 0; t = t.BaseType)
			{
				bool own = IsGameOwn(t);
				foreach (FieldInfo f in t.GetFields(Declared))
				{
					// For types outside the game's namespaces, every non-readonly instance field
					// is copied, whether private or public, serialized or not. Unity's Instantiate
					// copies only serialized fields, so there such private state would keep its
					// initializer value in the clone.
					if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || (own && !Serialized(f)))
					{
						continue;
					}
					object copy;
					if (TryCopy(f.GetValue(src), map, 0, out copy))
					{
						f.SetValue(dst, copy);
					}
				}
			}
		}

		private static bool TryCopy(object v, Dictionary<Object, Object> map, int depth, out object copy)
		{
			copy = v;
			if (v == null || v is string)
			{
				return true;
			}
			Object o = v as Object;
			if (o != null)
			{
				Object mapped;
				if (map.TryGetValue(o, out mapped))
				{
					copy = mapped;
				}
				return true;
			}
			Type vt = v.GetType();
			if (vt.IsValueType)
			{
				return true;
			}
			if (v is Delegate || depth > 7)
			{
				return false;
			}
			if (vt.IsArray && vt.GetArrayRank() == 1)
			{
				Array a = (Array)v;
				Array n = Array.CreateInstance(vt.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++)
				{
					object e;
					if (!TryCopy(a.GetValue(i), map, depth + 1, out e))
					{
						return false;
					}
					n.SetValue(e, i);
				}
				copy = n;
				return true;
			}
			if (vt.IsGenericType && vt.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList list = (IList)Activator.CreateInstance(vt);
				foreach (object item in (IList)v)
				{
					object e;
					if (!TryCopy(item, map, depth + 1, out e))
					{
						return false;
					}
					list.Add(e);
				}
				copy = list;
				return true;
			}
			// Serializable classes declared in another assembly are not deep-copied. TryCopy
			// fails, and the clone keeps whatever its constructor set for that field. Unity copies
			// serializable classes wherever they are declared.
			if (vt.Assembly == typeof(Engine).Assembly && vt.IsDefined(typeof(SerializableAttribute), false))
			{
				object n;
				try
				{
					n = Activator.CreateInstance(vt, true);
				}
				catch (MissingMethodException)
				{
					n = RuntimeHelpers.GetUninitializedObject(vt);
				}
				for (Type t = vt; t != null && t != typeof(object); t = t.BaseType)
				{
					bool own = IsGameOwn(t);
					foreach (FieldInfo f in t.GetFields(Declared))
					{
						if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || (own && !Serialized(f)))
						{
							continue;
						}
						object e;
						if (TryCopy(f.GetValue(v), map, depth + 1, out e))
						{
							f.SetValue(n, e);
						}
					}
				}
				copy = n;
				return true;
			}
			return false;
		}

		// ---- scenes ----

		internal static void RequestScene(string name)
		{
			// Called outside Frame, the old roots are destroyed and the new scene is built and
			// activated at once, with Awake and OnEnable run before this returns. Unity's
			// LoadScene never completes within the call; the load finishes in a later frame.
			if (inFrame)
			{
				pendingScene = name;
			}
			else
			{
				LoadNow(name);
			}
		}

		private static void LoadNow(string name)
		{
			pendingScene = null;
			foreach (GameObject g in objects.ToArray())
			{
				if (!g.destroyed && !g.isAsset && !g.dontDestroy && g.transformComponent.parentTransform == null)
				{
					DestroyGameObject(g);
				}
			}
			Compact();
			SceneManager.MakeActive(name);
			Type[][] roots = SceneComponents == null ? null : SceneComponents(name);
			BuildRoots(name, roots ?? new Type[0][]);
			SceneManager.RaiseLoaded();
		}

		// Each array is one root object of the scene (named after the scene, then after its first component). All roots
		// are built inactive, then wired, then switched on, so references between them are set before Awake.
		private static GameObject BuildRoots(string name, Type[][] roots)
		{
			List<GameObject> built = new List<GameObject>();
			foreach (Type[] types in roots)
			{
				GameObject root = new GameObject(built.Count == 0 || types.Length == 0 ? name : types[0].Name, typeof(Transform), true);
				built.Add(root);
				buildingRoots.Add(root);
				foreach (Type t in types)
				{
					AddComponent(root, t);
				}
			}
			foreach (GameObject root in built)
			{
				foreach (Component c in root.components.ToArray())
				{
					if (!(c is Transform))
					{
						Wire(c, root);
					}
				}
			}
			if (SceneWired != null)
			{
				SceneWired(name);
			}
			buildingRoots.Clear();
			foreach (GameObject root in built)
			{
				root.limbo = false;
			}
			foreach (GameObject root in built)
			{
				if (root.activeInHierarchy)
				{
					ActivateTree(root);
				}
			}
			return built.Count > 0 ? built[0] : null;
		}

		public static void Wire(Component component)
		{
			if (!Object.IsNull(component))
			{
				Wire(component, null);
			}
		}

		private static void Wire(Component c, GameObject root)
		{
			for (Type t = c.GetType(); t != null && Array.IndexOf(coreTypes, t) < 0; t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(Declared))
				{
					if (!Serialized(f) || HasAttribute(f, "HideInInspector") || f.GetValue(c) != null)
					{
						continue;
					}
					object v = Placeholder(f.FieldType, f.Name, c.owner, root);
					if (v != null)
					{
						f.SetValue(c, v);
					}
				}
			}
		}

		/// <summary>
		/// Unity leaves unassigned GameObject, component and asset references null, but this fills
		/// them in. A GameObject field gets a new child named after the field. A component field of
		/// a game type gets the first live match. Any other concrete component type gets a new
		/// child carrying a fresh instance, and a concrete asset type gets a new instance named
		/// after the field.
		/// </summary>
		private static object Placeholder(Type type, string name, GameObject owner, GameObject root)
		{
			if (type == typeof(GameObject))
			{
				return Child(owner, name);
			}
			if (typeof(Component).IsAssignableFrom(type))
			{
				if (IsGameOwn(type))
				{
					return FindFirst(type, root);
				}
				if (type.IsAbstract)
				{
					return null;
				}
				return AddComponent(Child(owner, name), type);
			}
			if (typeof(Object).IsAssignableFrom(type))
			{
				if (type.IsAbstract)
				{
					return null;
				}
				try
				{
					Object asset = (Object)Activator.CreateInstance(type, true);
					asset.name = name;
					return asset;
				}
				catch (MissingMethodException)
				{
					return null;
				}
			}
			if (type.IsArray)
			{
				return Array.CreateInstance(type.GetElementType(), 0);
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				return Activator.CreateInstance(type);
			}
			return null;
		}

		private static GameObject Child(GameObject owner, string name)
		{
			GameObject g = new GameObject(name, typeof(Transform), true);
			g.transformComponent.parentTransform = owner.transformComponent;
			owner.transformComponent.children.Add(g.transformComponent);
			g.limbo = false;
			return g;
		}
	}
}
