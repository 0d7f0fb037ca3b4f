// Stand-in for UnityEngine.Rendering.ReflectionProbeUsage (engine stand-in): how a renderer uses reflection probes.
namespace UnityEngine.Rendering
{
	public enum ReflectionProbeUsage
	{
		Off = 0,
		BlendProbes = 1,
	}
}
