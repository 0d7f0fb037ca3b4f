/*
 * Models one city project from creation or load through a state machine of NotStarted, InProgress,
 * CompleteConfirmation, Complete and Dismissed, driven by player clicks and timers. The factory
 * methods build a fresh project from a ProtoCityProject and ask CityProjectsManager for costs and
 * rewards. LoadCityProject rebuilds one from a saved dictionary and waits until entity chunks
 * finish loading before activating it. Activate spawns a peep (timed projects only) and a guitar
 * pick whose prefab depends on state, and clicks on that pick return through PickClickHandler to
 * the dialog or the owner's finish callback. Static events announce lifecycle changes to any
 * listener, while the three per-instance callbacks let the owner start, delete or finish the
 * project.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;

public class CityProject
{
	public delegate void CityProjectAction(CityProject project);
	public delegate void SpecialistDeletedHandler(string specialistId, int amount);
	public delegate void CityProjectSocialHelpHandler(string projectId, bool requestHelp, ProtoItemAmount[] cost);
	public delegate void CityProjectResourcesPurchasedHandler(int hcSpent, List<ProtoItemAmount> resourcesBought, CityProject cityProject);
	public delegate void CityProjectDismissRushedHandler(int hcSpent, CityProject cityProject);
	
	public enum CityProjectState
	{
		/// <summary>
		/// Save stores a state as its int value under STATE_KEY, so reordering these members
		/// changes what existing saves load as.
		/// </summary>
		NotStarted,
		InProgress,
		Complete,
		Dismissed,
		CompleteConfirmation,
		// Names other callers use for a project that has not been started.
		Available = NotStarted,
		Initial = NotStarted,
		Idle = NotStarted,
		Incomplete = NotStarted
	}
	
	/// <summary>
	/// These events are static, so one subscription hears every project. The Raise helpers check
	/// for null before invoking, so raising with no subscribers does nothing.
	/// </summary>
	public static event CityProjectAction CityProjectStarted;
	public static event CityProjectAction CityProjectFinished;
	public static event CityProjectAction CityProjectCompleteConfirmation;
	public static event CityProjectAction CityProjectDismissed;
	public static event CityProjectAction CityProjectPickClicked;
	public static event CityProjectAction CityProjectSurfaced;
	public static event SpecialistDeletedHandler SpecialistDeleted;
	public static event CityProjectSocialHelpHandler CityProjectSocialAction;
	public static event CityProjectResourcesPurchasedHandler CityProjectResourcesPurchased;
	public static event CityProjectDismissRushedHandler CityProjectDismissRushed;
	
	/// <summary>
	/// Short keys shared by Save and InitializeFromDictionary; renaming one orphans that value in
	/// existing saves. COSTS_KEY and REWARDS_KEY hold lists of serialized ProtoItemAmount strings,
	/// and the two world-cell keys hold parallel X and Z lists.
	/// </summary>
	private const string DATA_ID_KEY = "i";
	private const string PROJECT_TYPE = "pt";
	private const string FINISH_TIME_KEY = "f";
	private const string COSTS_KEY = "ca";
	private const string REWARDS_KEY = "re";
	private const string TARGET_BUILDING_KEY = "t";
	private const string TARGET_WORLD_CELLS_X_KEY = "wx";
	private const string TARGET_WORLD_CELLS_Z_KEY = "wz";
	private const string PEEP_PROTO_KEY = "p";
	private const string SELF_DESTRUCT_TIME_KEY = "sd";
	private const string STATE_KEY = "st";
	private const string DISMISS_TIME_KEY = "dis";
	private const string COMPLETION_TIME_KEY = "com";
	private const string TOTAL_M = "tm";
	private const string USED_AMBITIOUS_PEEP = "uap";
	
	/// <summary>
	/// Per-instance callbacks supplied at creation or load; they are fired through RaiseEvent, so a
	/// null callback is simply skipped.
	/// </summary>
	private CityProjectAction _startProjectCallback;
	private CityProjectAction _deleteProjectCallback;
	private CityProjectAction _finishProjectCallback;
	/// <summary>
	/// World position of the in-progress animation, set by StartAnimation from the target cells.
	/// </summary>
	public Vector3 _animationOrigin;
	public bool CollectionFlowStarted;
	
	//stats
	public float TotalM { get; set;}
	/// <summary>
	/// Cache for GetCostsStatsString. It is built on the first call and not reset in this class, so
	/// later edits to Costs are not reflected.
	/// </summary>
	private string _costsString;
	/// <summary>
	/// Joins the item ids of Costs with commas and no trailing separator; for example, costs of
	/// Wood then Stone give "Wood,Stone", and an empty list gives an empty string.
	/// </summary>
	public string GetCostsStatsString()
	{
		if(_costsString == null)
		{
			ProtoItemAmount amount = null;
			StringBuilder sb = new StringBuilder();
			for(int i=0, count=Costs.Count; i<count; i++)
			{
				amount = Costs[i];
				sb.Append(amount.item);
				if(i != Costs.Count - 1)
				{
					sb.Append(",");
				}
			}
			_costsString = sb.ToString();
		}
		return _costsString;
	}
	
	public string PlayerId { get; private set; }
	public GameObject TargetBuilding { get; private set; }
	
	/// <summary>
	/// Peep prototype id. It starts empty and is filled by the override, by loading, or by
	/// CreatePeepAndPick, which overwrites it with the spawned peep's data id so Save records the
	/// peep actually shown.
	/// </summary>
	private string _protoPeepID = string.Empty;
	public string GetProtoPeepId()
	{
		return _protoPeepID;
	}
	public void SetPeepIdOverride(string peepId)
	{
		_protoPeepID = peepId;
	}
	
	
	//value cannot be obtained if MyPeep is not set, thus the override.
	private Vector3? _peepPositionOverride;
	/// <summary>
	/// Reads the live peep transform, so MyPeep must be non-null when this is called.
	/// </summary>
	public Vector3 GetPeepPosition()
	{
		return MyPeep.transform.position;
	}
	/// <summary>
	/// Used by CreatePeepAndPick for timed projects. When set, the peep is placed here and the cell
	/// under it is reserved, instead of asking the manager for a free cell.
	/// </summary>
	public void SetPeepPositionOverride(Vector3 pos)
	{
		_peepPositionOverride = pos;
	}
	
	public List<WorldCell> TargetWorldCells { get; private set; }
	public GameObject MyPeep { get; private set; }
	/// <summary>
	/// Cell reserved for the peep. CleanupPeepAndPick unreserves it when the peep is destroyed.
	/// </summary>
	public WorldCell? MyPeepWorldCell { get; set; }
	private CityProjectAnimation InProgressAnimation { get; set; }
	public ProtoCityProject Data { get; private set; }
	public List<ProtoItemAmount> Costs {get; set;}
	public List<ProtoItemAmount> VariableCosts { get; set; }
	public List<ProtoItemAmount> Rewards { get; set; }
	public CityProjectState State { get; private set; }
	public CityProjectType Type { get; private set; }
	public bool IsActive { get; private set; }
	/// <summary>
	/// SelfDestructTime, DismissTime and CompletionTime are absolute times on the SVTime clock. A
	/// value of 0 means unset, which the SecondsTil methods report as -1.
	/// </summary>
	public long SelfDestructTime { get; private set; }
	public long DismissTime { get; private set; }
	public long CompletionTime { get; private set; }
	public float OriginalZoom {get; set;}
	public bool IsDebug { get; private set; }
	
	//ambitious
	public bool IsAmbitious { get; set; }
	
	/// <summary>
	/// The pick currently shown. CreatePeepAndPick cleans up an existing one before
	/// CreateUnstartedPick replaces it, and the other Create*Pick methods call DestroyPick first.
	/// </summary>
	public CityProjectPick _pickInstance { get; private set; }
	
	// // // // // // // // // // // // // // // // // // // // // // // // // 
	// CREATION
	// // // // // // // // // // // // // // // // // // // // // // // // // 
	public static CityProject CreateNormalCityProject(ProtoCityProject data, GameObject targetBuilding, List<WorldCell> targetWorldCells, CityProjectAction startProjectCallback, CityProjectAction deleteProjectCallback, CityProjectAction finishProjectCallback)
	{
		// The four factories differ only in the CityProjectType they pass. The constructor builds
		// the cost lists, runs the manager's cost and reward calculations and, for Timed only,
		// sets a self-destruct time.
		return new CityProject(CityProjectType.Normal, data, targetBuilding, targetWorldCells, startProjectCallback, deleteProjectCallback, finishProjectCallback);
	}
	
	/// <summary>
	/// Pushback projects lock their target building's PushbackEventTarget to this project's click
	/// handler during construction (see SetTargetBuilding); Cleanup releases it.
	/// </summary>
	public static CityProject CreatePushbackCityProject(ProtoCityProject data, GameObject targetBuilding, List<WorldCell> targetWorldCells, CityProjectAction startProjectCallback, CityProjectAction deleteProjectCallback, CityProjectAction finishProjectCallback)
	{
		CityProject project = new CityProject(CityProjectType.Pushback, data, targetBuilding, targetWorldCells, startProjectCallback, deleteProjectCallback, finishProjectCallback);
		return project;
	}
	
	/// <summary>
	/// Timed projects get SelfDestructTime = now + TIMED_EVENT_DURATION; the other types keep 0.
	/// </summary>
	public static CityProject CreateTimedCityProject(ProtoCityProject data, GameObject targetBuilding, List<WorldCell> targetWorldCells, CityProjectAction startProjectCallback, CityProjectAction deleteProjectCallback, CityProjectAction finishProjectCallback)
	{
		return new CityProject(CityProjectType.Timed, data, targetBuilding, targetWorldCells, startProjectCallback, deleteProjectCallback, finishProjectCallback);
	}

	/// <summary>
	/// Drainer projects anchor their unstarted pick to the bus stop, and on start they use
	/// DRAINER_EVENT_COMPLETION_TIME instead of the normal duration.
	/// </summary>
	public static CityProject CreateDrainerCityProject(ProtoCityProject data, GameObject targetBuilding, List<WorldCell> targetWorldCells, CityProjectAction startProjectCallback, CityProjectAction deleteProjectCallback, CityProjectAction finishProjectCallback)
	{
		return new CityProject(CityProjectType.Drainer, data, targetBuilding, targetWorldCells, startProjectCallback, deleteProjectCallback, finishProjectCallback);
	}
	
	/// <summary>
	/// Returns null when the saved prototype id no longer resolves to a ProtoCityProject. Otherwise
	/// it subscribes to LoadAddedEntitiesComplete so the target building can be looked up again,
	/// and the project activated, once entities exist. The handler unsubscribes itself on its first
	/// call.
	/// </summary>
	public static CityProject LoadCityProject(Dictionary<string, object> membersAndValues, CityProjectAction startProjectCallback, CityProjectAction deleteProjectCallback, CityProjectAction finishProjectCallback)
	{
		CityProject project = new CityProject(membersAndValues, startProjectCallback, deleteProjectCallback, finishProjectCallback);
		if (null == project.Data)
		{
			return null;
		}
		
		SVEntityChunkManager.LoadAddedEntitiesComplete += project.HandleLoadAddedEntitiesComplete;
		return project;
	}
	
	/// <summary>
	/// Parameterless constructor; only State and Type are set, and lists and callbacks stay null.
	/// </summary>
	private CityProject()
	{
		State = CityProjectState.NotStarted;
		Type = CityProjectType.Normal;
	}
	
	/// <summary>
	/// Builds Costs and VariableCosts as new ProtoItemAmount objects from the prototype lists; a
	/// null prototype list gives an empty list. Rewards is not assigned directly in this
	/// constructor and is left to CalculateRewards.
	/// </summary>
	private CityProject(CityProjectType type, ProtoCityProject data, GameObject targetBuilding, List<WorldCell> targetWorldCells, CityProjectAction startProjectCallback, CityProjectAction deleteProjectCallback, CityProjectAction finishProjectCallback)
	{
		Data = data;
		State = CityProjectState.NotStarted;
		Type = type;
		IsActive = false;
		Costs = new List<ProtoItemAmount>();
		if(data.projectDefiniteCosts != null)
		{
			foreach (ProtoItemAmount item in data.projectDefiniteCosts)
			{
				Costs.Add(new ProtoItemAmount(item));
			}
		}
		
		VariableCosts = new List<ProtoItemAmount>();
		if(data.projectVariableCosts != null)
		{
			foreach (ProtoItemAmount item in data.projectVariableCosts)
			{
				VariableCosts.Add(new ProtoItemAmount(item));
			}
		}

		// Reset before the manager calculations, which receive this instance along with its
		// freshly built cost lists.
		TotalM = 0f;
		CityProjectsManager.Instance.CalculateCosts(this);


		CityProjectsManager.Instance.CalculateRewards(this);
	
		// Runs after Type is set because SetTargetBuilding reads Type to decide whether to take
		// the pushback lock.
		SetTargetBuilding(targetBuilding);
		// IsActive is still false at this point, so SetTargetWorldCells only stores the list and
		// spawns nothing.
		SetTargetWorldCells(targetWorldCells);
		_startProjectCallback = startProjectCallback;
		_deleteProjectCallback = deleteProjectCallback;
		_finishProjectCallback = finishProjectCallback;
		
		SelfDestructTime = (Type == CityProjectType.Timed) ? SVTime.CurrentTime + CityProjectsManager.TIMED_EVENT_DURATION : 0;
	}
	
	/// <summary>
	/// Loading constructor. IsActive is set to false first so that SetTargetWorldCells, called
	/// during InitializeFromDictionary, does not spawn a peep or pick. The callbacks are assigned
	/// after loading.
	/// </summary>
	private CityProject(Dictionary<string, object> membersAndValues, CityProjectAction startProjectCallback, CityProjectAction deleteProjectCallback, CityProjectAction finishProjectCallback)
	{
		IsActive = false;
		InitializeFromDictionary(membersAndValues);
		
		_startProjectCallback = startProjectCallback;
		_deleteProjectCallback = deleteProjectCallback;
		_finishProjectCallback = finishProjectCallback;
	}
	
	/// <summary>
	/// Returns the seconds left until SelfDestructTime, or -1 when none is set. The value goes
	/// negative once the time has passed; for example, SelfDestructTime 1000 at current time 1030
	/// gives -30.
	/// </summary>
	public long SecondsTilSelfDestruct()
	{
		if (SelfDestructTime > 0)
        {
            return SelfDestructTime - SVTime.CurrentTime;
        }
 
        return -1;
	}
	
	/// <summary>
	/// Same pattern for DismissTime, which SetProjectDismissed sets and GetRushDismissCost prices.
	/// </summary>
	public long SecondsTilDismissed()
	{
		if (DismissTime > 0)
        {
            return DismissTime - SVTime.CurrentTime;
        }
 
        return -1;
	}
	
	/// <summary>
	/// Same pattern for CompletionTime, which StartProjectClickHandler stamps when the project is
	/// started.
	/// </summary>
	public long SecondsTilCompleted()
	{
		if (CompletionTime > 0)
        {
            return CompletionTime - SVTime.CurrentTime;
        }
 
        return -1;
	}

	/// <summary>
	/// Each Raise helper invokes its static event only when it has subscribers.
	/// </summary>
	private static void RaiseCityProjectStarted(CityProject project)
	{
		if (CityProjectStarted != null)
			CityProjectStarted(project);
	}
	
	private static void RaiseCityProjectCompleteConfirmation(CityProject project)
	{
		if (CityProjectCompleteConfirmation != null)
			CityProjectCompleteConfirmation(project);
	}
	
	private static void RaiseCityProjectDismissed(CityProject project)
	{
		if (CityProjectDismissed != null)
			CityProjectDismissed(project);
	}
	
	public static void RaiseCityProjectSurfaced(CityProject project)
	{
		if (CityProjectSurfaced != null)
			CityProjectSurfaced(project);
	}
	
	private static void RaiseCityProjectPickClicked(CityProject project)
	{
		if (CityProjectPickClicked != null)
			CityProjectPickClicked(project);
	}

	public static void RaiseSpecialistDeleted(string specialistId, int amount)
	{
		if(SpecialistDeleted != null)
			SpecialistDeleted(specialistId, amount);
	}
	
	public static void RaiseCityProjectSocialAction(string projectId, bool requestHelp, ProtoItemAmount[] cost)
	{
		if(CityProjectSocialAction != null)
			CityProjectSocialAction(projectId, requestHelp, cost);
	}

	public static void RaiseCityProjectResourcesPurchased(int hcSpent, List<ProtoItemAmount> resourcesBought, CityProject cityProject)
	{
		if(CityProjectResourcesPurchased != null)
			CityProjectResourcesPurchased(hcSpent, resourcesBought, cityProject);
	}

	public static void RaiseCityProjectDismissRushed(int hcSpent, CityProject cityProject)
	{
		if(CityProjectDismissRushed != null)
			CityProjectDismissRushed(hcSpent, cityProject);
	}
	
	/// <summary>
	/// A null argument is ignored, leaving the previous target and id in place. The entity id is
	/// cached so Save can persist the building and HandleLoadAddedEntitiesComplete can find it
	/// again after load. For pushback projects, the building's generic interactions are locked out
	/// in favour of PickClickHandler until Cleanup releases them.
	/// </summary>
	public void SetTargetBuilding(GameObject newTargetBuilding)
	{
		if(newTargetBuilding != null)
		{
			TargetBuilding = newTargetBuilding;
			_targetBuildingId = TargetBuilding == null ? String.Empty : SVEntitiesManager.Instance.GetEntityIdByEntity(newTargetBuilding);
			if (Type == CityProjectType.Pushback) //if pushback, lock out any generic interactions at this time
			{
				PushbackEventTarget target = TargetBuilding.GetComponent<PushbackEventTarget>();
				if (target != null)
				{
					target.LockOut(PickClickHandler);
				}
			}
		}
	}
		
	/// <summary>
	/// Always stores the list. For an active project that is still NotStarted, it also rebuilds the
	/// peep and pick so they match the new cells.
	/// </summary>
	public void SetTargetWorldCells(List<WorldCell> newTargetCells)
	{
		TargetWorldCells = newTargetCells;
		if (IsActive && State == CityProjectState.NotStarted) //refresh the peep and pick
		{
			CreatePeepAndPick();
		}
	}

	/// <summary>
	/// A Normal project without target cells is reported to the owner's delete callback and is not
	/// activated. Otherwise the project is marked active and its visuals are set by state.
	/// InProgress removes any peep and pick. CompleteConfirmation runs CreatePeepAndPick and then
	/// adds the collectable pick. Every other state only runs CreatePeepAndPick.
	/// </summary>
	public void Activate()
	{
		if(Type == CityProjectType.Normal && TargetWorldCells == null)
		{
			//there's no tile yet.  Let's mark this as deleted, for now.
			RaiseEvent(_deleteProjectCallback);
			return;
		}
		
		IsActive = true;
		
		if (State == CityProjectState.InProgress)
		{
			CleanupPeepAndPick();
			//don't spawn a peep or anything
		}
		else if (State == CityProjectState.CompleteConfirmation)
		{
			CreatePeepAndPick();
			CreateCompleteConfirmationPick();
		}
		else
		{
			CreatePeepAndPick();
		}
	}
	
	/// <summary>
	/// Entity id of TargetBuilding. It is kept separately because after a load the building may not
	/// exist yet; Save writes it only when it is non-empty.
	/// </summary>
	private string _targetBuildingId;
	/// <summary>
	/// When a pick exists, the old pick and peep are torn down first so repeated calls do not stack
	/// visuals. Only Timed projects get a peep: the known prototype is spawned at the first target
	/// cell's obstruction, or a random peep is spawned instead. The peep then loops a
	/// stand-and-look animation and is placed at the override position, a reserved free cell, or
	/// the middle target cell. Non-Normal projects that are still NotStarted then get an unstarted
	/// pick.
	/// </summary>
	private void CreatePeepAndPick()
	{
		if (_pickInstance != null)
		{
			CleanupPeepAndPick();
		}
		
		if (Type == CityProjectType.Timed)
		{
			//spawn a person on a timed event
			ProtoPeep proto;
			SVObstruction targetObs;
			// The specific prototype is tried only when an id is known and there is at least one
			// target cell; otherwise control falls through to the random spawn below.
			if(!string.IsNullOrEmpty(_protoPeepID) && TargetWorldCells.Count > 0)
			{
				proto = SVProtoDatabase.GetDataByTypeAndId<ProtoPeep>(_protoPeepID);
				targetObs = WorldCellManager.Instance.GetObstruction(TargetWorldCells[0]);
				// Both error branches log and leave MyPeep unchanged, so the random fallback below
				// can spawn one.
				if(proto == null)
				{
					Debug.LogError("City project tried to create peep from an invalid protoID: " + _protoPeepID + " spawning random peep instead.");
				}
				else if(targetObs == null)
				{
					Debug.LogError("Creating a city project with bogus positional data. Trying anyways");
				}
				else
				{
					MyPeep = PeepManager.Instance.SpawnPeep(proto, targetObs.gameObject);
				}
			}

			if(MyPeep == null)
			{
				MyPeep = PeepManager.Instance.SpawnRandomPeep(null);
			}

			PeepInteractionController myPIC = MyPeep.GetComponent<PeepInteractionController>();
			if(myPIC == null)
			{
				Debug.LogError("PeepInteractionController not found on the peep with id: " + _protoPeepID);
			}
			// The first loop runs for 5 seconds and hands off to RefreshInteractionOnPeep, which
			// keeps re-running the animation in 2-second loops while the peep exists.
			myPIC.RunInteraction(new PIAnimate("stand and look", 5, null), RefreshInteractionOnPeep, true);

			Peep myPeep = MyPeep.GetComponent<Peep>();
			if(myPeep == null)
			{
				Debug.LogError("Peep (component) not found on the peep with id: " + _protoPeepID);
			}
			// Replaces the id with the spawned peep's own data id, so a random fallback peep is
			// saved and reused on the next load.
			_protoPeepID = myPeep.PeepData.id;

			//NOTE: positions are set in CreatePeepAndPick, not at setpiecetime
			if(_peepPositionOverride != null && _peepPositionOverride.HasValue)
			{
				// The cell under the override position is reserved directly, and the result of the
				// reservation is not checked.
				MyPeep.transform.position = _peepPositionOverride.Value;
				MyPeepWorldCell = WorldCellManager.Instance.GetWorldCellAtIsoCoordinates(_peepPositionOverride.Value);
				CityProjectsManager.Instance.TryReserveWorldCellForProjectPeep(this, MyPeepWorldCell.Value);
			}
			else
			{
				WorldCell? peepWC = default(WorldCell?);
				// If no free cell can be reserved, SetPeepPosition places the peep on the middle
				// target cell without reserving it, and MyPeepWorldCell keeps its old value.
				bool success = CityProjectsManager.Instance.TryGetAndReserveWorldCellForProjectPeep(this, out peepWC);
				if(success)
				{
					MyPeepWorldCell = peepWC;
					if(MyPeepWorldCell.HasValue)
					{
						MyPeep.transform.position = WorldCellManager.Instance.GetWorldPosition(MyPeepWorldCell.Value);
					}					
				}
				else
				{
					SetPeepPosition();
				}
			}
			
		}
		
		// Normal projects never get an unstarted pick from this method.
		if (State == CityProjectState.NotStarted && Type != CityProjectType.Normal)
		{
			CreateUnstartedPick();
		}
	}
	
	/// <summary>
	/// Chooses the prefab and anchor by type: the target building for pushback, the peep for timed,
	/// and the bus stop for drainer. A timed project without a peep, or any missing anchor, returns
	/// without spawning and leaves _pickInstance as it was. A Normal type matches no case, so
	/// target stays null and nothing spawns.
	/// </summary>
	private void CreateUnstartedPick()
	{
		if(this == null)
		{
			return;
		}

		if (Type != CityProjectType.Pushback && Type != CityProjectType.Drainer && MyPeep == null)
			return;

		GameObject pickPrefab = null;
		Transform target = null;
		switch(Type)
		{
		case CityProjectType.Pushback:
			pickPrefab = CityProjectsManager.Instance._pushbackProjectsPickPrefab.gameObject;
			target = TargetBuilding.transform;
			break;
		case CityProjectType.Timed:
			pickPrefab = CityProjectsManager.Instance._timedProjectsPickPrefab.gameObject;
			target = MyPeep.transform;
			break;
		case CityProjectType.Drainer:
			pickPrefab = CityProjectsManager.Instance._drainerProjectsPickPrefab.gameObject;
			if(BusStopController.Instance == null)
				Debug.LogError("null BusStopController.Instance");
			else
				target = BusStopController.Instance.transform;
			break;
		}

		if (target == null)
			return;

		// The CityProjectPick on the spawned pick is initialised with this project and
		// PickClickHandler, so clicks on it come back here.
		SVGuitarPick pick = SVGuitarPickManager.Instance.SpawnCustomPick(target, PickDisplayManager.Instance.GetStandardPickOffset(), null, pickPrefab, true);
		
		_pickInstance = pick.GetComponent<CityProjectPick>();
		if(_pickInstance == null)
		{
			Debug.LogError("CityProject null pick for " + (target == null ? "null" : target.name));
		}
		else
			_pickInstance.Init(this, PickClickHandler, target);
	}
	
	/// <summary>
	/// Only timed projects show a working pick, anchored on the peep. Other types return before
	/// DestroyPick, so their current pick is left as it is.
	/// </summary>
	private void CreateInProgressPick()
	{
		if (Type != CityProjectType.Timed)
			return;
		DestroyPick();
		
		Transform target = (Type == CityProjectType.Pushback) ? TargetBuilding.transform : MyPeep.transform;
		SVGuitarPick pick = SVGuitarPickManager.Instance.SpawnCustomPick(target, PickDisplayManager.Instance.GetStandardPickOffset(), null, CityProjectsManager.Instance._workingProjectsPickPrefab.gameObject, true);
		
		_pickInstance = pick.GetComponent<CityProjectPick>();
		_pickInstance.Init(this, PickClickHandler, target);
	}
	
	/// <summary>
	/// Anchors the collectable pick to the building for pushback projects, to the job board for
	/// Normal projects (also registering the project there), and to the peep otherwise. The pick is
	/// set to show the icon of the first reward, so Rewards must hold at least one entry.
	/// </summary>
	private void CreateCompleteConfirmationPick()
	{
		DestroyPick();
	
		// Returns only when both building and peep are missing on a non-Normal project; Normal
		// projects need neither because they anchor to the job board.
		if (TargetBuilding == null && MyPeep == null && Type != CityProjectType.Normal)
			return;
		
		Transform target;
		if (Type == CityProjectType.Pushback)
		{
			target = TargetBuilding.transform;
		}
		else if(Type == CityProjectType.Normal)
		{
			target = JobBoardController.Instance.transform;
			JobBoardController.Instance.AddCompletedProject(this);
		}
		else
		{
			target = MyPeep.transform;
		}
		
		SVGuitarPick pick = SVGuitarPickManager.Instance.SpawnCustomPick(target, PickDisplayManager.Instance.GetStandardPickOffset(), null, CityProjectsManager.Instance._collectableProjectsPickPrefab.gameObject, true);
		
		_pickInstance = pick.GetComponent<CityProjectPick>();
		_pickInstance.Init(this, PickClickHandler, target);
		
		ProtoItem protoItem = SVProtoDatabase.GetDataByTypeAndId<ProtoItem>(Rewards[0].item);
		
		//select the item in the pick.
		if(pick != null)
		{
			UnifiedPick unifiedPick = pick.GetComponent<UnifiedPick>();
			if(unifiedPick != null)
			{
				unifiedPick.SelectItem(protoItem.icon);
			}
		}
	}
	
	/// <summary>
	/// Cooldown pick, anchored on the building for pushback projects and on the peep for every
	/// other type.
	/// </summary>
	private void CreateDismissedPick()
	{
		DestroyPick();
		
		
		Transform target = (Type == CityProjectType.Pushback) ? TargetBuilding.transform : MyPeep.transform;
		SVGuitarPick pick = SVGuitarPickManager.Instance.SpawnCustomPick(target, PickDisplayManager.Instance.GetStandardPickOffset(), null, CityProjectsManager.Instance._cooldownProjectsPickPrefab.gameObject, true);
		
		_pickInstance = pick.GetComponent<CityProjectPick>();
		_pickInstance.Init(this, PickClickHandler, target);
	}
	
	/// <summary>
	/// Destroys the pick's GameObject but keeps the reference. Unity's overloaded null comparison
	/// treats it as null once destruction completes.
	/// </summary>
	private void DestroyPick()
	{
		if (_pickInstance != null)
		{
            MonoBehaviour.Destroy(_pickInstance.gameObject);
		}
	}
	
	/// <summary>
	/// Picks the middle cell by integer division; for example, 5 cells give index 2, and 4 cells
	/// also give index 2. Does nothing without a peep or without cells.
	/// </summary>
	private void SetPeepPosition()
	{
		if (MyPeep != null && TargetWorldCells != null && TargetWorldCells.Count > 0)
		{
			MyPeep.transform.localPosition = WorldCellManager.Instance.GetWorldPosition(TargetWorldCells[TargetWorldCells.Count / 2]);
		}
	}

	/// <summary>
	/// Completion callback that restarts the 2-second stand-and-look loop. The loop ends once
	/// CleanupPeepAndPick sets MyPeep to null.
	/// </summary>
	private void RefreshInteractionOnPeep (Interaction interaction, GameObject go) {
		if(MyPeep != null)
		{
			PeepInteractionController myPIC = MyPeep.GetComponent<PeepInteractionController>();
			myPIC.RunInteraction(new PIAnimate("stand and look", 2, null), RefreshInteractionOnPeep, true);
		}
	}

	/// <summary>
	/// Spawns the prototype's in-progress prefab along the target cells, but only when a prefab is
	/// named and at least numberOfStreetTilesNeeded cells exist. The orientation, origin and
	/// rotation are all derived from the first and last cells.
	/// </summary>
	private void StartAnimation(bool withIntro)
	{
		if (Type == CityProjectType.Normal || Type == CityProjectType.Timed || Type == CityProjectType.Pushback || Type == CityProjectType.Drainer)
		{
			if (!string.IsNullOrEmpty(Data.inProgressPrefab) && TargetWorldCells != null && TargetWorldCells.Count >= Data.numberOfStreetTilesNeeded)
			{
				
				WorldCellManager cellManager = WorldCellManager.Instance;
				// Equal X at both ends means the cells run along Z, which this code calls
				// horizontal; for example, cells (3,5) through (3,9) give horizontal true.
				bool horizontal = (TargetWorldCells[0].X == TargetWorldCells[TargetWorldCells.Count - 1].X);
				
				if(horizontal == true) 
				{
					// The origin is the middle cell when the run descends in Z (or, in the other
					// branch, ascends in X), and the first cell otherwise. For example, Z values
					// 9,8,7,6,5 give index 2, at Z 7.
					if(TargetWorldCells[0].Z > TargetWorldCells[TargetWorldCells.Count-1].Z)
					{
						_animationOrigin = cellManager.GetWorldPosition(TargetWorldCells[TargetWorldCells.Count / 2]);
					}
					else
					{
						_animationOrigin = cellManager.GetWorldPosition(TargetWorldCells[0]);
					}
				}
				else
				{
					if(TargetWorldCells[0].X < TargetWorldCells[TargetWorldCells.Count-1].X)
					{
						_animationOrigin = cellManager.GetWorldPosition(TargetWorldCells[TargetWorldCells.Count / 2]);
					}
					else
					{
						_animationOrigin = cellManager.GetWorldPosition(TargetWorldCells[0]);
					}
				}
				
				
				GameObject animationPrefab = SVAssetManager.Load<GameObject>(Data.inProgressPrefab);
				
				if (animationPrefab != null)
				{
					GameObject inProgressInstance = MonoBehaviour.Instantiate(animationPrefab) as GameObject;
					inProgressInstance.transform.parent = SVEntitiesManager.Instance.gameObject.transform;
					
					// The base rotation is 0 for horizontal and 90 otherwise. It flips by 180 when
					// the first cell lies beyond the building's cell on the compared axis; for
					// example, a horizontal run with first X 6 and building X 4 gives 180.
					float rotation = (horizontal) ? 0.0f : 90.0f;
					if(TargetBuilding != null)
					{
						WorldCell tileCell = cellManager.GetWorldCellAtIsoCoordinates(TargetBuilding.transform.position);
						if(horizontal)
						{
							if(TargetWorldCells[0].X > tileCell.X)
								rotation += 180.0f;
						}
						else
						{
							if(TargetWorldCells[0].Z > tileCell.Z)
								rotation += 180.0f;
						}
					}
	
					inProgressInstance.transform.position = _animationOrigin;
					// Rotation is reset to identity before turning about the up axis, so the final
					// angle is exactly the computed value.
					inProgressInstance.transform.localRotation = Quaternion.identity;
					inProgressInstance.transform.Rotate(inProgressInstance.transform.up, rotation);
					
					
					InProgressAnimation = inProgressInstance.GetComponent<CityProjectAnimation>();
					// The animation starts only when a target building exists; OnAnimationComplete
					// runs when it finishes.
					if (InProgressAnimation != null && null != TargetBuilding)
					{
						InProgressAnimation.Init(TargetBuilding, Data.setpieceAnimations, horizontal, GetStartCell(), GetEndCell());
						InProgressAnimation.StartCityProjectAnimation(OnAnimationComplete);
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Returns the entry street tile's cell for any type while the FTUE is incomplete, and for
	/// Normal projects always. Otherwise, or when no entry tile exists, it returns null.
	/// </summary>
	private WorldCell? GetStartCell()
	{
		WorldCell? startCell = null;
		//still in FTUE, which already had the intro animation
		if (!GoalsManager.Instance.FTUEComplete() || Type == CityProjectType.Normal) //not drainer
		{
			if(ProjectEntryStreetTile.Instance != null)
			{
				startCell = WorldCellManager.Instance.GetWorldCellAtIsoCoordinates(ProjectEntryStreetTile.Instance.transform.position);
			}
		}
		
		return startCell;
	}
	
	/// <summary>
	/// Returns the entry tile's cell only while the FTUE is incomplete, for any type; otherwise
	/// null.
	/// </summary>
	private WorldCell? GetEndCell()
	{
		WorldCell? endCell = null;
		if (!GoalsManager.Instance.FTUEComplete())
		{
			if(ProjectEntryStreetTile.Instance != null)
			{
				endCell = WorldCellManager.Instance.GetWorldCellAtIsoCoordinates(ProjectEntryStreetTile.Instance.transform.position);
			}
		}
		
		return endCell;
	}

	/// <summary>
	/// Only during the FTUE, and only for Normal projects, does finishing the animation move the
	/// project straight to complete-confirmation.
	/// </summary>
	private void OnAnimationComplete()
	{
		if (!GoalsManager.Instance.FTUEComplete() && Type == CityProjectType.Normal) //not drainer
		{
			SetProjectCompleteConfirmation();
		}
	}
	
	/// <summary>
	/// Checks only Costs against the inventory.
	/// </summary>
	public bool IsCompletable()
	{
		bool canComplete = InventoryHelper.CheckItems(Costs);
		return canComplete;
	}
		
	/// <summary>
	/// Does nothing without prototype data. State is set before the started event so listeners
	/// already see InProgress; then the pick is swapped and the animation spawned.
	/// </summary>
	public void StartProject()
	{
		if(Data != null)
		{
			State = CityProjectState.InProgress;
			RaiseCityProjectStarted(this);
			CreateInProgressPick();
			StartAnimation(true);
		}
	}
	
	//this should stay here and not be moved to cityprojectmanager so that the event callbacks can respond to it (not just the manager deleting it).
	public void SetProjectDeleted()
	{
		Cleanup();
	}
	
	//clean up after the ig has ended early at the player's visit request
	public void CleanUpInProgressAnimationOnVisit()
	{
		if (InProgressAnimation != null)
		{
            MonoBehaviour.Destroy(InProgressAnimation.gameObject);
			InProgressAnimation = null;
		}
	}
	
	/// <summary>
	/// Raises the static finished event before Cleanup, so listeners can still reach the peep and
	/// pick.
	/// </summary>
	public void SetProjectComplete()
	{
		State = CityProjectState.Complete;
		
		RaiseEvent(CityProject.CityProjectFinished);
		Cleanup();
	}
	
	/// <summary>
	/// Marks the project complete and tears down its visuals without raising CityProjectFinished.
	/// It then adds each reward the inventory can accept; rewards that do not fit are skipped.
	/// </summary>
	public void CompleteAndGrantRewardsOnVisiting()
	{
		State = CityProjectState.Complete;
		Cleanup();
		
			
		if(Rewards != null)
		{
			for(int i=0, count=Rewards.Count; i<count; ++i)
			{
				ProtoItemAmount item = Rewards[i];
				if(InventoryHelper.CanAddItem(item, false))
				{
					// Hearts are scaled by the global hearts area-of-effect bonus, read as a
					// percent. For example, 20 hearts with a bonus of 15 give round(20 * 1.15) =
					// 23. The scaled amount is written back into the Rewards entry itself.
					if(item.item == "Hearts")
					{
						//apply area of effect bonus to heart rewards
						float heartsMultiplier = 1.0f + AreaOfEffectManager.GetTotalGlobalBonus(AreaOfEffectType.HEARTS, false)*0.01f;
						item.amount = Mathf.RoundToInt(item.amount*heartsMultiplier);
					}
					InventoryHelper.AddItem(item, "CityProjectReward", HudResourceUpdateActionType.Instant);
		
					
				}
			}
		}
	}
	
	/// <summary>
	/// Starts the dismissal cooldown at now + NORMAL_EVENT_DISMISSAL_TIME, which
	/// SecondsTilDismissed and the rush cost read. The pick is destroyed but any peep stays.
	/// </summary>
	private void SetProjectDismissed()
	{
	
		//ambitious peeps go back to the visitor pool, so remove it from the city project manager
		if(Type == CityProjectType.Normal || Type == CityProjectType.Pushback)
		{
			CityProjectsManager.Instance.UpdateAskedForPeeps(this, true);
		}
		
		State = CityProjectState.Dismissed;
		DismissTime = SVTime.CurrentTime + CityProjectsManager.NORMAL_EVENT_DISMISSAL_TIME;
		DestroyPick();
	}
	
	/// <summary>
	/// Order: state, then the event, then the collectable pick, which for Normal projects also
	/// registers the project with the job board.
	/// </summary>
	public void SetProjectCompleteConfirmation()
	{
		State = CityProjectState.CompleteConfirmation;
		RaiseCityProjectCompleteConfirmation(this);
		CreateCompleteConfirmationPick();
	}

	/// <summary>
	/// Runs once because it unsubscribes first, and visit mode skips the rest. A completed drainer
	/// is granted its rewards now. Otherwise the saved building id is looked up again: a vanished
	/// building deletes the project through the callback, and the project activates if it is not
	/// yet active and not complete.
	/// </summary>
	private void HandleLoadAddedEntitiesComplete()
	{
		SVEntityChunkManager.LoadAddedEntitiesComplete -= HandleLoadAddedEntitiesComplete;
		if(SVVisitModeManager.VisitMode) return;

		if (Type == CityProjectType.Drainer && State == CityProjectState.Complete)
		{
			//drainer CP was completed and we just left the game (by quitting or clicking visit) Now the player comes back & we need to give him the reward.
			CityProjectsManager.Instance.GrantRewardsForCityProject(this);
		}
		else
		{
			if(!string.IsNullOrEmpty(_targetBuildingId))
			{
				GameObject target = SVEntitiesManager.Instance.GetEntityByEntityId(_targetBuildingId);
				if(null == target)
				{
					RaiseEvent(_deleteProjectCallback);
					return;
				}
				else
				{
					SetTargetBuilding(target);
				}
			}
			
			//Let's wait until this is loaded to activate, when possible
			if(!IsActive && State != CityProjectState.Complete)
			{
				Activate();
			}
		}
	}
	
	// input
	public void PickClickHandler()
	{
		RaiseCityProjectPickClicked(this);
		if (Type == CityProjectType.Normal)
		{
			if (State == CityProjectState.CompleteConfirmation && _finishProjectCallback != null)
			{
				_finishProjectCallback(this);
			}
		}
		else if (Type == CityProjectType.Pushback)
		{
			if (State == CityProjectState.NotStarted)
			{
				OpenCityProjectDialog();
			}
			else if (State == CityProjectState.CompleteConfirmation && _finishProjectCallback != null)
			{
				_finishProjectCallback(this);
			}
		}
		else if (Type == CityProjectType.Timed) 
		{
			if (State == CityProjectState.NotStarted)
			{
				OpenCityProjectDialog();
			}
			else if (State == CityProjectState.CompleteConfirmation && _finishProjectCallback != null)
			{
				_finishProjectCallback(this);
			}
		}
	}
	
	/// <summary>
	/// Dialog opened by OpenCityProjectDialog. CloseDialog closes it and clears the field, and the
	/// out-of-resources callbacks rebind its start button through it.
	/// </summary>
	private SVDialog _currentlyOpenedDialog;
	/// <summary>
	/// Wires the dialog's start and dismiss buttons to this project. It then pans the RTS camera to
	/// the peep, or to the target building when there is no peep, keeping the camera's current
	/// focus height.
	/// </summary>
	public void OpenCityProjectDialog()
	{	
		CityProjectDialog dialog = CityProjectDialog.OpenEventDialog(this);
		dialog.InitiateStart += StartProjectClickHandler;
		dialog.InitiateDismiss += DismissClickedHandler;
		
		//focus on the selected event
		SVRTSCameraController cam = SVBaseCameraController.GetActiveCamera<SVRTSCameraController>();
		if (cam != null)
		{
			GameObject target = ((MyPeep != null) ? MyPeep : TargetBuilding);
			Vector3 focusTarget = target.transform.position;
			focusTarget.y = cam.focusTarget.y;
			cam.FocusAtLocation(focusTarget, 0.0f, UIPrefabHelper.CenterCameraAnimationSeconds);
		}

		_currentlyOpenedDialog = dialog;
	}

	/// <summary>
	/// Starting does not call StartProject here. It fires the owner's start callback, stamps
	/// CompletionTime with the drainer or normal duration, and closes the dialog. With enough
	/// resources this runs at once; otherwise the out-of-resources flow offers a purchase and runs
	/// it only after a successful buy.
	/// </summary>
	public void StartProjectClickHandler()
	{
		Action startCityProject = () =>
		{
            RaiseEvent(_startProjectCallback);
			if(Type == CityProjectType.Drainer)
			{
	            CompletionTime = SVTime.CurrentTime + CityProjectsManager.DRAINER_EVENT_COMPLETION_TIME;
			}
			else
			{
				CompletionTime = SVTime.CurrentTime + CityProjectsManager.NORMAL_EVENT_COMPLETION_TIME;
			}
			CloseDialog();
		};

		
		if (InventoryHelper.CheckItems(Costs.ToArray()))
		{
			startCityProject();
		}
		else
		{
			InventoryHelper.OutOfResources(requirements:Costs.ToArray(), useDialog:true, needsBuilder:false, 
			                               reason:"city_project",
			                               onPurchased:(hcSpent, missingItems) =>
			{
				RaiseCityProjectResourcesPurchased(hcSpent, missingItems, this);
				startCityProject();
				// startCityProject has already closed the dialog and cleared the field, so this
				// second call finds nothing to close.
				CloseDialog();
				
			}, onReset:() =>
			{
				//dialog is destroyed on close.
				// - here we need to revert it back to a state wher the button is bound to this callback again
				if(_currentlyOpenedDialog != null)
				{
				    (_currentlyOpenedDialog as CityProjectDialog).InitiateStart += StartProjectClickHandler;
				}
				
			}, onCancel:() =>
			{
				//dialog is destroyed on close.
				// - here we need to revert it back to a state wher the button is bound to this callback again
				if(_currentlyOpenedDialog != null)
				{
				    (_currentlyOpenedDialog as CityProjectDialog).InitiateStart += StartProjectClickHandler;
				}
				
				// - "Close" / "Cancel" is pressed in the OorBuyResourcesPanel -> close City Project Dialog -> open Job Board
				if(Type != CityProjectType.Drainer)
				{
					JobBoardDialog.Open();
				}
				
			}, statClass:"purchase");
		}
	}
	
	/// <summary>
	/// Closes the dialog before changing state, then raises the dismissed event so listeners see
	/// DismissTime already set.
	/// </summary>
	public void DismissClickedHandler()
	{
		CloseDialog();
		SetProjectDismissed();
		RaiseCityProjectDismissed(this);
	}
	
	/// <summary>
	/// Converts the remaining cooldown seconds into a hard-currency cost; when DismissTime is
	/// unset, the -1 from SecondsTilDismissed is passed through unchanged.
	/// </summary>
	public int GetRushDismissCost()
	{
		int cost = HardCurrencyHelper.GetHCCostForTime((int)SecondsTilDismissed(), false);
		return cost;
	}
	
	/// <summary>
	/// The cost is computed once, and the same value is charged and reported. On success, the rush
	/// event, the owner's delete callback and the dialog close run in that order; on failure
	/// nothing changes.
	/// </summary>
	public void RushDismissProject() 
	{
		int rushCost = GetRushDismissCost();
		HardCurrencyHelper.TryRemoveHC(rushCost, "RushDismissCityProject",
	    ()=>
            {
				RaiseCityProjectDismissRushed(rushCost, this);
				RaiseEvent(_deleteProjectCallback);
				CloseDialog();
            },
	    ()=>
            {
                //No-op
            },
	    null, HardCurrencyHelper.RushLocalizer, false, true, "purchase", null, null);
    }
	
	/// <summary>
	/// Calling this twice is harmless because the field is cleared after closing.
	/// </summary>
	private void CloseDialog()
	{
		if(_currentlyOpenedDialog != null)
		{
			_currentlyOpenedDialog.CloseDialog(false, false);
			_currentlyOpenedDialog = null;
		}
	}

	//Fire the specified event if it's not null
	private void RaiseEvent(CityProjectAction e)
	{
		if (e != null)
			e(this);
	}

    /// <summary>
    /// Destroys the in-progress animation, releases the pushback building lock taken in
    /// SetTargetBuilding, then removes the pick and peep. For pushback projects it reads
    /// TargetBuilding, so that must be set.
    /// </summary>
    private void Cleanup()
    {
		//the InProgress animation is composed of an animator and a powerup prefab. Destroying the prefab (top-level) should destroy the animator.
		if (InProgressAnimation != null)
		{
            MonoBehaviour.Destroy(InProgressAnimation.gameObject);
			InProgressAnimation = null;
			
		}
		
		if (Type == CityProjectType.Pushback)
		{
			PushbackEventTarget target = TargetBuilding.GetComponent<PushbackEventTarget>();
			if (target != null)
			{
				target.Release();
			}
		}
		
		CleanupPeepAndPick();
    }
    
    /// <summary>
    /// Stops the peep's interactions before destroying it. Setting MyPeep to null ends the
    /// RefreshInteractionOnPeep loop, and the reserved cell is freed afterwards while
    /// MyPeepWorldCell keeps its value.
    /// </summary>
    public void CleanupPeepAndPick()
    {
    	DestroyPick();

    	if (MyPeep != null)
		{
	        PeepInteractionController myPIC = MyPeep.GetComponent<PeepInteractionController>();
	        myPIC.Stop(true);
            MonoBehaviour.Destroy(MyPeep);
            MyPeep = null;

			// release the world cell
			if (MyPeepWorldCell != null)
			{
				CityProjectsManager.Instance.UnreserveWorldCellToSpawnProjectPeep(MyPeepWorldCell.Value);
			}
		}
   }
   
   /// <summary>
   /// Returns null without prototype data, consistent with LoadCityProject, which drops projects
   /// whose data cannot be found. Enums are stored as ints and times as raw longs, and Costs and
   /// Rewards as lists of serialized strings, so Rewards must be non-null. Target cells are stored
   /// as parallel X and Z obstruction-coordinate lists, except for pushback projects, which are
   /// restored from the building id instead.
   /// </summary>
   public virtual BlobSaveDictionary Save()
   {
		if (Data == null)
			return null;
		
		BlobSaveDictionary dictionary = new BlobSaveDictionary();
		dictionary.Add(DATA_ID_KEY, Data.id);
		dictionary.Add(PROJECT_TYPE, (int)Type);
		dictionary.Add(PEEP_PROTO_KEY, _protoPeepID);
		dictionary.Add(SELF_DESTRUCT_TIME_KEY, SelfDestructTime);
		dictionary.Add(STATE_KEY, (int)State);
		dictionary.Add(DISMISS_TIME_KEY, DismissTime);
		dictionary.Add(COMPLETION_TIME_KEY, CompletionTime);
		
		dictionary.Add(TOTAL_M, TotalM);
		dictionary.Add(USED_AMBITIOUS_PEEP, IsAmbitious);

		BlobSaveList costsList = new BlobSaveList();
		foreach(ProtoItemAmount item in Costs)
		{
			costsList.Add(ProtoItemAmount.Serialize(item));
		}
		dictionary.Add(COSTS_KEY, costsList);
		
		BlobSaveList rewardsList = new BlobSaveList();
		foreach(ProtoItemAmount item in Rewards)
		{
			rewardsList.Add(ProtoItemAmount.Serialize(item));
		}
		dictionary.Add(REWARDS_KEY, rewardsList);

		if(!string.IsNullOrEmpty(_targetBuildingId))
		{
			dictionary.Add(TARGET_BUILDING_KEY, _targetBuildingId);
		}
		
		if (Type != CityProjectType.Pushback)
		{
			BlobSaveList cellsList_X = new BlobSaveList();
			BlobSaveList cellsList_Z = new BlobSaveList();
			WorldCellManager cellManager = WorldCellManager.Instance;
			foreach(WorldCell cell in TargetWorldCells)
			{
				Vector2i obsLoc = cellManager.GetObstructionCoordinates(cell);
				cellsList_X.Add(obsLoc.x);
				cellsList_Z.Add(obsLoc.z);
			}
			dictionary.Add(TARGET_WORLD_CELLS_X_KEY, cellsList_X);
			dictionary.Add(TARGET_WORLD_CELLS_Z_KEY, cellsList_Z);
		}
		
		return dictionary;
	}
	
	/// <summary>
	/// Mirrors Save. Each missing key falls back to a default: Normal type, NotStarted state, zero
	/// times and an empty peep id. Data is null when the id is unknown, and LoadCityProject checks
	/// for that after this returns.
	/// </summary>
	private void InitializeFromDictionary(Dictionary<string, object> membersAndValues)
	{
		string protoCPId = membersAndValues.GetOrDefaultString(DATA_ID_KEY, string.Empty);
		Data = SVProtoDatabase.GetDataByTypeAndId<ProtoCityProject>(protoCPId);
		Type = (CityProjectType)membersAndValues.GetOrDefaultInt32(PROJECT_TYPE, (int)CityProjectType.Normal);
		_protoPeepID = membersAndValues.GetOrDefaultString(PEEP_PROTO_KEY, string.Empty);
		SelfDestructTime = membersAndValues.GetOrDefaultInt64(SELF_DESTRUCT_TIME_KEY, 0);
		State = (CityProjectState)membersAndValues.GetOrDefaultInt32(STATE_KEY, (int)CityProjectState.NotStarted);
		DismissTime = membersAndValues.GetOrDefaultInt64(DISMISS_TIME_KEY, 0);
		CompletionTime = membersAndValues.GetOrDefaultInt64(COMPLETION_TIME_KEY, 0);
		TotalM = membersAndValues.GetOrDefaultSingle(TOTAL_M, 0);
		IsAmbitious = membersAndValues.GetOrDefaultBoolean(USED_AMBITIOUS_PEEP, false);
		
		Costs = new List<ProtoItemAmount>();
		object ob = null;
		// Each entry is deserialized from its string form, and the stored value is expected to be
		// a List<object>.
		if(membersAndValues.TryGetValue(COSTS_KEY, out ob))
		{
			List<object> costItems = ob as List<object>;
			for(int i=0; i<costItems.Count; i++)
			{
				Costs.Add(ProtoItemAmount.Deserialize(costItems[i] as string));
			}
		}
		
		Rewards = new List<ProtoItemAmount>();
		object ob2 = null;
		if(membersAndValues.TryGetValue(REWARDS_KEY, out ob2))
		{
			List<object> rewardsItems = ob2 as List<object>;
		
			for(int i=0; i<rewardsItems.Count; i++)
			{
				Rewards.Add(ProtoItemAmount.Deserialize(rewardsItems[i] as string));
			}
		}
		
		// A completed project skips the building lookup and leaves _targetBuildingId unset, so
		// HandleLoadAddedEntitiesComplete neither deletes nor retargets it. If the building is not
		// loaded yet, the id is kept so that handler can try again.
		if(State != CityProjectState.Complete)
		{
			_targetBuildingId = membersAndValues.GetOrDefaultString(TARGET_BUILDING_KEY, null);
			if(!string.IsNullOrEmpty(_targetBuildingId))
			{
				GameObject target = SVEntitiesManager.Instance.GetEntityByEntityId(_targetBuildingId);
				if(target != null)
				{
					SetTargetBuilding(target);
				}
			}
		}
		
		// Cells are rebuilt pairwise by index from obstruction coordinates; for example, an X list
		// of [4,5] and a Z list of [7,7] give two cells. Pairs with a null value are logged and
		// skipped. IsActive is false here, so SetTargetWorldCells only stores the list.
		if ((Type != CityProjectType.Pushback) && 
			membersAndValues.ContainsKey(TARGET_WORLD_CELLS_X_KEY) && 
			membersAndValues.ContainsKey(TARGET_WORLD_CELLS_Z_KEY))
		{
			
			List<System.Object> obsLoc_X = membersAndValues[TARGET_WORLD_CELLS_X_KEY] as List<System.Object>;
			List<System.Object> obsLoc_Z = membersAndValues[TARGET_WORLD_CELLS_Z_KEY] as List<System.Object>;

			if(obsLoc_X != null && obsLoc_Z != null)
			{
				TargetWorldCells = new List<WorldCell>();
				for(int i=0; i<obsLoc_X.Count; ++i)
				{
					if(obsLoc_X[i] == null || obsLoc_Z[i] == null)
					{
						Debug.LogError("Found null values in my int list. Not good. Tell Robin");
					}
					else
					{
						WorldCell targetWorldCell = WorldCellManager.Instance.GetWorldCellAtObstructionCoordinates(Convert.ToInt32(obsLoc_X[i]), Convert.ToInt32(obsLoc_Z[i]));
						TargetWorldCells.Add(targetWorldCell);
					}
				}

				SetTargetWorldCells(TargetWorldCells);
			}
		}
		else
		{
			// Pushback projects, and saves without both cell lists, get a one-cell list at
			// obstruction coordinates (0,0).
			TargetWorldCells = new List<WorldCell>();
			WorldCell targetWorldCell = WorldCellManager.Instance.GetWorldCellAtObstructionCoordinates(0, 0);
			TargetWorldCells.Add(targetWorldCell);
		}

	}


}
