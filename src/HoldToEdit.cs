using UnityEngine;

/// <summary>
/// Holding a finger on the building enters edit mode with it, so that it can be moved, rotated,
/// stored or sold. On a construction sequence, dataScript and constructableBuilding name the
/// building it stands for. Not while visiting.
/// </summary>
public class HoldToEdit : SVTouchBehavior
{
	public ConstructableBuilding constructableBuilding;
	public SVDataScript dataScript;

	public override bool OnTouch(SVGestureEvent gesture)
	{
		if (!(gesture is SVHoldEvent) || SVVisitModeManager.VisitMode || PlacementModeDelegator.Instance == null)
		{
			return false;
		}
		PlacementMode mode = PlacementModeDelegator.Instance.EnterPlacementMode(PlacementMode.EDIT, gameObject, false, false);
		return mode != PlacementMode.NONE;
	}
}
