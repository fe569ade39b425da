/*
 * Gives each derived component type one shared instance: Me finds one in the scene or creates a
 * new object for it, and Awake keeps the first instance and destroys later copies. The kept object
 * survives scene loads. SingletonClose runs at most once per object, on quit or destroy, and Me
 * creates nothing while the current instance's SingletonClose runs.
 */
using UnityEngine;

namespace LanleTix
{
	public abstract class Singleton<T> : MonoBehaviour where T : Singleton<T>
	{
		private static T me;
		private static bool closing;
		private bool closed;

		public static T Me
		{
			get
			{
				if (me == null && !closing)
				{
					me = FindObjectOfType<T>();
					if (me == null)
					{
						me = new GameObject(typeof(T).Name).AddComponent<T>();
					}
				}
				return me;
			}
		}

		protected virtual void Awake()
		{
			if (me != null && !ReferenceEquals(me, this))
			{
				Debug.LogWarning("[Singleton] Second " + typeof(T).Name + " destroyed");
				Destroy(gameObject);
				return;
			}
			me = (T)this;
			DontDestroyOnLoad(gameObject);
			Init();
		}

		protected virtual void Init()
		{
		}

		protected virtual void SingletonClose()
		{
		}

		protected virtual void OnApplicationQuit()
		{
			Close();
		}

		protected virtual void OnDestroy()
		{
			Close();
			if (ReferenceEquals(me, this))
			{
				me = null;
			}
		}

		private void Close()
		{
			if (closed)
			{
				return;
			}
			closed = true;
			closing = ReferenceEquals(me, this);
			SingletonClose();
			closing = false;
		}
	}
}
