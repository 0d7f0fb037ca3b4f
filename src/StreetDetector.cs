using System.Collections;
using System;
using UnityEngine;
using Wellezo.Dravalin.ZLocalization ;
/// <summary>
/// Marks a building that has no road next to it. It shows a warning pick and a tap toaster, and
/// raises the connected and disconnected events.
/// </summary>
[RequireComponent(typeof(SVObstruction))]
public class StreetDetector : SVTouchBehavior, IExpansionCompleteListener
{
	protected const string PICK_DATA_NAME = "streetDetector";

	private static bool _ignoreRoadAdjacency = false;

	private SVObstruction _obstructionComp=null;
	private SVGuitarPick _pick=null;
	private bool _isPolluted = false;
	private PickDisplay _pickDisplay=null;
	private string _buildingName=string.Empty;

	void Start()
	{
		SVDataScript dataScript = this.gameObject.GetComponent<SVDataScript>();
		if (dataScript == null)
		{
			Debug.LogError ("Failed to get SVDataScript component in StreetDetector on Game Object:" + this.gameObject.name+" !");
		}
		else if (dataScript.Data == null)
		{
			Debug.LogError ("Failed to get ProtoData for SVDataScript with PIN:" + dataScript.ProtoInstanceName + " !");
		}
		else
		{
			_buildingName = dataScript.Data.GetItemName();
		}
		_pickDisplay = GetComponent<PickDisplay>();
		// Subscribed here and removed in OnDestroy. A finished move rechecks with initialCheck
		// false, so the events fire only when adjacency actually changes.
		MoveState.ExitMoveState += CheckForAdjacentRoads;

		// If entities are still loading, the first check waits for OnAllEntitiesLoaded. That
		// handler unsubscribes itself after one call.
		if (SVEntityChunkManager.AllEntitiesLoaded)
		{
			//Evaluate curr state
			CheckForAdjacentRoads(true);
		}
		else
		{
			//Un registers self
			SVEntityChunkManager.LoadAddedEntitiesComplete += OnAllEntitiesLoaded;	
		}

		ExpansionCompleteDetector expansionCompleteDetector = this.gameObject.GetComponent<ExpansionCompleteDetector>();
		if (expansionCompleteDetector != null)
		{
			expansionCompleteDetector.RegisterListener(this);
		}

		WorldCellManager.StreetsManagerInitialized += WorldCellManagerInitialized;
	}

	private void WorldCellManagerInitialized()
	{
		//skip it in visit mode because we don't have the street dependencies for this to work in visit mode atm.
		if(!SVVisitModeManager.VisitMode && this.gameObject.activeInHierarchy)
			StartCoroutine(CheckForAdjacentRoadsDelayed());
	}

	void OnDestroy()
	{
		MoveState.ExitMoveState -= CheckForAdjacentRoads;
		SVEntityChunkManager.LoadAddedEntitiesComplete -= OnAllEntitiesLoaded;
		WorldCellManager.StreetsManagerInitialized -= WorldCellManagerInitialized;
		if (this != null && this.gameObject != null)
		{
			ExpansionCompleteDetector expansionCompleteDetector = this.gameObject.GetComponent<ExpansionCompleteDetector>();
			if (expansionCompleteDetector != null)
			{
				expansionCompleteDetector.DeregisterListener(this);
			}
		}
	}

	public void InitInExpansion(bool isExpansionComplete)
	{
		// While the expansion is incomplete the building counts as polluted, and the warning pick
		// stays hidden even without a road.
		_isPolluted = !isExpansionComplete;
	}

	public void InitInUnplayableExpansion() {}

	public void HandleExpansionComplete()
	{
		_isPolluted = false;
		CheckForAdjacentRoads(true);
	}

	public void HandleConstructionComplete()
	{
		CheckForAdjacentRoads(true);
	}

	/// <summary>Fires when all entities have been loaded:</summary>
	private void OnAllEntitiesLoaded()
	{
		// A polluted building skips this first check. HandleExpansionComplete runs the check once
		// the expansion is done.
		if (this.gameObject.activeInHierarchy && !_isPolluted)
		{
			CheckForAdjacentRoads(true);
		}
		SVEntityChunkManager.LoadAddedEntitiesComplete -= OnAllEntitiesLoaded;
	}

