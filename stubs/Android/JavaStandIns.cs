// Stand-in for the Java side of Android's Java bridge (device stand-in): the Java classes that answer for
// themselves, by class name, and the way their replies reach the game (UnitySendMessage).
using System.Collections.Generic;

namespace UnityEngine
{
	internal abstract class JavaClassStandIn
	{
		/// <summary>A new instance; null when the class has no instance behaviour.</summary>
		public virtual JavaObjectStandIn New(object[] args)
		{
			return null;
		}

		public virtual object CallStatic(string methodName, object[] args)
		{
			return null;
		}

		public virtual object GetStatic(string fieldName)
		{
			return null;
		}
	}

	internal abstract class JavaObjectStandIn
	{
		public abstract object Call(string methodName, object[] args);
	}

	internal static class JavaStandIns
	{
		private static readonly Dictionary<string, JavaClassStandIn> s_classes = new Dictionary<string, JavaClassStandIn>
		{
			{ "com.wellezo.payments.GooglePlayBillingService", new GooglePlayBillingStandIn.JavaClass() },
			{ "com.wellezo.SharePanel.SharePanel", new SharePanelStandIn() },
			{ "java.lang.Runtime", new JavaRuntimeStandIn() },
			{ "android.os.Debug", new JavaDebugStandIn() },
		};

		public static JavaClassStandIn Find(string className)
		{
			JavaClassStandIn javaClass;
			return className != null && s_classes.TryGetValue(className, out javaClass) ? javaClass : null;
		}

		/// <summary>
		/// What native code's UnitySendMessage does: the message reaches the named object's method later, on the
		/// player's main loop (the pump's next Update); with no such object it is dropped with a warning.
		/// </summary>
		public static void UnitySendMessage(string objectName, string methodName, string message)
		{
			NativeMessagePump.Post(objectName, methodName, message);
		}
	}

	internal class NativeMessagePump : MonoBehaviour
	{
		private struct Message
		{
			public string objectName;
			public string methodName;
			public string message;
		}

		private static NativeMessagePump s_instance;
		private static readonly List<Message> s_pending = new List<Message>();

		public static void Post(string objectName, string methodName, string message)
		{
			Message m = new Message();
			m.objectName = objectName;
			m.methodName = methodName;
			m.message = message;
			s_pending.Add(m);
			if (s_instance == null)
			{
				GameObject go = new GameObject("NativeMessagePump");
				DontDestroyOnLoad(go);
				s_instance = go.AddComponent<NativeMessagePump>();
			}
		}

		private void Update()
		{
			Message[] messages = s_pending.ToArray();
			s_pending.Clear();
			foreach (Message m in messages)
			{
				GameObject target = GameObject.Find(m.objectName);
				if (target == null)
				{
					Debug.LogWarning("UnitySendMessage: no object named " + m.objectName + " for " + m.methodName);
					continue;
				}
				target.SendMessage(m.methodName, m.message, SendMessageOptions.DontRequireReceiver);
			}
		}
	}
}
