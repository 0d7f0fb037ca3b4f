// Stand-in for UnityEngine.AndroidJavaObject (Android's Java bridge, device stand-in): no Java VM. Every construction,
// call and field read is recorded in RecordedCalls; a Java class that has a stand-in here (JavaStandIns) answers for
// itself, any other answers with the default value of the asked type.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class AndroidJavaObject
	{
		private static readonly List<string> s_recordedCalls = new List<string>();

		private readonly string m_className;
		private readonly JavaObjectStandIn m_instance;

		/// <summary>Everything asked of the bridge, oldest first, as "class.member(args)".</summary>
		public static IList<string> RecordedCalls
		{
			get { return s_recordedCalls; }
		}

		public AndroidJavaObject(string className, params object[] args)
		{
			m_className = className;
			Record("<init>", args ?? new object[0]);
			JavaClassStandIn javaClass = JavaStandIns.Find(className);
			m_instance = javaClass != null ? javaClass.New(args ?? new object[0]) : null;
		}

		/// <summary>For AndroidJavaClass: the class itself, with no instance.</summary>
		internal AndroidJavaObject(string className, bool isClass)
		{
			m_className = className;
		}

		public void Call(string methodName, params object[] args)
		{
			Invoke(methodName, args);
		}

		public T Call<T>(string methodName, params object[] args)
		{
			return As<T>(Invoke(methodName, args));
		}

		public void CallStatic(string methodName, params object[] args)
		{
			InvokeStatic(methodName, args);
		}

		public T CallStatic<T>(string methodName, params object[] args)
		{
			return As<T>(InvokeStatic(methodName, args));
		}

		public T GetStatic<T>(string fieldName)
		{
			Record(fieldName, null);
			JavaClassStandIn javaClass = JavaStandIns.Find(m_className);
			return As<T>(javaClass != null ? javaClass.GetStatic(fieldName) : null);
		}

		private object Invoke(string methodName, object[] args)
		{
			Record(methodName, args ?? new object[0]);
			return m_instance != null ? m_instance.Call(methodName, args ?? new object[0]) : null;
		}

		private object InvokeStatic(string methodName, object[] args)
		{
			Record(methodName, args ?? new object[0]);
			JavaClassStandIn javaClass = JavaStandIns.Find(m_className);
			return javaClass != null ? javaClass.CallStatic(methodName, args ?? new object[0]) : null;
		}

		private void Record(string member, object[] args)
		{
			string arguments = args == null ? string.Empty : string.Join(", ", args.Select(a => a == null ? "null" : a.ToString()));
			s_recordedCalls.Add(m_className + "." + member + (args == null ? string.Empty : "(" + arguments + ")"));
		}

		private static T As<T>(object value)
		{
			return value is T ? (T)value : default(T);
		}

		public override string ToString()
		{
			return m_className;
		}
	}
}
