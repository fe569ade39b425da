// Stand-in for BehaviorDesigner.Runtime.Tasks: the task base classes, TaskStatus, the task attributes, the library's Wait
// task and a walk to a point with the PolyNav agent.
using System;
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks
{
	public enum TaskStatus
	{
		Inactive,
		Failure,
		Success,
		Running,
	}

	public abstract class Task
	{
		public int ID { get; set; }

		public string FriendlyName { get; set; }

		public Behavior Owner { get; set; }

		protected GameObject gameObject
		{
			get { return Owner != null ? Owner.gameObject : null; }
		}

		protected T GetComponent<T>() where T : Component
		{
			return gameObject != null ? gameObject.GetComponent<T>() : null;
		}

		public virtual void OnAwake()
		{
		}

		public virtual void OnStart()
		{
		}

		public virtual TaskStatus OnUpdate()
		{
			return TaskStatus.Success;
		}

		public virtual void OnReset()
		{
		}

		public virtual void OnEnd()
		{
		}

		internal Task Copy()
		{
			return (Task)MemberwiseClone();
		}
	}

	/// <summary>
	/// Waits only a fixed waitTime. The library's Wait also offers a random wait between two
	/// bounds.
	/// </summary>
	public class Wait : Action
	{
		public SharedFloat waitTime = 1f;

		private float startTime;

		public override void OnStart()
		{
			startTime = Time.time;
		}

		public override TaskStatus OnUpdate()
		{
			return Time.time - startTime < waitTime.Value ? TaskStatus.Running : TaskStatus.Success;
		}
	}

	// Walks the agent to the point at the given speed; fails if the point is off the walk mesh.
	public class PolyNavGoTo : Action
	{
		public SharedVector3 destination;
		public SharedFloat speed;

		private TaskStatus status;

		public override void OnStart()
		{
			PolyNavAgent agent = GetComponent<PolyNavAgent>();
			agent.maxSpeed = speed.Value;
			status = TaskStatus.Running;
			agent.SetDestination(destination.Value, reached => status = reached ? TaskStatus.Success : TaskStatus.Failure);
		}

		public override TaskStatus OnUpdate()
		{
			return status;
		}
	}

	public abstract class Action : Task
	{
	}

	public abstract class Conditional : Task
	{
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class TaskCategoryAttribute : Attribute
	{
		public TaskCategoryAttribute(string category)
		{
			Category = category;
		}

		public string Category { get; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class TaskDescriptionAttribute : Attribute
	{
		public TaskDescriptionAttribute(string description)
		{
			Description = description;
		}

		public string Description { get; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class TaskIconAttribute : Attribute
	{
		public TaskIconAttribute(string iconPath)
		{
			IconPath = iconPath;
		}

		public string IconPath { get; }
	}
}
