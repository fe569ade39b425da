// Stand-in for BehaviorDesigner.Runtime.Tasks: the task base classes, TaskStatus and the task attributes.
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
