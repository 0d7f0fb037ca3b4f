// Stand-in for UnityEngine.ParticleSystemRenderer (engine stand-in): the renderer of a ParticleSystem; draws nothing.
namespace UnityEngine
{
	public sealed class ParticleSystemRenderer : Renderer
	{
	}
}
