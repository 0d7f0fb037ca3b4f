// Stand-in for the Java classes java.lang.Runtime and android.os.Debug (reached through Android's Java bridge,
// device stand-in): the Java heap is this process's managed heap, the native heap the rest of its private memory.
using System;
using System.Diagnostics;

namespace UnityEngine
{
	internal class JavaRuntimeStandIn : JavaClassStandIn
	{
		public override JavaObjectStandIn New(object[] args)
		{
			return new Runtime();
		}

		public override object CallStatic(string methodName, object[] args)
		{
			return methodName == "getRuntime" ? new AndroidJavaObject("java.lang.Runtime") : null;
		}

		private class Runtime : JavaObjectStandIn
		{
			public override object Call(string methodName, object[] args)
			{
				GCMemoryInfo info = GC.GetGCMemoryInfo();
				switch (methodName)
				{
					case "totalMemory": return info.HeapSizeBytes;
					case "freeMemory": return Math.Max(0L, info.HeapSizeBytes - GC.GetTotalMemory(false));
					default: return null;
				}
			}
		}
	}

	internal class JavaDebugStandIn : JavaClassStandIn
	{
		public override object CallStatic(string methodName, object[] args)
		{
			if (methodName != "getNativeHeapAllocatedSize")
			{
				return null;
			}
			using (Process process = Process.GetCurrentProcess())
			{
				return Math.Max(0L, process.PrivateMemorySize64 - GC.GetTotalMemory(false));
			}
		}
	}
}
