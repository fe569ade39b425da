// Stand-in for TextMesh Pro (TMPro) text components: they keep the values set on them; nothing is drawn.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
	[Flags]
	public enum FontStyles
	{
		Normal = 0,
		Strikethrough = 64
	}

	public class TMP_FontAsset : ScriptableObject
	{
	}

	public abstract class TMP_Text : MaskableGraphic
	{
		[SerializeField] protected string m_text = string.Empty;
		[SerializeField] protected FontStyles m_fontStyle = FontStyles.Normal;
		[SerializeField] protected float m_fontSizeMax = 72f;

		public string text
		{
			get { return m_text; }
			set { m_text = value; }
		}

		public FontStyles fontStyle
		{
			get { return m_fontStyle; }
			set { m_fontStyle = value; }
		}

		public float fontSizeMax
		{
			get { return m_fontSizeMax; }
			set { m_fontSizeMax = value; }
		}

		public void ForceMeshUpdate()
		{
		}

		// Tints the canvas renderer only (not `color`); nothing is drawn here.
		public new void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha)
		{
		}
	}

	public class TextMeshProUGUI : TMP_Text
	{
	}

	public class TMP_InputField : Selectable
	{
		[SerializeField] protected string m_Text = string.Empty;

		public string text
		{
			get { return m_Text; }
			set { m_Text = value ?? string.Empty; }
		}
	}
}
