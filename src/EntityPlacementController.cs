using UnityEngine;

/// <summary>
/// Places one building at a time: a new one bought in the market (MARKET_PLACEMENT), one already
/// in the city being moved (EDIT), or one picked while visiting (VISIT/PICK). The entity follows
/// the finger cell by cell; confirm puts it down where its footprint is free, cancel puts a moved
/// one back and takes a bought one away. A moved building can be rotated, stored (building
/// storage) or sold from the placement HUD.
/// </summary>
public class EntityPlacementController : BoardPlacementController
{
	public delegate void PlacementStorageHandler(GameObject storedEntity);

	/// <summary>
	/// A building is about to go to building storage from placement; raised while it still
	/// stands on the board.
	/// </summary>
	public static event PlacementStorageHandler PlacementStorageStarted;

	private bool _rotateEnabled = true;
	private bool _storageEnabled = true;

	#region Gestures

	protected override void HandleDragIntoNewCell(Vector3 oldPosition)
	{
		if (_selectedEntityOwner != null)
		{
			SVEngineNotifications.RaiseEntityMoveIntoNewCell(_selectedEntityOwner, oldPosition);
		}
	}

	/// <summary>
	/// A tap on open ground: a moved building is put down (where it stands when that is free,
	/// back where it was otherwise); a bought one moves to the tapped cell and waits for confirm.
	/// </summary>
	protected override bool HandleTapOnGameBoard(Vector3 gesturePosition)
	{
		if (!_tapOnGameboardEnabled || _selectedEntity == null)
		{
			return false;
		}
		if (_currentPlacementMode == PlacementMode.MARKET_PLACEMENT)
		{
			Vector3 ground = SVTouchManager.GroundPositionFromScreenAndColliders(gesturePosition, Heightmap.Current.GroundColliders);
			MoveToNewPosition(ground);
			UpdateUI();
			return true;
		}
		PlacementDone(!_footprintObject.IsObstructed);
		return true;
	}

	/// <summary>
	/// A tap on the selected entity squishes it. In edit mode a tap on another building puts the
	/// current one down (when its spot is free) and takes up the tapped one.
	/// </summary>
	protected override bool HandleTapOnEntity(GameObject entity, Vector3 gesturePosition)
	{
		if (_selectedEntity == null)
		{
			return false;
		}
		if (entity == _selectedEntity || entity == _selectedEntityOwner)
		{
			SquishSelectedEntity();
			return true;
		}
		if (!_selectOtherEntityEnabled || _currentPlacementMode != PlacementMode.EDIT)
		{
			return false;
		}
		if (!_footprintObject.IsObstructed)
		{
			SVEntitiesManager.Instance.MoveEntity(_selectedEntityOwner);
		}
		// SelectEntity puts a blocked entity back where it was before taking the new one.
		SelectEntity(entity, false);
		return true;
	}

	#endregion

	#region Placement

	/// <summary>
	/// A bought building cannot be put down on a blocked spot, and cancelling takes it away; the
	/// rest is the base's.
	/// </summary>
	public override void PlacementDone(bool confirm)
	{
		if (_currentPlacementMode == PlacementMode.MARKET_PLACEMENT && _selectedEntity != null)
		{
			if (confirm && _footprintObject != null && _footprintObject.IsObstructed)
			{
				SVSoundManager.Instance.PlaySoundEvent("sndError", null, 0f);
				return;
			}
			if (!confirm)
			{
				if (CanExitPlacementMode(false))
				{
					RemoveSelectedEntityAndExit(null);
				}
				return;
			}
		}
		base.PlacementDone(confirm);
	}

	protected override void UpdatePlacementHUDForNullSelection(bool disableSell)
	{
		_entityPlacementHudComp.EnableButton(_entityPlacementHudComp.RotateButton, false, true);
		_entityPlacementHudComp.EnableButton(_entityPlacementHudComp.StorageButton, false, true);
		_entityPlacementHudComp.EnableButton(_entityPlacementHudComp.SellButton, !disableSell, true);
		_entityPlacementHudComp.EnableButton(_entityPlacementHudComp.ConfirmButton, true, true);
	}

	protected override void OnExitPlacementMode()
	{
		if (PlacementModeDelegator.Instance != null)
		{
			PlacementModeDelegator.Instance.LeavePlacementMode(_currentPlacementMode);
		}
		_rotateEnabled = true;
		_storageEnabled = true;
	}

	public override bool CanRotate()
	{
		return _rotateEnabled && _selectedEntityRotationScript != null
			&& (_selectedEntityRotationScript.CanBeMirrored || _selectedEntityRotationScript.CanBeRotatedBy90DegreeIncrements);
	}

	/// <summary>
	/// Only a building already in the city (edit mode) goes to storage, when storage has room
	/// and the building allows it.
	/// </summary>
	public override bool CanStore()
	{
		return _storageEnabled && _currentPlacementMode == PlacementMode.EDIT && _selectedEntityOwner != null
			&& BuildingStorageManager.Instance != null
			&& !BuildingStorageManager.Instance.BuildingStorageFull
			&& BuildingStorageManager.Instance.IsBuildingStorable(_selectedEntityOwner);
	}

	public override void Store()
	{
		if (!CanStore())
		{
			return;
		}
		GameObject building = _selectedEntityOwner;
		if (PlacementStorageStarted != null)
		{
			PlacementStorageStarted(building);
		}
		RemoveSelectedEntityAndExit(delegate(GameObject owner)
		{
			BuildingStorageManager.Instance.StoreBuilding(owner);
		});
	}

	/// <summary>
	/// Sell: the building leaves the city (a bought one is simply not bought).
	/// </summary>
	public override void Delete()
	{
		if (_selectedEntity == null)
		{
			return;
		}
		RemoveSelectedEntityAndExit(null);
	}

	/// <summary>
	/// Takes the selected building off the board and leaves placement. remover disposes of it
	/// (destroyed when null). Its footprint stays free: it was lifted on selection.
	/// </summary>
	private void RemoveSelectedEntityAndExit(System.Action<GameObject> remover)
	{
		GameObject owner = ReleaseSelection();
		if (_footprintObject != null)
		{
			_footprintObject.forcedPlacementPosition = null;
		}
		UpdateUI();

		SVEngineNotifications.RaisePlacementDone(owner, false);
		if (owner != null)
		{
			if (remover != null)
			{
				remover(owner);
			}
			else
			{
				Destroy(owner);
			}
		}
		// Nothing is selected any more, so the base only tears down the HUD and camera mode and
		// leaves placement.
		base.PlacementDone(false);
	}

	#endregion

	#region Button toggles

	public override void SetCancelEnabled(bool cancelEnabled)
	{
		if (_entityPlacementHudComp != null)
		{
			_entityPlacementHudComp.EnableButton(_entityPlacementHudComp.CancelButton, cancelEnabled, true);
		}
	}

	public override void SetRotateEnabled(bool rotateEnabled)
	{
		_rotateEnabled = rotateEnabled;
		if (_entityPlacementHudComp != null)
		{
			_entityPlacementHudComp.EnableButton(_entityPlacementHudComp.RotateButton, CanRotate(), true);
		}
	}

	public override void SetStorageEnabled(bool storeEnabled)
	{
		_storageEnabled = storeEnabled;
		if (_entityPlacementHudComp != null)
		{
			_entityPlacementHudComp.EnableButton(_entityPlacementHudComp.StorageButton, CanStore(), true);
		}
	}

	#endregion
}
