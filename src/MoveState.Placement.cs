/// <summary>
/// A placement state's listener: gestures go to the placement delegator, which hands them to the
/// active placement controller.
/// </summary>
public partial class MoveState
{
	partial void AddPlacementListener()
	{
		AddListener(PlacementModeDelegator.Instance);
	}
}
