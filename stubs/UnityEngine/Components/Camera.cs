// Stand-in for UnityEngine.Camera: keeps its settings; screen/world maps are the plain orthographic ones; no drawing.
namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public bool orthographic { get; set; } = true;
		public float orthographicSize { get; set; } = 5f;
		public float depth { get; set; }
		public Color backgroundColor { get; set; } = Color.black;

		public int pixelWidth { get { return Screen.width; } }
		public int pixelHeight { get { return Screen.height; } }
		public float aspect { get { return (float)Screen.width / Screen.height; } }

		/// <summary>
		/// With no enabled camera tagged MainCamera this falls back to the first enabled camera
		/// found, unlike Unity, which returns null.
		/// </summary>
		public static Camera main
		{
			get
			{
				Camera first = null;
				foreach (Camera c in Object.FindObjectsOfType<Camera>())
				{
					if (!c.enabled)
					{
						continue;
					}
					if (c.gameObject.tag == "MainCamera")
					{
						return c;
					}
					if (first == null)
					{
						first = c;
					}
				}
				return first;
			}
		}

		float UnitsPerPixel
		{
			get { return 2f * orthographicSize / pixelHeight; }
		}

		/// <summary>
		/// Rotation and the orthographic flag are ignored, so this is always the unrotated
		/// orthographic map, unlike Unity, which also handles rotated and perspective cameras.
		/// </summary>
		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			Vector3 c = transform.position;
			float u = UnitsPerPixel;
			return new Vector3(c.x + (position.x - pixelWidth * 0.5f) * u, c.y + (position.y - pixelHeight * 0.5f) * u, c.z + position.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 c = transform.position;
			float u = UnitsPerPixel;
			return new Vector3((position.x - c.x) / u + pixelWidth * 0.5f, (position.y - c.y) / u + pixelHeight * 0.5f, position.z - c.z);
		}

		public Ray ScreenPointToRay(Vector3 position)
		{
			return new Ray(ScreenToWorldPoint(new Vector3(position.x, position.y, 0f)), Vector3.forward);
		}
	}
}
