using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Lays roads and other stampable entities. Entered without an entity, or with a new one bought
/// from the market (which stays where it is dragged and is paid for on confirm), each tap on free
/// ground stamps the default road there (paying its market cost) and each tap on a stamped road of
/// this session takes it up again (refunding it); confirm keeps what was laid, cancel takes it all
/// up and refunds it. Entered with an entity already on the board, that entity is moved and put
/// down as in entity placement. A forced position (guided placement) restricts stamping to that
/// one cell.
/// </summary>
public class StampablePlacementController : BoardPlacementController
{
	public delegate void NewRoadPlacedHandler();

	/// <summary>A road was stamped.</summary>
	public static event NewRoadPlacedHandler NewRoadPlaced;

	/// <summary>The layers stamped entities are put on.</summary>
	public static int StampableMask
	{
		get { return 1 << LayerMask.NameToLayer("Entities"); }
	}

	/// <summary>Roads stamped since placement started, with what was paid for each.</summary>
	private readonly List<KeyValuePair<GameObject, ProtoItemAmount[]>> _stampedThisSession = new List<KeyValuePair<GameObject, ProtoItemAmount[]>>();
	private Vector3? _forcedStampPosition;
	private bool _stampBesideSelection;
	private bool _cancelEnabled = true;

	public override GameObject EnterPlacementMode(GameObject newSelectedEntity, GameObject placementHud, bool isNew, PlacementMode currentPlacementMode, bool enterEditModeFromGameboard)
	{
		_stampedThisSession.Clear();
		_forcedStampPosition = null;
		_stampBesideSelection = isNew && newSelectedEntity != null;
		return base.EnterPlacementMode(newSelectedEntity, placementHud, isNew, currentPlacementMode, enterEditModeFromGameboard);
	}

	#region Gestures

	protected override void HandleDragIntoNewCell(Vector3 oldPosition)
	{
		if (_selectedEntity != null)
		{
			SVEngineNotifications.RaiseEntityMoveIntoNewCell(_selectedEntityOwner, oldPosition);
		}
	}

	/// <summary>
	/// A tap on ground stamps a road, or takes up one stamped this session; with a selection that
	/// was already on the board the entity moves to the tapped cell instead.
	/// </summary>
	protected override bool HandleTapOnGameBoard(Vector3 gesturePosition)
	{
		if (!_tapOnGameboardEnabled)
		{
			return false;
		}
		Vector3 ground = SVTouchManager.GroundPositionFromScreenAndColliders(gesturePosition, Heightmap.Current.GroundColliders);
		if (_selectedEntity != null && !_stampBesideSelection)
		{
			MoveToNewPosition(ground);
			UpdateUI();
			return true;
		}
		GameObject stamped = FindStampedAt(ground);
		if (stamped != null)
		{
			Unstamp(stamped);
			return true;
		}
		return Stamp(gesturePosition, ground);
	}

	protected override bool HandleTapOnEntity(GameObject entity, Vector3 gesturePosition)
	{
		if (_selectedEntity != null && entity == _selectedEntity)
		{
			SquishSelectedEntity();
			return true;
		}
		foreach (KeyValuePair<GameObject, ProtoItemAmount[]> entry in _stampedThisSession)
		{
			if (entry.Key == entity)
			{
				Unstamp(entity);
				return true;
			}
		}
		return false;
	}

	#endregion

	#region Stamping

