// Stand-in for UnityEngine.Application (engine stand-in): the running player. persistentDataPath is the data
// folder the host or test chose (EngineLoop.Initialize); OpenURL records the address (EngineLoop.OpenedUrls)
// and logs it, as the device would show the page.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Application
	{
		internal static string s_persistentDataPath = "";
		internal static readonly List<string> s_openedUrls = new List<string>();
		private static int s_targetFrameRate = -1;

		public static bool isPlaying
		{
			get { return true; }
		}

		public static bool isEditor
		{
			get { return false; }
		}

		public static string persistentDataPath
		{
			get { return s_persistentDataPath; }
		}

		public static int targetFrameRate
		{
			get { return s_targetFrameRate; }
			set { s_targetFrameRate = value; }
		}

		public static void OpenURL(string url)
		{
			s_openedUrls.Add(url);
			Debug.Log("OpenURL " + url);
		}

		internal static void ResetStatics()
		{
			s_persistentDataPath = "";
			s_openedUrls.Clear();
			s_targetFrameRate = -1;
		}
	}
}
