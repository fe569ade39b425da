// Stand-in for UnityEngine.UI graphics (Graphic, Image, RawImage, Text, Shadow, Outline): values kept, nothing drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public enum CanvasUpdate
	{
		Prelayout = 0,
		Layout = 1,
		PostLayout = 2,
		PreRender = 3,
		LatePreRender = 4,
		MaxUpdateValue = 5,
	}

	[RequireComponent(typeof(RectTransform))]
	public abstract class Graphic : UIBehaviour
	{
		public virtual Color color { get; set; } = Color.white;

		public RectTransform rectTransform
		{
			get { return transform as RectTransform; }
		}
	}

	public abstract class MaskableGraphic : Graphic
	{
	}

	public class Image : MaskableGraphic
	{
		private Sprite overridden;
		private float fill = 1f;

		public Sprite sprite { get; set; }

		public Sprite overrideSprite
		{
			get { return overridden != null ? overridden : sprite; }
			set { overridden = value; }
		}

		public float fillAmount
		{
			get { return fill; }
			set { fill = Mathf.Clamp01(value); }
		}
	}

	public class RawImage : MaskableGraphic
	{
		public Texture texture { get; set; }
	}

	public class Text : MaskableGraphic
	{
		/// <summary>
		/// Assigning null stores null in this stub, unlike Unity's Text, whose setter turns a null
		/// value into an empty string.
		/// </summary>
		public virtual string text { get; set; } = "";
	}

	public class Shadow : UIBehaviour
	{
		public Color effectColor { get; set; } = new Color(0f, 0f, 0f, 0.5f);

		public Vector2 effectDistance { get; set; } = new Vector2(1f, -1f);
	}

	public class Outline : Shadow
	{
	}
}