	private bool Stamp(Vector3 gesturePosition, Vector3 ground)
	{
		if (_forcedStampPosition.HasValue)
		{
			Vector3 forced = SVObstruction.GetSnappedPositionForPositionAndSize(_forcedStampPosition.Value, 1, 1, false);
			Vector3 tapped = SVObstruction.GetSnappedPositionForPositionAndSize(ground, 1, 1, false);
			if (forced.x != tapped.x || forced.z != tapped.z)
			{
				return false;
			}
		}
		if (_defaultRoadPrefab == null)
		{
			return false;
		}
		ProtoItemAmount[] costs = GetCosts(_defaultRoadPrefab);
		bool free = CitySimulationManager.Instance != null && CitySimulationManager.Instance.freeMarketPurchases;
		if (!free && costs != null && !InventoryHelper.CheckItems(costs))
		{
			InventoryHelper.OutOfResources(costs, true, "Stamp Road", delegate(int hcSpent, List<ProtoItemAmount> missingItems) { });
			return true;
		}
		GameObject road = CreateDefaultRoadAtGesturePosition(gesturePosition);
		if (road == null)
		{
			SVSoundManager.Instance.PlaySoundEvent("sndError", null, 0f);
			return true;
		}
		if (!free && costs != null)
		{
			InventoryHelper.RemoveItems(costs, "Stamp Road", HudResourceUpdateActionType.Instant, string.Empty, road);
		}
		SVObstruction obstruction = road.GetComponent<SVObstruction>();
		if (obstruction != null)
		{
			obstruction.Add();
		}
		SVEntitiesManager.Instance.MoveEntity(road);
		_stampedThisSession.Add(new KeyValuePair<GameObject, ProtoItemAmount[]>(road, free ? null : costs));
		SVSoundManager.Instance.PlaySoundEvent("sndBuildingBoxBounce", road, 0f);
		if (NewRoadPlaced != null)
		{
			NewRoadPlaced();
		}
		return true;
	}

	private static ProtoItemAmount[] GetCosts(GameObject prefab)
	{
		SVDataScript dataScript = prefab.GetComponent<SVDataScript>();
		IProtoMarketInfo marketInfo = dataScript != null ? dataScript.Data as IProtoMarketInfo : null;
		return marketInfo != null && marketInfo.marketInvestment != null ? marketInfo.marketInvestment.costs : null;
	}

	private GameObject FindStampedAt(Vector3 ground)
	{
		Vector3 cell = SVObstruction.GetSnappedPositionForPositionAndSize(ground, 1, 1, false);
		foreach (KeyValuePair<GameObject, ProtoItemAmount[]> entry in _stampedThisSession)
		{
			if (entry.Key == null)
			{
				continue;
			}
			Vector3 position = entry.Key.transform.position;
			if (Mathf.Abs(position.x - cell.x) < 0.01f && Mathf.Abs(position.z - cell.z) < 0.01f)
			{
				return entry.Key;
			}
		}
		return null;
	}

	/// <summary>
	/// Takes up a road stamped this session and refunds what it cost.
	/// </summary>
	private void Unstamp(GameObject road)
	{
		for (int i = 0; i < _stampedThisSession.Count; i++)
		{
			if (_stampedThisSession[i].Key != road)
			{
				continue;
			}
			ProtoItemAmount[] paid = _stampedThisSession[i].Value;
			_stampedThisSession.RemoveAt(i);
			SVEngineNotifications.RaiseDeletingStreetTile(road);
			SVObstruction obstruction = road.GetComponent<SVObstruction>();
			if (obstruction != null)
			{
				obstruction.Remove();
			}
			Destroy(road);
			if (paid != null)
			{
				InventoryHelper.AddItems(paid, "Unstamp Road", HudResourceUpdateActionType.Instant, string.Empty, null);
			}
			return;
		}
	}

	#endregion

	#region Placement

	/// <summary>
	/// Cancel takes up every road of this session (refunded) before placement ends.
	/// </summary>
	public override void PlacementDone(bool confirm)
	{
		if (!CanExitPlacementMode(confirm))
		{
			return;
		}
		if (!confirm)
		{
			List<GameObject> roads = new List<GameObject>();
			foreach (KeyValuePair<GameObject, ProtoItemAmount[]> entry in _stampedThisSession)
			{
				roads.Add(entry.Key);
			}
			foreach (GameObject road in roads)
			{
				if (road != null)
				{
					Unstamp(road);
				}
			}
		}
		_stampedThisSession.Clear();
		base.PlacementDone(confirm);
	}

