// Stand-in for UnityEngine.QualitySettings (engine stand-in): the project's quality levels (Simple, Good) and the
// settings read from them; switching level only changes what is reported.
namespace UnityEngine
{
	public static class QualitySettings
	{
		private static readonly string[] s_Names = { "Simple", "Good" };
		private static int s_Level = s_Names.Length - 1;

		public static string[] names
		{
			get { return (string[])s_Names.Clone(); }
		}

		public static int GetQualityLevel()
		{
			return s_Level;
		}

		public static void SetQualityLevel(int index)
		{
			SetQualityLevel(index, true);
		}

		public static void SetQualityLevel(int index, bool applyExpensiveChanges)
		{
			s_Level = Mathf.Clamp(index, 0, s_Names.Length - 1);
		}

		public static int maximumLODLevel { get; set; }
		public static int masterTextureLimit { get; set; }
		public static int antiAliasing { get; set; }
		public static float lodBias { get; set; } = 1f;

		// For tests (EngineLoop.Reset): the level and settings a run starts with.
		internal static void ResetStatics()
		{
			s_Level = s_Names.Length - 1;
			maximumLODLevel = 0;
			masterTextureLimit = 0;
			antiAliasing = 0;
			lodBias = 1f;
		}
	}
}
