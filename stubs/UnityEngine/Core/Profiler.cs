// Stand-in for UnityEngine.Profiling.Profiler and its older name UnityEngine.Profiler (engine stand-in): the
// stand-in keeps no native memory, so an object's runtime memory size is 0.
namespace UnityEngine.Profiling
{
	public static class Profiler
	{
		public static int GetRuntimeMemorySize(Object o)
		{
			return 0;
		}
	}
}

namespace UnityEngine
{
	public static class Profiler
	{
		public static int GetRuntimeMemorySize(Object o)
		{
			return Profiling.Profiler.GetRuntimeMemorySize(o);
		}
	}
}