	protected override void UpdatePlacementHUDForNullSelection(bool disableSell)
	{
		_entityPlacementHudComp.EnableButton(_entityPlacementHudComp.RotateButton, false, true);
		_entityPlacementHudComp.ShowButton(_entityPlacementHudComp.RotateButton, false);
		_entityPlacementHudComp.EnableButton(_entityPlacementHudComp.StorageButton, false, true);
		_entityPlacementHudComp.ShowButton(_entityPlacementHudComp.StorageButton, false);
		_entityPlacementHudComp.EnableButton(_entityPlacementHudComp.SellButton, !disableSell, true);
		_entityPlacementHudComp.EnableButton(_entityPlacementHudComp.ConfirmButton, true, true);
		_entityPlacementHudComp.EnableButton(_entityPlacementHudComp.CancelButton, _cancelEnabled, true);
	}

	protected override void OnExitPlacementMode()
	{
		_forcedStampPosition = null;
		_cancelEnabled = true;
		if (PlacementModeDelegator.Instance != null)
		{
			PlacementModeDelegator.Instance.LeavePlacementMode(_currentPlacementMode);
		}
	}

	/// <summary>
	/// Sell: the selected entity leaves the city; without one, the last road stamped is taken up.
	/// </summary>
	public override void Delete()
	{
		if (_selectedEntity == null)
		{
			if (_stampedThisSession.Count > 0)
			{
				Unstamp(_stampedThisSession[_stampedThisSession.Count - 1].Key);
			}
			return;
		}
		GameObject owner = ReleaseSelection();
		UpdateUI();
		SVEngineNotifications.RaiseDeletingStreetTile(owner);
		SVEngineNotifications.RaisePlacementDone(owner, false);
		Destroy(owner);
		base.PlacementDone(false);
	}

	/// <summary>
	/// With a selection, as the base. Without one, the forced position is the only cell where a
	/// tap stamps; null lifts the restriction.
	/// </summary>
	public override void SetForcedPlacementPosition(Vector3? forcedPosition, bool autoMove)
	{
		if (_selectedEntity != null)
		{
			base.SetForcedPlacementPosition(forcedPosition, autoMove);
			return;
		}
		_forcedStampPosition = forcedPosition;
		if (_footprintObject != null)
		{
			_footprintObject.forcedPlacementPosition = null;
		}
	}

	/// <summary>
	/// Without a selection: true leaves only confirm (returned), false only cancel and sell
	/// (sell returned), null all buttons.
	/// </summary>
	public override GameObject SetForcedPlacementDone(bool? confirm)
	{
		if (_selectedEntity != null)
		{
			return base.SetForcedPlacementDone(confirm);
		}
		if (_entityPlacementHudComp == null)
		{
			return null;
		}
		PlacementHUD hud = _entityPlacementHudComp;
		if (confirm == null)
		{
			hud.EnableButton(hud.ConfirmButton, true, false);
			hud.EnableButton(hud.CancelButton, _cancelEnabled, false);
			hud.EnableButton(hud.SellButton, true, false);
			return null;
		}
		hud.EnableButton(hud.ConfirmButton, confirm.Value, false);
		hud.EnableButton(hud.CancelButton, !confirm.Value, false);
		hud.EnableButton(hud.SellButton, !confirm.Value, false);
		return confirm.Value ? hud.ConfirmButton.gameObject : hud.SellButton.gameObject;
	}

	public override void SetCancelEnabled(bool cancelEnabled)
	{
		_cancelEnabled = cancelEnabled;
		if (_entityPlacementHudComp != null)
		{
			_entityPlacementHudComp.EnableButton(_entityPlacementHudComp.CancelButton, cancelEnabled, true);
		}
	}

	#endregion
}
