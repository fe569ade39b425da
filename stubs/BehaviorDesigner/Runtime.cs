// Stand-in for BehaviorDesigner.Runtime: trees, external trees and shared variables. A tree runs its external tree's
// tasks in order, one at a time; there are no composites.
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using BehaviorDesigner.Runtime.Tasks;

namespace BehaviorDesigner.Runtime
{
	public class BehaviorSource
	{
		public string behaviorName;

		public List<SharedVariable> Variables = new List<SharedVariable>();

		public List<Task> Tasks = new List<Task>();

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
		private List<Task> tasks = new List<Task>();
		private int current;
		private bool started;

		public bool StartWhenEnabled { get; set; } = true;

		public TaskStatus ExecutionStatus { get; set; } = TaskStatus.Inactive;

		// The variables and tasks of an external tree are copied into the behaviour that runs it, and the tasks wake. A
		// task's shared field takes the variable that the asset names for it, else the one of the field's name, letter
		// case aside.
		public ExternalBehavior ExternalBehavior
		{
			get { return external; }
			set
			{
				external = value;
				source = new BehaviorSource();
				tasks = new List<Task>();
				ExecutionStatus = TaskStatus.Inactive;
				if (value != null)
				{
					BehaviorSource from = value.GetBehaviorSource();
					source.behaviorName = from.behaviorName;
					foreach (SharedVariable v in from.Variables)
					{
						source.Variables.Add(v.Copy());
					}
					foreach (Task t in from.Tasks)
					{
						Task task = t.Copy();
						task.Owner = this;
						task.ID = tasks.Count;
						task.FriendlyName = task.FriendlyName ?? task.GetType().Name;
						foreach (FieldInfo f in task.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
						{
							if (!typeof(SharedVariable).IsAssignableFrom(f.FieldType))
							{
								continue;
							}
							SharedVariable given = (SharedVariable)f.GetValue(task);
							string name = given != null && given.Name != null ? given.Name : f.Name;
							SharedVariable v = source.Variables.Find(x => string.Equals(x.Name, name, System.StringComparison.OrdinalIgnoreCase) && f.FieldType.IsInstanceOfType(x));
							f.SetValue(task, v ?? (given != null ? given.Copy() : System.Activator.CreateInstance(f.FieldType)));
						}
						tasks.Add(task);
					}
					tasks.ForEach(t => t.OnAwake());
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

		// A tree with no task completes as soon as it is enabled; a running tree goes on.
		public void EnableBehavior()
		{
			if (BehaviorManager.instance == null)
			{
				new GameObject("Behavior Manager").AddComponent<BehaviorManager>();
			}
			if (ExecutionStatus == TaskStatus.Running)
			{
				return;
			}
			current = 0;
			started = false;
			ExecutionStatus = tasks.Count == 0 ? TaskStatus.Success : TaskStatus.Running;
		}

		/// <summary>
		/// Each tree ticks itself here, whereas in Behavior Designer the BehaviorManager ticks
		/// every tree, so the order between trees can differ.
		/// </summary>
		private void Update()
		{
			while (ExecutionStatus == TaskStatus.Running)
			{
				if (!started)
				{
					started = true;
					tasks[current].OnStart();
				}
				TaskStatus status = tasks[current].OnUpdate();
				if (status == TaskStatus.Running)
				{
					return;
				}
				End(status);
			}
		}

		// The running task ends, and is told so: the next one begins, or the tree ends.
		internal void End(TaskStatus status)
		{
			tasks[current].OnEnd();
			started = false;
			current++;
			ExecutionStatus = status == TaskStatus.Failure ? TaskStatus.Failure : current < tasks.Count ? TaskStatus.Running : TaskStatus.Success;
		}

		public void DisableBehavior()
		{
			if (ExecutionStatus == TaskStatus.Running)
			{
				if (started)
				{
					tasks[current].OnEnd();
				}
				ExecutionStatus = TaskStatus.Inactive;
			}
		}

		public List<Task> GetActiveTasks()
		{
			return ExecutionStatus == TaskStatus.Running ? new List<Task> { tasks[current] } : new List<Task>();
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

		// The interrupted task fails, and with it the tree.
		public void Interrupt(Behavior behavior, Task task)
		{
			if (behavior.GetActiveTasks().Contains(task))
			{
				behavior.End(TaskStatus.Failure);
			}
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
