// Stand-in for UnityEngine.UI selectables (Selectable, Button, Toggle, Slider, Scrollbar): values kept, events raised, selection through EventSystem.current.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public struct Navigation
	{
		public Selectable selectOnUp { get; set; }
		public Selectable selectOnDown { get; set; }
		public Selectable selectOnLeft { get; set; }
		public Selectable selectOnRight { get; set; }
	}

	public struct ColorBlock
	{
		public Color normalColor { get; set; }
		public Color highlightedColor { get; set; }
		public Color disabledColor { get; set; }
	}

	public struct SpriteState
	{
		public Sprite highlightedSprite { get; set; }
		public Sprite pressedSprite { get; set; }
	}

	[RequireComponent(typeof(RectTransform))]
	public class Selectable : UIBehaviour
	{
		public enum Transition
		{
			None,
			ColorTint,
		}

		private Graphic graphic;

		public bool interactable { get; set; } = true;

		public Navigation navigation { get; set; }

		public Transition transition { get; set; } = Transition.ColorTint;

		public ColorBlock colors { get; set; } = new ColorBlock { normalColor = Color.white, highlightedColor = Color.white, disabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f) };

		public SpriteState spriteState { get; set; }

		// A control made without art gets the Image that a default UI control carries.
		public Graphic targetGraphic
		{
			get
			{
				// This stub adds an Image when no Graphic is found, unlike Unity, which returns
				// null when none is assigned and never adds a component.
				if (graphic == null && this != null)
				{
					graphic = GetComponent<Graphic>();
					if (graphic == null)
					{
						graphic = gameObject.AddComponent<Image>();
					}
				}
				return graphic;
			}
			set { graphic = value; }
		}

		public Image image
		{
			get { return targetGraphic as Image; }
			set { graphic = value; }
		}

		public virtual void Select()
		{
			if (EventSystem.current != null)
			{
				EventSystem.current.SetSelectedGameObject(gameObject);
			}
		}
	}

	public class Button : Selectable
	{
		[Serializable]
		public class ButtonClickedEvent : UnityEvent
		{
		}

		public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
	}

	public class Toggle : Selectable
	{
		[Serializable]
		public class ToggleEvent : UnityEvent<bool>
		{
		}

		private bool on;

		public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();

		public bool isOn
		{
			get { return on; }
			set
			{
				if (on == value)
				{
					return;
				}
				on = value;
				onValueChanged.Invoke(on);
			}
		}
	}

	public class Slider : Selectable
	{
		[Serializable]
		public class SliderEvent : UnityEvent<float>
		{
		}

		private float current;

		public SliderEvent onValueChanged { get; set; } = new SliderEvent();

		public float value
		{
			get { return current; }
			set
			{
				// This stub takes any value without clamping, unlike Unity, which keeps the value
				// between minValue and maxValue.
				if (current == value)
				{
					return;
				}
				current = value;
				onValueChanged.Invoke(current);
			}
		}
	}

	public class Scrollbar : Selectable
	{
		[Serializable]
		public class ScrollEvent : UnityEvent<float>
		{
		}

		private float current;
		private float handleSize = 0.2f;

		public ScrollEvent onValueChanged { get; set; } = new ScrollEvent();

		public float value
		{
			get { return current; }
			set
			{
				float v = Mathf.Clamp01(value);
				if (current == v)
				{
					return;
				}
				current = v;
				onValueChanged.Invoke(current);
			}
		}

		public float size
		{
			get { return handleSize; }
			set { handleSize = Mathf.Clamp01(value); }
		}
	}
}