	public override bool OnTouch(SVGestureEvent touch)
	{
		// Returns true only for a tap while unconnected. Any other gesture, or a connected
		// building, returns false.
		if ((touch is SVTapEvent) && !IsAdjacentToRoads)
		{
			string dialogDesc = ZLoc.T2("Dialogs", "No_Road_Toaster_Desc");
			if(_buildingName != null)
			{
	            UIPrefabHelper.ShowInfoToaster(_buildingName, dialogDesc, 3f);
			}
			return true;
		}
		return false;
	}

	IEnumerator CheckForAdjacentRoadsDelayed()
	{
		if (null != _pick)
		{
			_pick.gameObject.SetActive(false);
		}
		yield return new WaitForEndOfFrame();

		if (null != _pick)
		{
			_pick.gameObject.SetActive(true);
		}

		if (this.gameObject.activeInHierarchy)
		{
			CheckForAdjacentRoads();
		}
	}

	/// <summary>
	/// This signature is used when checking for adjacent roads after construction.
	/// It is unfortunate that this is binary to the outside world. It needs to be funneled into the 1 arg version
	/// </summary>
	public void CheckForAdjacentRoads()
	{
		CheckForAdjacentRoads(false);
	}

	/// <summary>
	/// This signature is used when checking for adjacent roads after the movement of this building.
	/// </summary>
	public void CheckForAdjacentRoads(MoveState moveState)
	{
		CheckForAdjacentRoads(false);
	}

	private void CheckForAdjacentRoads(bool initialCheck)
	{
		if (_obstructionComp == null && this.gameObject != null)
		{
			_obstructionComp = this.gameObject.GetComponent<SVObstruction>();
		}
		if (_obstructionComp == null)
		{
			return;
		}

		bool isAdjacentToRoads = IgnoreRoadAdjacency || WorldCellManager.Instance.IsObstructionAdjacentToRoad(_obstructionComp, true);
		// initialCheck raises the events even without a change, so listeners learn the starting
		// state.
		if (isAdjacentToRoads != IsAdjacentToRoads || initialCheck)
		{
			IsAdjacentToRoads = isAdjacentToRoads;

			if (IsAdjacentToRoads)
			{
				if (OnRoadConnected != null)
				{
					OnRoadConnected(this);
				}
			}
			else if (OnAllRoadsDisconnected != null)
			{
				OnAllRoadsDisconnected(this);
			}
		}
		// The pick is refreshed on every call, because pollution can change while adjacency stays
		// the same.
		UpdatePick();

		// turn off idle FX for things that do not have road connections.
		if (initialCheck)
		{
			// Idle VFX are set only on the initial check. Later connection changes leave them as
			// they are.
			ProductionBuilding building = GetComponent<ProductionBuilding>();

			if (building != null)
			{
				building.ToggleIdleVfx(!IsAdjacentToRoads);
			}
		}
	}

	private void UpdatePick()
	{
		if (_pickDisplay == null)
		{
			return;
		}

		bool enableState = !IsAdjacentToRoads && !_isPolluted;

		// The pick is spawned once, the first time it must be shown. After that only the
		// ROAD_DISABLED state is toggled.
		if (_pick == null)
		{
			if (enableState)
			{
				_pickDisplay = GetComponent<PickDisplay>();
				PickData pickData = PickDisplayManager.Instance.GetPickDataByName(PICK_DATA_NAME);
				_pick = pickData.SpawnPick(_pickDisplay);
			}
		}

		if (_pickDisplay != null)
		{
			_pickDisplay.SetStateEnabled(BuildingState.ROAD_DISABLED, enableState);
		}
	}

	/// <summary>
	/// Raised when the building becomes connected to a road, or on an initial check while connected
	/// </summary>
	public event Action<StreetDetector> OnRoadConnected=null;

	/// <summary>
	/// Raised when the building becomes disconnected from all roads, or on an initial check while disconnected
	/// </summary>
	public event Action<StreetDetector> OnAllRoadsDisconnected=null;

	/// <summary>
	/// Indicates whether building is adjacent to a road - set by CheckForAdjacentRoads
	/// </summary>
	public bool IsAdjacentToRoads { get; set; }

	/// <summary>
	/// When true, every building counts as connected and WorldCellManager is never queried.
	/// </summary>
	public static bool IgnoreRoadAdjacency { get { return _ignoreRoadAdjacency; } }
}
