// Stand-in for UnityEngine.ParticleSystemSimulationSpace (engine stand-in): the space particles move in.
namespace UnityEngine
{
	public enum ParticleSystemSimulationSpace
	{
		Local = 0,
		World = 1,
	}
}
