// Stand-in for UnityEngine.AnimationCullingType (engine stand-in): when an Animation stops animating off screen.
namespace UnityEngine
{
	public enum AnimationCullingType
	{
		AlwaysAnimate = 0,
		BasedOnRenderers = 1,
	}
}
