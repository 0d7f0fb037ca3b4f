/// <summary>
/// How one play of a vertex animation runs: mirrored (inverted), backwards, held on its last
/// frame, or blocking other animations until it ends. VertexAnimationData.PrepAnimationParams
/// copies the caller's choice and adds the size of the object it plays on.
/// </summary>
public class VertexAnimationDataParams
{
	public bool invertAnimation;
	public bool reverseAnimation;
	public bool holdOnLastFrame;
	public bool blockOtherAnimations;

	/// <summary>The widest and tallest renderer of the animated object, in world units.</summary>
	public float maxWidth;
	public float maxHeight;

	public VertexAnimationDataParams Clone()
	{
		return (VertexAnimationDataParams)MemberwiseClone();
	}
}
