// Stand-in for UnityEngine.Component and Behaviour: the owner object, component look-ups, enabled.
using System;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject owner;

		public GameObject gameObject
		{
			get { return owner; }
		}

		public Transform transform
		{
			// With no owner object, transform is null here and the name stays on the component
			// itself, whereas in Unity every component belongs to a GameObject.
			get { return owner == null ? null : owner.transformComponent; }
		}

		public string tag
		{
			get { return owner.tag; }
			set { owner.tag = value; }
		}

		internal override string GetName()
		{
			return owner == null ? base.GetName() : owner.name;
		}

		internal override void SetName(string value)
		{
			if (owner == null)
			{
				base.SetName(value);
			}
			else
			{
				owner.name = value;
			}
		}

		public bool CompareTag(string tag)
		{
			return owner.CompareTag(tag);
		}

		public T GetComponent<T>()
		{
			return owner.GetComponent<T>();
		}

		public Component GetComponent(Type type)
		{
			return owner.GetComponent(type);
		}

		public T[] GetComponents<T>()
		{
			return owner.GetComponents<T>();
		}

		public Component[] GetComponents(Type type)
		{
			return owner.GetComponents(type);
		}

		public T GetComponentInChildren<T>(bool includeInactive = false)
		{
			return owner.GetComponentInChildren<T>(includeInactive);
		}

		public Component GetComponentInChildren(Type type, bool includeInactive = false)
		{
			return owner.GetComponentInChildren(type, includeInactive);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			return owner.GetComponentsInChildren<T>(includeInactive);
		}

		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
		{
			return owner.GetComponentsInChildren(type, includeInactive);
		}

		public T GetComponentInParent<T>(bool includeInactive = false)
		{
			return owner.GetComponentInParent<T>(includeInactive);
		}

		public Component GetComponentInParent(Type type, bool includeInactive = false)
		{
			return owner.GetComponentInParent(type, includeInactive);
		}

		public void SendMessage(string methodName)
		{
			owner.SendMessage(methodName);
		}

		public void SendMessage(string methodName, SendMessageOptions options)
		{
			owner.SendMessage(methodName, options);
		}

		public void SendMessage(string methodName, object value)
		{
			owner.SendMessage(methodName, value);
		}

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			owner.SendMessage(methodName, value, options);
		}

		public void BroadcastMessage(string methodName)
		{
			owner.BroadcastMessage(methodName);
		}

		public void BroadcastMessage(string methodName, SendMessageOptions options)
		{
			owner.BroadcastMessage(methodName, options);
		}

		public void BroadcastMessage(string methodName, object value)
		{
			owner.BroadcastMessage(methodName, value);
		}

		public void BroadcastMessage(string methodName, object value, SendMessageOptions options)
		{
			owner.BroadcastMessage(methodName, value, options);
		}
	}

	public class Behaviour : Component
	{
		internal bool enabledFlag = true;

		public bool enabled
		{
			get { return enabledFlag; }
			set
			{
				if (enabledFlag == value)
				{
					return;
				}
				enabledFlag = value;
				Engine.EnabledChanged(this);
			}
		}

		public bool isActiveAndEnabled
		{
			get { return enabledFlag && !destroyed && owner != null && owner.activeInHierarchy; }
		}
	}
}
