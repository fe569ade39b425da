// Stand-in for BehaviorDesigner.Runtime: trees, external trees and shared variables as data holders; trees are not authored here, so a tree runs no tasks.
using System.Collections.Generic;
using UnityEngine;
using BehaviorDesigner.Runtime.Tasks;

namespace BehaviorDesigner.Runtime
{
	public class BehaviorSource
	{
		public string behaviorName;

		public List<SharedVariable> Variables = new List<SharedVariable>();

		public SharedVariable GetVariable(string name)
		{
			return Variables.Find(v => v.Name == name);
		}

		public void SetVariable(string name, SharedVariable item)
		{
			item.Name = name;
			Variables.RemoveAll(v => v.Name == name);
			Variables.Add(item);
		}
	}

	public abstract class ExternalBehavior : ScriptableObject
	{
		private BehaviorSource source;

		public BehaviorSource GetBehaviorSource()
		{
			if (source == null)
			{
				source = new BehaviorSource { behaviorName = name };
			}
			return source;
		}
	}

	public class ExternalBehaviorTree : ExternalBehavior
	{
	}

	public abstract class Behavior : MonoBehaviour
	{
		private BehaviorSource source;
		private ExternalBehavior external;

		public bool StartWhenEnabled { get; set; } = true;

		public TaskStatus ExecutionStatus { get; set; } = TaskStatus.Inactive;

		// The variables of an external tree are copied into the behaviour that runs it.
		public ExternalBehavior ExternalBehavior
		{
			get { return external; }
			set
			{
				external = value;
				source = new BehaviorSource();
				if (value != null)
				{
					BehaviorSource from = value.GetBehaviorSource();
					source.behaviorName = from.behaviorName;
					foreach (SharedVariable v in from.Variables)
					{
						source.Variables.Add(v.Copy());
					}
				}
			}
		}

		private BehaviorSource Source
		{
			get
			{
				if (source == null)
				{
					source = new BehaviorSource();
				}
				return source;
			}
		}

		public SharedVariable GetVariable(string name)
		{
			return Source.GetVariable(name);
		}

		public void SetVariable(string name, SharedVariable item)
		{
			Source.SetVariable(name, item);
		}

		public void SetVariableValue(string name, object value)
		{
			SharedVariable v = GetVariable(name);
			if (v != null)
			{
				v.SetValue(value);
			}
		}

		public void Start()
		{
			if (StartWhenEnabled)
			{
				EnableBehavior();
			}
		}

		// No task is authored, so the tree completes as soon as it is enabled.
		public void EnableBehavior()
		{
			if (BehaviorManager.instance == null)
			{
				new GameObject("Behavior Manager").AddComponent<BehaviorManager>();
			}
			ExecutionStatus = TaskStatus.Success;
		}

		public void DisableBehavior()
		{
			if (ExecutionStatus == TaskStatus.Running)
			{
				ExecutionStatus = TaskStatus.Inactive;
			}
		}

		public List<Task> GetActiveTasks()
		{
			return new List<Task>();
		}
	}

	public class BehaviorTree : Behavior
	{
	}

	public class BehaviorManager : MonoBehaviour
	{
		public static BehaviorManager instance { get; private set; }

		private void Awake()
		{
			instance = this;
		}

		public void Interrupt(Behavior behavior, Task task)
		{
		}
	}

	public abstract class SharedVariable
	{
		public string Name { get; set; }

		public abstract object GetValue();

		public abstract void SetValue(object value);

		internal SharedVariable Copy()
		{
			return (SharedVariable)MemberwiseClone();
		}
	}

	public abstract class SharedVariable<T> : SharedVariable
	{
		public T Value { get; set; }

		public override object GetValue()
		{
			return Value;
		}

		public override void SetValue(object value)
		{
			Value = (T)value;
		}
	}

	public class SharedObject : SharedVariable<Object>
	{
		public static implicit operator SharedObject(Object value) { return new SharedObject { Value = value }; }
	}

	public class SharedGameObject : SharedVariable<GameObject>
	{
		public static implicit operator SharedGameObject(GameObject value) { return new SharedGameObject { Value = value }; }
	}

	public class SharedTransform : SharedVariable<Transform>
	{
		public static implicit operator SharedTransform(Transform value) { return new SharedTransform { Value = value }; }
	}

	public class SharedInt : SharedVariable<int>
	{
		public static implicit operator SharedInt(int value) { return new SharedInt { Value = value }; }
	}

	public class SharedFloat : SharedVariable<float>
	{
		public static implicit operator SharedFloat(float value) { return new SharedFloat { Value = value }; }
	}

	public class SharedBool : SharedVariable<bool>
	{
		public static implicit operator SharedBool(bool value) { return new SharedBool { Value = value }; }
	}

	public class SharedString : SharedVariable<string>
	{
		public static implicit operator SharedString(string value) { return new SharedString { Value = value }; }
	}

	public class SharedVector3 : SharedVariable<Vector3>
	{
		public static implicit operator SharedVector3(Vector3 value) { return new SharedVector3 { Value = value }; }
	}
}
