// Stand-in for UnityEngine.Time: a fixed frame step of 1/30 s scaled by timeScale, so runs are repeatable.
namespace UnityEngine
{
	public static class Time
	{
		internal const float FrameStep = 1f / 30f;
		internal static double scaledTime;
		internal static double unscaledClock;
		private static float scale = 1f;

		public static float time
		{
			get { return (float)scaledTime; }
		}

		public static float deltaTime
		{
			get { return FrameStep * scale; }
		}

		public static float unscaledTime
		{
			get { return (float)unscaledClock; }
		}

		public static float unscaledDeltaTime
		{
			get { return FrameStep; }
		}

		public static float realtimeSinceStartup
		{
			// This stub steps realtimeSinceStartup by the fixed frame step, unlike Unity, which
			// reads the real time elapsed since startup.
			get { return (float)unscaledClock; }
		}

		public static float fixedDeltaTime { get; set; } = FrameStep;

		public static int frameCount { get; internal set; }

		public static float timeScale
		{
			get { return scale; }
			set { scale = value < 0f ? 0f : value; }
		}

		internal static void Advance()
		{
			scaledTime += FrameStep * scale;
			unscaledClock += FrameStep;
			frameCount++;
		}

		internal static void Reset()
		{
			scaledTime = 0;
			unscaledClock = 0;
			scale = 1f;
			fixedDeltaTime = FrameStep;
			frameCount = 0;
		}
	}
}
