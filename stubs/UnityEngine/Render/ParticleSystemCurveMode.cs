// Stand-in for UnityEngine.ParticleSystemCurveMode (engine stand-in): how a ParticleSystem.MinMaxCurve gives its value.
namespace UnityEngine
{
	public enum ParticleSystemCurveMode
	{
		Constant = 0,
	}
}
