// Stand-in for UnityEngine.GameObject: active flags, tag, layer, components, Find, SendMessage/BroadcastMessage.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum SendMessageOptions
	{
		RequireReceiver = 0,
		DontRequireReceiver = 1
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal Transform transformComponent;
		internal bool activeFlag = true;
		internal bool isAsset;
		internal bool limbo;
		internal bool dontDestroy;
		private string tagName = "Untagged";

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name) : this(name, typeof(Transform), false)
		{
		}

		public GameObject(string name, params Type[] components) : this(name, typeof(Transform), false)
		{
			foreach (Type t in components)
			{
				AddComponent(t);
			}
		}

		internal GameObject(string name, Type transformType, bool startInLimbo)
		{
			this.name = name;
			limbo = startInLimbo;
			transformComponent = (Transform)Activator.CreateInstance(transformType, true);
			transformComponent.owner = this;
			components.Add(transformComponent);
			Engine.Register(this);
		}

		public Transform transform
		{
			get { return transformComponent; }
		}

		public GameObject gameObject
		{
			get { return this; }
		}

		public string tag
		{
			get { return tagName; }
			// Any string is accepted as a tag here and null becomes "Untagged", whereas Unity
			// rejects tags that are not defined in the project.
			set { tagName = value ?? "Untagged"; }
		}

		/// <summary>
		/// Any int is stored as the layer in this stub, whereas Unity only accepts layers 0 to 31.
		/// </summary>
		public int layer { get; set; }

		public bool isStatic { get; set; }

		public bool activeSelf
		{
			get { return activeFlag; }
		}

		public bool activeInHierarchy
		{
			get
			{
				GameObject g = this;
				while (true)
				{
					if (!g.activeFlag || g.destroyed)
					{
						return false;
					}
					Transform p = g.transformComponent.parentTransform;
					if (p == null)
					{
						return !g.isAsset && !g.limbo;
					}
					g = p.owner;
				}
			}
		}

		public void SetActive(bool value)
		{
			if (activeFlag == value || destroyed)
			{
				return;
			}
			bool was = activeInHierarchy;
			activeFlag = value;
			Engine.ActiveChanged(this, was);
		}

		public bool CompareTag(string tag)
		{
			return tagName == tag;
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type componentType)
		{
			return Engine.AddComponent(this, componentType);
		}

		public T GetComponent<T>()
		{
			return (T)(object)GetComponent(typeof(T));
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in components)
			{
				if (type.IsInstanceOfType(c))
				{
					return c;
				}
			}
			return null;
		}

		public T[] GetComponents<T>()
		{
			return Engine.Cast<T>(GetComponents(typeof(T)));
		}

		public Component[] GetComponents(Type type)
		{
			List<Component> found = new List<Component>();
			foreach (Component c in components)
			{
				if (type.IsInstanceOfType(c))
				{
					found.Add(c);
				}
			}
			return found.ToArray();
		}

		public T GetComponentInChildren<T>(bool includeInactive = false)
		{
			return (T)(object)GetComponentInChildren(typeof(T), includeInactive);
		}

		public Component GetComponentInChildren(Type type, bool includeInactive = false)
		{
			List<Component> found = new List<Component>();
			Engine.CollectInChildren(this, type, includeInactive, found, true);
			return found.Count > 0 ? found[0] : null;
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			return Engine.Cast<T>(GetComponentsInChildren(typeof(T), includeInactive));
		}

		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
		{
			List<Component> found = new List<Component>();
			Engine.CollectInChildren(this, type, includeInactive, found, false);
			return found.ToArray();
		}

		public T GetComponentInParent<T>(bool includeInactive = false)
		{
			return (T)(object)GetComponentInParent(typeof(T), includeInactive);
		}

		public Component GetComponentInParent(Type type, bool includeInactive = false)
		{
			for (Transform t = transformComponent; t != null; t = t.parentTransform)
			{
				if (includeInactive || t.owner.activeInHierarchy)
				{
					Component c = t.owner.GetComponent(type);
					if (c != null)
					{
						return c;
					}
				}
			}
			return null;
		}

		public void SendMessage(string methodName)
		{
			SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, SendMessageOptions options)
		{
			SendMessage(methodName, null, options);
		}

		public void SendMessage(string methodName, object value)
		{
			SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			if (!Engine.SendMessage(this, methodName, value) && options == SendMessageOptions.RequireReceiver)
			{
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
			}
		}

		public void BroadcastMessage(string methodName)
		{
			BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver);
		}

		public void BroadcastMessage(string methodName, SendMessageOptions options)
		{
			BroadcastMessage(methodName, null, options);
		}

		public void BroadcastMessage(string methodName, object value)
		{
			BroadcastMessage(methodName, value, SendMessageOptions.RequireReceiver);
		}

		public void BroadcastMessage(string methodName, object value, SendMessageOptions options)
		{
			bool received = false;
			foreach (GameObject g in Engine.Subtree(this))
			{
				received |= Engine.SendMessage(g, methodName, value);
			}
			if (!received && options == SendMessageOptions.RequireReceiver)
			{
				Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
			}
		}

		public static GameObject Find(string name)
		{
			return Engine.FindGameObject(name);
		}

		public static GameObject FindWithTag(string tag)
		{
			return FindGameObjectWithTag(tag);
		}

		public static GameObject FindGameObjectWithTag(string tag)
		{
			GameObject[] all = FindGameObjectsWithTag(tag);
			return all.Length > 0 ? all[0] : null;
		}

		/// <summary>
		/// A tag that no object carries gives an empty array in this stub, whereas Unity throws for
		/// a tag that is not defined in the project.
		/// </summary>
		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			List<GameObject> found = new List<GameObject>();
			foreach (GameObject g in Engine.LiveObjects())
			{
				if (g.tagName == tag && g.activeInHierarchy)
				{
					found.Add(g);
				}
			}
			return found.ToArray();
		}
	}
}
