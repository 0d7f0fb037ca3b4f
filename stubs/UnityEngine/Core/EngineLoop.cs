// Part of the engine stand-in (its own API, not Unity's): the player loop that the host and the tests drive.
// Each Frame advances Time by a fixed step, then runs Start once for new enabled scripts, Update, due Invoke
// calls, coroutines, LateUpdate, the cameras' OnPostRender, end-of-frame coroutines, and finally the pending
// destroys and scene load.
// Update and LateUpdate go by [DefaultExecutionOrder] (lowest first), scripts of one order in creation order.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class EngineLoop
	{
		private sealed class PendingInvoke
		{
			public MonoBehaviour target;
			public string methodName;
			public double time;
		}

		private static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
		private static readonly List<PendingInvoke> s_invokes = new List<PendingInvoke>();
		private static readonly Dictionary<Type, int> s_orders = new Dictionary<Type, int>();

		// Seconds of game time per frame (before timeScale); 1/30 s unless the host sets it.
		public static float FrameStep
		{
			get { return (float)Time.s_step; }
			set { Time.s_step = value; }
		}

		// The addresses Application.OpenURL was asked to open, oldest first.
		public static IList<string> OpenedUrls
		{
			get { return Application.s_openedUrls.AsReadOnly(); }
		}

		// Chooses where the game keeps its files (Application.persistentDataPath, PlayerPrefs) and where
		// Resources.Load reads from (the src/Resources folder).
		public static void Initialize(string dataFolder, string resourcesFolder)
		{
			Directory.CreateDirectory(dataFolder);
			Application.s_persistentDataPath = Path.GetFullPath(dataFolder);
			Resources.s_folder = resourcesFolder == null ? null : Path.GetFullPath(resourcesFolder);
			PlayerPrefs.Load();
		}

		public static void Frame()
		{
			System.Diagnostics.Stopwatch frameClock = System.Diagnostics.Stopwatch.StartNew();
			Time.Advance();
			Input.BeginFrame();
			s_behaviours.RemoveAll(b => b.m_destroyed);

			foreach (MonoBehaviour mb in s_behaviours.ToArray())
			{
				if (!mb.m_started && mb.m_enabledState && !mb.m_destroyed)
				{
					mb.m_started = true;
					MagicMethods.Call(mb, "Start");
				}
			}
			RunUpdates("Update");
			RunInvokes();
			Coroutine.RunPhase(false);
			RunUpdates("LateUpdate");
			RenderCameras();
			Coroutine.RunPhase(true);
			Object.ProcessDestroys();
			SceneManager.ProcessPendingLoad();
			Input.EndFrame();
			FrameTimingManager.Record(frameClock.Elapsed.TotalMilliseconds);
		}

		public static void RunFrames(int count)
		{
			for (int i = 0; i < count; i++)
			{
				Frame();
			}
		}

		// Runs as many frames as it takes for this much unscaled time to pass.
		public static void RunSeconds(float seconds)
		{
			RunFrames((int)Math.Ceiling(seconds / Time.s_step - Time.Epsilon));
		}

		// Sends OnApplicationPause(paused) to the scripts on active objects.
		public static void SendApplicationPause(bool paused)
		{
			foreach (MonoBehaviour mb in LiveActiveBehaviours())
			{
				MagicMethods.Call(mb, "OnApplicationPause", paused);
			}
		}

		// The application is closing: OnApplicationQuit to the scripts on active objects, then PlayerPrefs
		// are written.
		public static void Quit()
		{
			foreach (MonoBehaviour mb in LiveActiveBehaviours())
			{
				MagicMethods.Call(mb, "OnApplicationQuit");
			}
			PlayerPrefs.Save();
		}

		// For tests: destroys every object (their OnDisable/OnDestroy run) and clears the engine's state
		// (FrameStep, Time, Input, Screen, PlayerPrefs in memory, the data and Resources folders...).
		public static void Reset()
		{
			// Until none is left: what OnDestroy makes meanwhile (a singleton asked for again) must not outlive the reset.
			List<GameObject> roots;
			while ((roots = GameObject.AllLive().FindAll(go => !go.m_destroyed && go.transform.parent == null)).Count > 0)
			{
				foreach (GameObject go in roots)
				{
					Object.DestroyNow(go);
				}
			}
			s_behaviours.Clear();
			s_invokes.Clear();
			// Every engine class with static state has an internal static ResetStatics().
			foreach (Type t in typeof(EngineLoop).Assembly.GetTypes())
			{
				if (t.Namespace == null || !(t.Namespace == "UnityEngine" || t.Namespace.StartsWith("UnityEngine.")))
				{
					continue;
				}
				MethodInfo reset = t.GetMethod("ResetStatics", BindingFlags.Static | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
				if (reset != null && !t.ContainsGenericParameters)
				{
					reset.Invoke(null, null);
				}
			}
		}

		internal static void Register(MonoBehaviour mb)
		{
			s_behaviours.Add(mb);
		}

		private static List<MonoBehaviour> LiveActiveBehaviours()
		{
			List<MonoBehaviour> list = new List<MonoBehaviour>();
			foreach (MonoBehaviour mb in s_behaviours)
			{
				if (!mb.m_destroyed && mb.m_gameObject != null && mb.m_gameObject.activeInHierarchy)
				{
					list.Add(mb);
				}
			}
			return list;
		}

		private static void RunUpdates(string method)
		{
			// In creation order within one execution order (a stable sort).
			foreach (MonoBehaviour mb in s_behaviours.OrderBy(ExecutionOrder).ToArray())
			{
				if (mb.m_started && mb.m_enabledState && !mb.m_destroyed)
				{
					MagicMethods.Call(mb, method);
				}
			}
		}

		// The cameras render (drawing nothing): after each enabled camera, lowest depth first, the scripts on its
		// object get OnPostRender.
		private static void RenderCameras()
		{
			List<MonoBehaviour> scripts = new List<MonoBehaviour>();
			foreach (MonoBehaviour mb in s_behaviours)
			{
				if (mb.m_started && mb.m_enabledState && !mb.m_destroyed && MagicMethods.Find(mb.GetType(), "OnPostRender") != null)
				{
					Camera camera = mb.GetComponent<Camera>();
					if (camera != null && camera.enabled)
					{
						scripts.Add(mb);
					}
				}
			}
			foreach (MonoBehaviour mb in scripts.OrderBy(s => s.GetComponent<Camera>().depth).ToArray())
			{
				MagicMethods.Call(mb, "OnPostRender");
			}
		}

		private static int ExecutionOrder(MonoBehaviour mb)
		{
			int order;
			if (!s_orders.TryGetValue(mb.GetType(), out order))
			{
				DefaultExecutionOrder attribute = (DefaultExecutionOrder)Attribute.GetCustomAttribute(mb.GetType(), typeof(DefaultExecutionOrder));
				order = attribute != null ? attribute.order : 0;
				s_orders[mb.GetType()] = order;
			}
			return order;
		}

		internal static void AddInvoke(MonoBehaviour target, string methodName, float delay)
		{
			if (MagicMethods.Find(target.GetType(), methodName) == null)
			{
				Debug.LogError("Trying to Invoke method: " + target.GetType().Name + "." + methodName + " couldn't be called.");
				return;
			}
			s_invokes.Add(new PendingInvoke { target = target, methodName = methodName, time = Time.s_time + Math.Max(0f, delay) });
		}

		internal static void CancelInvokes(MonoBehaviour target, string methodName)
		{
			s_invokes.RemoveAll(i => i.target == (object)target && (methodName == null || i.methodName == methodName));
		}

		private static void RunInvokes()
		{
			List<PendingInvoke> due = new List<PendingInvoke>();
			foreach (PendingInvoke i in s_invokes)
			{
				if (i.time <= Time.s_time + Time.Epsilon)
				{
					due.Add(i);
				}
			}
			due = due.OrderBy(i => i.time).ToList();
			foreach (PendingInvoke i in due)
			{
				// Cancelled by an earlier call in this pass?
				if (!s_invokes.Remove(i) || i.target.m_destroyed)
				{
					continue;
				}
				MagicMethods.Invoke(i.target, MagicMethods.Find(i.target.GetType(), i.methodName), null);
			}
		}
	}
}
