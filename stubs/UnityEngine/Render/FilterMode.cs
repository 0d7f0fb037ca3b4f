// Stand-in for UnityEngine.FilterMode (engine stand-in): how a texture is sampled.
namespace UnityEngine
{
	public enum FilterMode
	{
		Point = 0,
		Bilinear = 1,
	}
}
