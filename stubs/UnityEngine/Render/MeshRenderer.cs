// Stand-in for UnityEngine.MeshRenderer (engine stand-in): draws (nothing of) the mesh of its MeshFilter.
namespace UnityEngine
{
	public class MeshRenderer : Renderer
	{
	}
}
