// Stand-in for the Java classes java.lang.Runtime and android.os.Debug (device stand-in): the memory figures a
// device reports, read from this process: the Java heap is the managed heap, the native heap what the process uses
// besides it.
using System;

namespace UnityEngine
{
	internal class JavaRuntimeStandIn : JavaClassStandIn
	{
		private class Runtime : JavaObjectStandIn
		{
			public override object Call(string methodName, object[] args)
			{
				long total = Math.Max(GC.GetGCMemoryInfo().HeapSizeBytes, GC.GetTotalMemory(false));
				switch (methodName)
				{
					case "totalMemory":
						return total;
					case "freeMemory":
						return total - GC.GetTotalMemory(false);
				}
				return null;
			}
		}

		public override JavaObjectStandIn New(object[] args)
		{
			return new Runtime();
		}

		public override object CallStatic(string methodName, object[] args)
		{
			return methodName == "getRuntime" ? new AndroidJavaObject("java.lang.Runtime") : null;
		}
	}

	internal class JavaDebugStandIn : JavaClassStandIn
	{
		public override object CallStatic(string methodName, object[] args)
		{
			if (methodName == "getNativeHeapAllocatedSize")
			{
				return Math.Max(0L, Environment.WorkingSet - GC.GetTotalMemory(false));
			}
			return null;
		}
	}
}
