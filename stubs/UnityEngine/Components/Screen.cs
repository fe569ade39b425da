// Stand-in for UnityEngine.Screen, GUI, GUIStyle and Graphics: a fixed-size screen; GUI and blits draw nothing.
namespace UnityEngine
{
	public static class Screen
	{
		static int w = 1920;
		static int h = 1080;

		public static int width { get { return w; } }
		public static int height { get { return h; } }
		public static bool fullScreen { get; set; } = true;

		/// <summary>
		/// The new size is seen at once, unlike Unity, which applies it at the end of the frame.
		/// </summary>
		public static void SetResolution(int width, int height, bool fullscreen)
		{
			w = width;
			h = height;
			fullScreen = fullscreen;
		}
	}

	public class GUIStyle
	{
		public int fontSize { get; set; }
	}

	public static class GUI
	{
		public static Color color { get; set; } = Color.white;

		public static void Box(Rect position, string text, GUIStyle style)
		{
		}
	}

	public static class Graphics
	{
		public static void Blit(Texture source, RenderTexture dest, Material mat)
		{
		}
	}
}
