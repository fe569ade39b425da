// Stand-in for UnityEngine.Input, KeyCode and Touch: answers from what Engine.Press*/SetAxis queued for the frame.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum KeyCode
	{
		None = 0,
		Backspace = 8,
		Tab = 9,
		Return = 13,
		Escape = 27,
		Space = 32,
		Alpha0 = 48, Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52,
		Alpha5 = 53, Alpha6 = 54, Alpha7 = 55, Alpha8 = 56, Alpha9 = 57,
		A = 97, B = 98, C = 99, D = 100, E = 101, F = 102, G = 103, H = 104, I = 105, J = 106, K = 107, L = 108, M = 109,
		N = 110, O = 111, P = 112, Q = 113, R = 114, S = 115, T = 116, U = 117, V = 118, W = 119, X = 120, Y = 121, Z = 122,
		Delete = 127,
		Keypad0 = 256, Keypad1 = 257, Keypad2 = 258, Keypad3 = 259, Keypad4 = 260,
		Keypad5 = 261, Keypad6 = 262, Keypad7 = 263, Keypad8 = 264, Keypad9 = 265,
		KeypadPeriod = 266, KeypadDivide = 267, KeypadMultiply = 268, KeypadMinus = 269, KeypadPlus = 270, KeypadEnter = 271,
		UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
		F1 = 282, F2 = 283, F3 = 284, F4 = 285, F5 = 286, F6 = 287, F7 = 288, F8 = 289, F9 = 290, F10 = 291, F11 = 292, F12 = 293,
		RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308,
		Mouse0 = 323, Mouse1 = 324, Mouse2 = 325
	}

	public enum TouchPhase
	{
		Began = 0,
		Moved = 1,
		Stationary = 2,
		Ended = 3,
		Canceled = 4
	}

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public TouchPhase phase { get; set; }
	}

	public static class Input
	{
		internal static readonly HashSet<KeyCode> pendingKeys = new HashSet<KeyCode>(), keys = new HashSet<KeyCode>();
		internal static readonly HashSet<int> pendingMouse = new HashSet<int>(), mouse = new HashSet<int>();
		internal static readonly HashSet<string> pendingButtons = new HashSet<string>(), buttons = new HashSet<string>();
		internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
		internal static Vector3 mousePos;

		internal static void BeginFrame()
		{
			keys.UnionWith(pendingKeys);
			mouse.UnionWith(pendingMouse);
			buttons.UnionWith(pendingButtons);
			pendingKeys.Clear();
			pendingMouse.Clear();
			pendingButtons.Clear();
			foreach (int b in mouse)
			{
				keys.Add(KeyCode.Mouse0 + b);
			}
		}

		internal static void EndFrame()
		{
			keys.Clear();
			mouse.Clear();
			buttons.Clear();
		}

		internal static void Reset()
		{
			EndFrame();
			pendingKeys.Clear();
			pendingMouse.Clear();
			pendingButtons.Clear();
			axes.Clear();
			mousePos = new Vector3(0f, 0f, 0f);
		}

		/// <summary>
		/// GetKeyDown answers the same as GetKey here, so a key pressed for a frame counts as just
		/// pressed on that frame, unlike Unity, where GetKeyDown is true only on the first frame of
		/// a press.
		/// </summary>
		public static bool GetKeyDown(KeyCode key)
		{
			return keys.Contains(key);
		}

		public static bool GetKey(KeyCode key)
		{
			return keys.Contains(key);
		}

		public static bool GetMouseButtonDown(int button)
		{
			return mouse.Contains(button);
		}

		public static bool GetMouseButton(int button)
		{
			return mouse.Contains(button);
		}

		/// <summary>
		/// Button up is reported on the same frame as button down in this stub, unlike Unity, which
		/// reports it on the frame the button is released.
		/// </summary>
		public static bool GetMouseButtonUp(int button)
		{
			return mouse.Contains(button);
		}

		public static bool GetButtonDown(string buttonName)
		{
			return buttons.Contains(buttonName);
		}

		/// <summary>
		/// An axis that was never set reads 0 here, whereas Unity throws for an axis name not
		/// defined in the input settings.
		/// </summary>
		public static float GetAxis(string axisName)
		{
			float v;
			return axes.TryGetValue(axisName, out v) ? v : 0f;
		}

		public static bool anyKeyDown
		{
			get { return keys.Count > 0 || mouse.Count > 0 || buttons.Count > 0; }
		}

		public static Vector3 mousePosition
		{
			get { return mousePos; }
		}

		public static bool mousePresent
		{
			get { return true; }
		}

		public static int touchCount
		{
			get { return 0; }
		}

		public static Touch[] touches
		{
			get { return new Touch[0]; }
		}

		public static Touch GetTouch(int index)
		{
			throw new ArgumentException("Index out of bounds.");
		}
	}
}
