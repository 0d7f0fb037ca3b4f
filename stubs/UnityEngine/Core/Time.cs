// Stand-in for UnityEngine.Time (engine stand-in): game time advances by a fixed step per frame (EngineLoop),
// scaled by timeScale, so every run is the same.
namespace UnityEngine
{
	public static class Time
	{
		// Tolerance when comparing a wait's end time with the clock.
		internal const double Epsilon = 1e-5;

		internal static double s_step = 1.0 / 30.0;
		internal static double s_time;
		internal static double s_unscaledTime;
		internal static double s_levelLoadTime;
		internal static float s_deltaTime;
		internal static float s_unscaledDeltaTime;
		internal static int s_frameCount;
		private static float s_timeScale = 1f;

		public static float time
		{
			get { return (float)s_time; }
		}

		public static float deltaTime
		{
			get { return s_deltaTime; }
		}

		public static float unscaledDeltaTime
		{
			get { return s_unscaledDeltaTime; }
		}

		// Follows the frame clock too (unscaled), not the wall clock.
		public static float realtimeSinceStartup
		{
			get { return (float)s_unscaledTime; }
		}

		public static float timeSinceLevelLoad
		{
			get { return (float)(s_time - s_levelLoadTime); }
		}

		public static int frameCount
		{
			get { return s_frameCount; }
		}

		public static float timeScale
		{
			get { return s_timeScale; }
			set { s_timeScale = value < 0f ? 0f : value; }
		}

		internal static void Advance()
		{
			s_frameCount++;
			s_deltaTime = (float)(s_step * s_timeScale);
			s_unscaledDeltaTime = (float)s_step;
			s_unscaledTime += s_step;
			s_time += s_step * s_timeScale;
		}

		internal static void ResetStatics()
		{
			s_step = 1.0 / 30.0;
			s_time = 0;
			s_unscaledTime = 0;
			s_levelLoadTime = 0;
			s_deltaTime = 0f;
			s_unscaledDeltaTime = 0f;
			s_frameCount = 0;
			s_timeScale = 1f;
		}
	}
}
