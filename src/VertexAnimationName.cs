/// <summary>
/// The vertex animations VertexAnimator plays.
/// </summary>
public enum VertexAnimationName
{
	SQUISH,
	SKEW,
	ROTATE,
	DROP
}
