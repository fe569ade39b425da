// Stand-in for UnityEngine.EventSystems: the current event system, selection and pointer data; nothing is drawn, so nothing is under the pointer.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	public abstract class UIBehaviour : MonoBehaviour
	{
		public virtual bool IsActive()
		{
			return enabled && gameObject.activeInHierarchy;
		}
	}

	public class EventSystem : UIBehaviour
	{
		private static readonly List<EventSystem> systems = new List<EventSystem>();

		public static EventSystem current
		{
			get
			{
				systems.RemoveAll(s => s == null);
				return systems.Count > 0 ? systems[0] : null;
			}
		}

		public GameObject currentSelectedGameObject { get; private set; }

		protected virtual void OnEnable()
		{
			if (!systems.Contains(this))
			{
				systems.Add(this);
			}
		}

		protected virtual void OnDisable()
		{
			systems.Remove(this);
		}

		public void SetSelectedGameObject(GameObject selected)
		{
			currentSelectedGameObject = selected;
		}

		public bool IsPointerOverGameObject()
		{
			// This stub always answers false, unlike Unity, which checks whether the pointer is
			// over an object hit by a UI raycast.
			return false;
		}

		public bool IsPointerOverGameObject(int pointerId)
		{
			return false;
		}
	}

	public class BaseEventData
	{
		public BaseEventData(EventSystem eventSystem)
		{
		}
	}

	public class PointerEventData : BaseEventData
	{
		public PointerEventData(EventSystem eventSystem) : base(eventSystem)
		{
		}

		public Vector2 position { get; set; }
	}

	public struct RaycastResult
	{
		public GameObject gameObject;
	}

	public enum MoveDirection
	{
		Left = 0,
		Up = 1,
		Right = 2,
		Down = 3,
		None = 4,
	}

	public class EventTrigger : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
	{
		public virtual void OnPointerEnter(PointerEventData eventData)
		{
		}

		public virtual void OnPointerExit(PointerEventData eventData)
		{
		}
	}

	public interface IEventSystemHandler
	{
	}

	public interface IPointerEnterHandler : IEventSystemHandler
	{
		void OnPointerEnter(PointerEventData eventData);
	}

	public interface IPointerExitHandler : IEventSystemHandler
	{
		void OnPointerExit(PointerEventData eventData);
	}

	public interface IPointerClickHandler : IEventSystemHandler
	{
		void OnPointerClick(PointerEventData eventData);
	}

	public interface IBeginDragHandler : IEventSystemHandler
	{
		void OnBeginDrag(PointerEventData eventData);
	}

	public interface IDragHandler : IEventSystemHandler
	{
		void OnDrag(PointerEventData eventData);
	}

	public interface IEndDragHandler : IEventSystemHandler
	{
		void OnEndDrag(PointerEventData eventData);
	}
}
