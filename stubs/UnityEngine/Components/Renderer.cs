// Stand-in for UnityEngine.Renderer, SpriteRenderer and ParticleSystemRenderer: they keep what is set on them; no drawing.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Renderer : Component
	{
		static readonly List<string> sortingLayers = new List<string> { "Default" };

		string m_SortingLayerName = "Default";

		public bool enabled { get; set; } = true;
		public int sortingOrder { get; set; }
		public Material material { get; set; }
		public Material sharedMaterial { get { return material; } set { material = value; } }

		public bool isVisible
		{
			get { return enabled && gameObject != null && gameObject.activeInHierarchy; }
		}

		public string sortingLayerName
		{
			get { return m_SortingLayerName; }
			set
			{
				m_SortingLayerName = string.IsNullOrEmpty(value) ? "Default" : value;
				if (!sortingLayers.Contains(m_SortingLayerName))
				{
					sortingLayers.Add(m_SortingLayerName);
				}
			}
		}

		public int sortingLayerID
		{
			get { return sortingLayers.IndexOf(m_SortingLayerName); }
			set { m_SortingLayerName = value >= 0 && value < sortingLayers.Count ? sortingLayers[value] : "Default"; }
		}
	}

	public class SpriteRenderer : Renderer
	{
		// The scene's art is missing: a renderer holds a blank sprite until the code sets one.
		public Sprite sprite { get; set; } = new Sprite();
		public Color color { get; set; } = Color.white;
		public bool flipX { get; set; }
		public bool flipY { get; set; }
	}

	public class ParticleSystemRenderer : Renderer
	{
	}
}
