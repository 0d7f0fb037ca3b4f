// Stand-in for UnityEngine.Screen (engine stand-in): the screen size in pixels, 1280x720 unless the host
// calls SetResolution.
namespace UnityEngine
{
	/// <summary>
	/// Keeps the screen size in two fields that SetResolution overwrites. It reports a fixed 60 Hz
	/// refresh rate, lists only the current mode and ignores the fullscreen argument.
	/// </summary>
	public static class Screen
	{
		private static int s_width = 1280;
		private static int s_height = 720;

		public static int width
		{
			get { return s_width; }
		}

		public static int height
		{
			get { return s_height; }
		}

		public static Resolution currentResolution
		{
			get
			{
				Resolution r = new Resolution();
				r.width = s_width;
				r.height = s_height;
				r.refreshRate = 60;
				return r;
			}
		}

		public static Resolution[] resolutions
		{
			get { return new Resolution[] { currentResolution }; }
		}

		public static void SetResolution(int width, int height, bool fullscreen)
		{
			s_width = width;
			s_height = height;
		}

		internal static void ResetStatics()
		{
			s_width = 1280;
			s_height = 720;
		}
	}
}
