/// <summary>
/// A building part whose current display state drives its pick animations.
/// </summary>
public interface IStateAnimated
{
	BuildingState GetCurrentAnimationState();
}
