// Stand-in for UnityEngine.MonoBehaviour and the yield instructions: coroutines, Invoke, InvokeRepeating, print.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool awoken;
		internal bool started;
		internal bool startQueued;
		internal bool activeEnabled;
		internal Action updateCall, lateUpdateCall, fixedUpdateCall;
		internal bool callsBound;

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			return Engine.StartCoroutine(this, routine, null);
		}

		public Coroutine StartCoroutine(string methodName)
		{
			return StartCoroutine(methodName, null);
		}

		public Coroutine StartCoroutine(string methodName, object value)
		{
			MethodInfo m = Engine.FindMethod(GetType(), methodName, value == null ? 0 : 1);
			if (m == null && value == null)
			{
				m = Engine.FindMethod(GetType(), methodName, 1);
			}
			if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
			{
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			IEnumerator routine = (IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value });
			return Engine.StartCoroutine(this, routine, methodName);
		}

		public void StopCoroutine(Coroutine routine)
		{
			Engine.StopCoroutines(this, c => ReferenceEquals(c, routine));
		}

		public void StopCoroutine(IEnumerator routine)
		{
			Engine.StopCoroutines(this, c => ReferenceEquals(c.root, routine));
		}

		public void StopCoroutine(string methodName)
		{
			Engine.StopCoroutines(this, c => c.methodName == methodName);
		}

		public void StopAllCoroutines()
		{
			Engine.StopCoroutines(this, c => true);
		}

		public void Invoke(string methodName, float time)
		{
			Engine.AddInvoke(this, methodName, time, -1f);
		}

		public void InvokeRepeating(string methodName, float time, float repeatRate)
		{
			Engine.AddInvoke(this, methodName, time, repeatRate);
		}

		public void CancelInvoke()
		{
			Engine.CancelInvokes(this, null);
		}

		public void CancelInvoke(string methodName)
		{
			Engine.CancelInvokes(this, methodName);
		}

		public bool IsInvoking()
		{
			return Engine.IsInvoking(this, null);
		}

		public bool IsInvoking(string methodName)
		{
			return Engine.IsInvoking(this, methodName);
		}

		public static void print(object message)
		{
			Debug.Log(message);
		}
	}

	public class YieldInstruction
	{
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator root;
		internal string methodName;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal bool done;
		internal object wait;
		internal int waitSerial;
		internal double waitUntil;

		internal Coroutine()
		{
		}
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public sealed class WaitForFixedUpdate : YieldInstruction
	{
	}

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }

		public object Current
		{
			get { return null; }
		}

		public bool MoveNext()
		{
			return keepWaiting;
		}

		public virtual void Reset()
		{
		}
	}

	public class WaitForSecondsRealtime : CustomYieldInstruction
	{
		private float waitUntilTime = -1f;

		public float waitTime { get; set; }

		public WaitForSecondsRealtime(float time)
		{
			waitTime = time;
		}

		public override bool keepWaiting
		{
			get
			{
				if (waitUntilTime < 0f)
				{
					waitUntilTime = Time.realtimeSinceStartup + waitTime;
				}
				bool wait = Time.realtimeSinceStartup + 1e-5f < waitUntilTime;
				if (!wait)
				{
					waitUntilTime = -1f;
				}
				return wait;
			}
		}
	}

	public sealed class WaitUntil : CustomYieldInstruction
	{
		private readonly Func<bool> predicate;

		public WaitUntil(Func<bool> predicate)
		{
			this.predicate = predicate;
		}

		public override bool keepWaiting
		{
			get { return !predicate(); }
		}
	}

	public sealed class WaitWhile : CustomYieldInstruction
	{
		private readonly Func<bool> predicate;

		public WaitWhile(Func<bool> predicate)
		{
			this.predicate = predicate;
		}

		public override bool keepWaiting
		{
			get { return predicate(); }
		}
	}
}
