// Stand-in for UnityEngine.Object, ScriptableObject and HideFlags: names, ids, destroyed-is-null, Instantiate, Destroy, Find.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	[Flags]
	public enum HideFlags
	{
		None = 0,
		HideInHierarchy = 1,
		HideInInspector = 2,
		DontSaveInEditor = 4,
		NotEditable = 8,
		DontSaveInBuild = 16,
		DontUnloadUnusedAsset = 32,
		DontSave = 52,
		HideAndDontSave = 61
	}

	public class Object
	{
		private static int nextId;
		private int instanceId = ++nextId;
		private string objectName = string.Empty;
		internal bool destroyed;

		public string name
		{
			get { return GetName(); }
			set { SetName(value); }
		}

		internal virtual string GetName()
		{
			return objectName;
		}

		internal virtual void SetName(string value)
		{
			objectName = value;
		}

		public int GetInstanceID()
		{
			return instanceId;
		}

		internal static bool IsNull(Object o)
		{
			return ReferenceEquals(o, null) || o.destroyed;
		}

		public static implicit operator bool(Object o)
		{
			return !IsNull(o);
		}

		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			if (an || bn)
			{
				return an && bn;
			}
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public override bool Equals(object other)
		{
			if (other != null && !(other is Object))
			{
				return false;
			}
			return this == (Object)other;
		}

		public override int GetHashCode()
		{
			return instanceId;
		}

		public override string ToString()
		{
			return name + " (" + GetType().FullName + ")";
		}

		internal Object CloneAsset()
		{
			Object copy = (Object)MemberwiseClone();
			copy.instanceId = ++nextId;
			copy.destroyed = false;
			return copy;
		}

		public static Object Instantiate(Object original)
		{
			return Engine.Clone(original, null, false, default(Vector3), default(Quaternion));
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Engine.Clone(original, null, false, default(Vector3), default(Quaternion));
		}

		public static T Instantiate<T>(T original, Transform parent) where T : Object
		{
			return (T)Engine.Clone(original, parent, false, default(Vector3), default(Quaternion));
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			return (T)Engine.Clone(original, null, true, position, rotation);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
		{
			return (T)Engine.Clone(original, parent, true, position, rotation);
		}

		public static void Destroy(Object obj)
		{
			Engine.QueueDestroy(obj, 0f, false);
		}

		public static void Destroy(Object obj, float t)
		{
			Engine.QueueDestroy(obj, t, true);
		}

		public static void DestroyObject(Object obj)
		{
			Destroy(obj);
		}

		public static void DestroyObject(Object obj, float t)
		{
			Destroy(obj, t);
		}

		public static void DestroyImmediate(Object obj)
		{
			Engine.DestroyNow(obj);
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target is Component ? ((Component)target).gameObject : null);
			if (IsNull(go))
			{
				return;
			}
			if (go.transform.parent != null)
			{
				Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
				return;
			}
			go.dontDestroy = true;
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			return (T)Engine.FindFirst(typeof(T), null);
		}

		public static Object FindObjectOfType(Type type)
		{
			return Engine.FindFirst(type, null);
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			List<Object> found = Engine.FindAll(typeof(T));
			T[] result = new T[found.Count];
			for (int i = 0; i < found.Count; i++)
			{
				result[i] = (T)found[i];
			}
			return result;
		}

		public static Object[] FindObjectsOfType(Type type)
		{
			return Engine.FindAll(type).ToArray();
		}
	}

	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject
		{
			return (T)CreateInstance(typeof(T));
		}

		public static ScriptableObject CreateInstance(Type type)
		{
			ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
			so.name = string.Empty;
			return so;
		}
	}
}
