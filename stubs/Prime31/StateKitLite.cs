// Stand-in for Prime31 StateKitLite: a MonoBehaviour state machine whose states are <State>_Enter/_Tick/_Exit methods found by name.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Prime31.StateKitLite
{
	public class StateKitLite<TEnum> : MonoBehaviour where TEnum : struct, IConvertible, IComparable, IFormattable
	{
		private class StateMethods
		{
			public Action enter;
			public Action tick;
			public Action exit;
		}

		// Method lookup per concrete type; delegates are bound per instance.
		private static readonly Dictionary<Type, Dictionary<TEnum, MethodInfo[]>> methodCache = new Dictionary<Type, Dictionary<TEnum, MethodInfo[]>>();

		// Runtime state only: not serialized, so Instantiate does not copy it (the delegates are bound to this instance).
		[NonSerialized] private Dictionary<TEnum, StateMethods> states;
		[NonSerialized] private TEnum state;
		[NonSerialized] private TEnum previous;
		[NonSerialized] private bool started;

		protected TEnum previousState
		{
			get { return previous; }
		}

		protected TEnum initialState
		{
			set
			{
				BindStates();
				state = value;
				started = true;
				Run(value, 0);
			}
		}

		protected TEnum currentState
		{
			get { return state; }
			set
			{
				BindStates();
				TEnum old = state;
				previous = old;
				// The new state is current while the old one exits, so an Exit that changes state moves on from the new one.
				state = value;
				if (started)
				{
					Run(old, 2);
				}
				started = true;
				Run(value, 0);
			}
		}

		protected virtual void Awake()
		{
			BindStates();
		}

		protected virtual void Update()
		{
			if (started)
			{
				Run(state, 1);
			}
		}

		private void Run(TEnum s, int kind)
		{
			StateMethods m;
			if (!states.TryGetValue(s, out m))
			{
				return;
			}
			Action a = kind == 0 ? m.enter : kind == 1 ? m.tick : m.exit;
			if (a != null)
			{
				a();
			}
		}

		private void BindStates()
		{
			if (states != null)
			{
				return;
			}
			Dictionary<TEnum, MethodInfo[]> found;
			Type type = GetType();
			lock (methodCache)
			{
				if (!methodCache.TryGetValue(type, out found))
				{
					found = FindMethods(type);
					methodCache[type] = found;
				}
			}
			states = new Dictionary<TEnum, StateMethods>();
			foreach (KeyValuePair<TEnum, MethodInfo[]> pair in found)
			{
				states[pair.Key] = new StateMethods
				{
					enter = Bind(pair.Value[0]),
					tick = Bind(pair.Value[1]),
					exit = Bind(pair.Value[2])
				};
			}
		}

		private Action Bind(MethodInfo mi)
		{
			return mi == null ? null : (Action)Delegate.CreateDelegate(typeof(Action), this, mi);
		}

		private static Dictionary<TEnum, MethodInfo[]> FindMethods(Type type)
		{
			Dictionary<TEnum, MethodInfo[]> result = new Dictionary<TEnum, MethodInfo[]>();
			string[] suffixes = { "_Enter", "_Tick", "_Exit" };
			foreach (TEnum value in Enum.GetValues(typeof(TEnum)))
			{
				MethodInfo[] methods = new MethodInfo[3];
				bool any = false;
				for (int i = 0; i < 3; i++)
				{
					methods[i] = FindMethod(type, value.ToString() + suffixes[i]);
					any |= methods[i] != null;
				}
				if (any)
				{
					result[value] = methods;
				}
			}
			return result;
		}

		private static MethodInfo FindMethod(Type type, string name)
		{
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
			for (Type t = type; t != null && t != typeof(StateKitLite<TEnum>); t = t.BaseType)
			{
				MethodInfo mi = t.GetMethod(name, flags, null, Type.EmptyTypes, null);
				if (mi != null && mi.ReturnType == typeof(void))
				{
					return mi;
				}
			}
			return null;
		}
	}
}
