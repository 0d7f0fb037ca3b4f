using UnityEngine;

/// <summary>
/// What entity placement and stampable placement do alike: they take gestures while something is
/// selected or the placement HUD is up, refresh the HUD when a drag ends, ignore taps on other kinds
/// of entity and holds on the board, squish the selected entity when it is tapped, and can let go
/// of the selection to take it off the board.
/// </summary>
public abstract class BoardPlacementController : PlacementControllerBase
{
	protected override bool ShouldRecieveGestures()
	{
		return _selectedEntity != null || _entityHUD != null;
	}

	protected override void HandleDragEnd()
	{
		UpdateUI();
	}

	protected override bool HandleTapOnDifferentKindEntity(GameObject entity, SVDataScript dataScript, Vector3 gesturePosition)
	{
		return false;
	}

	protected override bool HandleHoldOnGameBoard(Vector3 gesturePosition)
	{
		return false;
	}

	/// <summary>Plays the squish animation on the selected entity.</summary>
	protected void SquishSelectedEntity()
	{
		if (_selectedEntityVertAnimator != null)
		{
			_selectedEntityVertAnimator.PlayAnimation(VertexAnimationConstants.Instance.SquishAnimationData, true);
		}
	}

	/// <summary>
	/// Lets go of the selection (it stops pulsing and leaves the controller's object) and returns
	/// the object that owns it (the building of a construction box), the one to take off the
	/// board; the caller updates the HUD.
	/// </summary>
	protected GameObject ReleaseSelection()
	{
		GameObject owner = _selectedEntityOwner != null ? _selectedEntityOwner : _selectedEntity;
		if (_selectedEntityVertAnimator != null)
		{
			_selectedEntityVertAnimator.EndPulsing();
		}
		if (_selectedEntity != null)
		{
			_selectedEntity.transform.parent = transform.parent;
		}
		_selectedEntity = null;
		_selectedEntityOwner = null;
		_selectedEntityDataScript = null;
		_selectedEntityObstruction = null;
		_selectedEntityRotationScript = null;
		_selectedEntityVertAnimator = null;
		_collidersOnSelectedEntity = null;
		return owner;
	}
}
