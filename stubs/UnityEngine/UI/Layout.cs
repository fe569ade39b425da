// Stand-in for UnityEngine.UI containers (ScrollRect, Mask, CanvasScaler, GraphicRaycaster, LayoutRebuilder): values kept; no layout and no hits, since nothing is drawn.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class ScrollRect : UIBehaviour
	{
		public float verticalNormalizedPosition { get; set; }
	}

	public class Mask : UIBehaviour
	{
		public RectTransform rectTransform
		{
			get { return transform as RectTransform; }
		}
	}

	public class CanvasScaler : UIBehaviour
	{
		public float scaleFactor { get; set; } = 1f;
	}

	public class GraphicRaycaster : UIBehaviour
	{
		public void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
		{
		}
	}

	public static class LayoutRebuilder
	{
		public static void MarkLayoutForRebuild(RectTransform rect)
		{
		}
	}
}
