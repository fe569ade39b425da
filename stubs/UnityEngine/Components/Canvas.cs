// Stand-in for UnityEngine.Canvas, CanvasGroup, RectTransform and RectTransformUtility: values kept; no layout, no drawing.

namespace UnityEngine
{
	public class Canvas : Behaviour
	{
		public int sortingOrder { get; set; }
		public bool overrideSorting { get; set; }

		public static void ForceUpdateCanvases()
		{
		}
	}

	public class CanvasGroup : Behaviour
	{
		public float alpha { get; set; } = 1f;
		public bool interactable { get; set; } = true;
		public bool blocksRaycasts { get; set; } = true;
	}

	// Anchors are taken as collapsed on the parent's pivot: anchoredPosition is the local position
	// and the rectangle is sizeDelta around the pivot.
	public class RectTransform : Transform
	{
		public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

		public Vector2 anchoredPosition
		{
			get
			{
				Vector3 p = localPosition;
				return new Vector2(p.x, p.y);
			}
			set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
		}

		public Rect rect
		{
			get { return new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y); }
		}

		public Vector2 offsetMin
		{
			get { return anchoredPosition - Vector2.Scale(sizeDelta, pivot); }
			set
			{
				Vector2 d = value - offsetMin;
				sizeDelta -= d;
				anchoredPosition += Vector2.Scale(d, Vector2.one - pivot);
			}
		}

		public Vector2 offsetMax
		{
			get { return anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot); }
			set
			{
				Vector2 d = value - offsetMax;
				sizeDelta += d;
				anchoredPosition += Vector2.Scale(d, pivot);
			}
		}

		internal Vector2 WorldToLocal(Vector3 world)
		{
			Vector3 p = position;
			Vector3 s = lossyScale;
			return new Vector2(s.x != 0f ? (world.x - p.x) / s.x : 0f, s.y != 0f ? (world.y - p.y) / s.y : 0f);
		}
	}

	// Screen points are taken as world points for canvases without a camera (screen-space overlay).
	public static class RectTransformUtility
	{
		static Vector3 ScreenToWorld(Vector2 screenPoint, Camera cam)
		{
			return cam != null ? cam.ScreenToWorldPoint(screenPoint) : (Vector3)screenPoint;
		}

		public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
		{
			return cam != null ? (Vector2)cam.WorldToScreenPoint(worldPoint) : new Vector2(worldPoint.x, worldPoint.y);
		}

		public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint)
		{
			return RectangleContainsScreenPoint(rect, screenPoint, null);
		}

		public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
		{
			return rect.rect.Contains(rect.WorldToLocal(ScreenToWorld(screenPoint, cam)));
		}

		/// <summary>
		/// Always returns true, unlike Unity, which returns false when the screen ray misses the
		/// rectangle's plane.
		/// </summary>
		public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
		{
			localPoint = rect.WorldToLocal(ScreenToWorld(screenPoint, cam));
			return true;
		}

		/// <summary>
		/// Returns the point unchanged, unlike Unity, which snaps it to the pixel grid on
		/// pixel-perfect canvases.
		/// </summary>
		public static Vector2 PixelAdjustPoint(Vector2 point, Transform elementTransform, Canvas canvas)
		{
			return point;
		}
	}
}
