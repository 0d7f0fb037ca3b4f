// Stand-in for UnityEngine.TextureWrapMode (engine stand-in): how a texture repeats past its edges.
namespace UnityEngine
{
	public enum TextureWrapMode
	{
		Repeat = 0,
	}
}
