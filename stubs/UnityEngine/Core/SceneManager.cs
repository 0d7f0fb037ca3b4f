// Stand-in for UnityEngine.SceneManagement.SceneManager (engine stand-in). The game's scenes are not shipped
// (the host builds the startup object itself), so there is one scene, "Main", at build index 0, whose objects
// MainSceneContent (set by the host) makes. Loading a scene replaces it at the end of the frame: every object not
// kept by DontDestroyOnLoad is destroyed, the level clock restarts and MainSceneContent makes the scene's objects
// anew; an additive load adds nothing.
using UnityEngine;

namespace UnityEngine.SceneManagement
{
	public static class SceneManager
	{
		private const string MainScene = "Main";
		private static bool s_loadPending;
		private static AsyncOperation s_pendingOperation;

		// The engine stand-in's own API: makes the root objects of the "Main" scene when it is loaded.
		public static System.Action MainSceneContent;

		public static int sceneCountInBuildSettings
		{
			get { return 1; }
		}

		public static Scene GetActiveScene()
		{
			return new Scene(MainScene, 0);
		}

		public static void LoadScene(int sceneBuildIndex)
		{
			LoadScene(sceneBuildIndex == 0 ? MainScene : null, LoadSceneMode.Single);
		}

		public static void LoadScene(string sceneName)
		{
			LoadScene(sceneName, LoadSceneMode.Single);
		}

		public static void LoadScene(string sceneName, LoadSceneMode mode)
		{
			Request(sceneName, mode);
		}

		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
		{
			return Request(sceneName, mode);
		}

		private static AsyncOperation Request(string sceneName, LoadSceneMode mode)
		{
			if (sceneName != MainScene)
			{
				Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings.");
				return null;
			}
			AsyncOperation op = new AsyncOperation(false);
			if (mode == LoadSceneMode.Additive)
			{
				op.m_done = true;
				return op;
			}
			s_loadPending = true;
			s_pendingOperation = op;
			return op;
		}

		internal static void ProcessPendingLoad()
		{
			if (!s_loadPending)
			{
				return;
			}
			s_loadPending = false;
			foreach (GameObject go in GameObject.AllLive())
			{
				if (!go.m_destroyed && go.transform.parent == null && !go.m_dontDestroyOnLoad)
				{
					Object.DestroyNow(go);
				}
			}
			Time.s_levelLoadTime = Time.s_time;
			if (MainSceneContent != null)
			{
				MainSceneContent();
			}
			s_pendingOperation.m_done = true;
			s_pendingOperation = null;
		}

		internal static void ResetStatics()
		{
			s_loadPending = false;
			s_pendingOperation = null;
			MainSceneContent = null;
		}
	}
}
