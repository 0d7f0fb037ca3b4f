// Stand-in for UnityEngine.Rendering.ShadowCastingMode (engine stand-in): whether a renderer casts shadows.
namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode
	{
		Off = 0,
		On = 1,
	}
}
