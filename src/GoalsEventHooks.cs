/*
 * Routes game events to active goal tasks and adds progress to the tasks whose type and target
 * match each event. StartTasks and RemoveTasks keep one set of incomplete tasks per task type, and
 * every event handler reads the set for its own type through GetTasksForType before calling
 * AddProgress on the matches. StartListening must be called before any event is counted, and
 * StopListening, which OnDestroy also runs, removes the subscriptions. Resource changes are
 * buffered per item and inventory within a frame and applied one frame later by
 * FlushResourceChanges, unless it is called sooner. GetTaskHistory derives starting progress from
 * the current world state for tasks that count history.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GoalsEventHooks : MonoBehaviour
{
	/// <summary>
	/// Parallel to _deferredResourceInventory: index i in both lists describes one buffered change.
	/// Null means nothing is pending and no flush coroutine is scheduled.
	/// </summary>
	List<ProtoItemAmount> _deferredResourceChanges;
	List<string> _deferredResourceInventory;

	/// <summary>
	/// Task type to the set of incomplete tasks of that type. A set stays in the map after its last
	/// task is removed.
	/// </summary>
	Dictionary<GoalTaskType, HashSet<GoalsTask>> _activeTasks = new Dictionary<GoalTaskType, HashSet<GoalsTask>>();

	/// <summary>
	/// With checkHistory true, each added task whose data has the history flag is also credited
	/// with progress from the current world state.
	/// </summary>
	public void StartTasks( GoalsTask[] goalTasks, bool checkHistory )
	{
		foreach( GoalsTask goalTask in goalTasks )
		{
			HandleTask( goalTask, true, checkHistory );
		}
	}

	/// <summary>
	/// Tasks missing from their type's set are passed over, because HashSet.Remove does nothing for
	/// an absent item.
	/// </summary>
	public void RemoveTasks( GoalsTask[] tasks )
	{
		foreach( GoalsTask goalTask in tasks )
		{
			HandleTask( goalTask, false, false );
		}
	}
	/// <summary>
	/// An incomplete task is added when add is true. Otherwise, including an add call for a task
	/// that is already completed, the task is removed, so completed tasks are never registered. The
	/// write-back at the end stores a set that was created on the first use of its type.
	/// </summary>
	void HandleTask( GoalsTask task, bool add, bool checkHistory )
	{
		HashSet<GoalsTask> tasks = null;
		
		if ( !_activeTasks.TryGetValue( task.taskData.taskType, out tasks ) )
		{
			tasks = new HashSet<GoalsTask>();
		}
		
		if ( add && !task.Completed )
		{
			tasks.Add( task );
			
			if ( checkHistory && task.taskData.history )
			{
				CheckTaskHistory( task );
			}
		}
		else
		{
			tasks.Remove( task );
		}
		
		_activeTasks[task.taskData.taskType] = tasks;
		
		tasks = null;
	}

	/// <summary>
	/// One shared set is returned for every type that has no entry. Callers only iterate it, and
	/// anything added to it would appear under all such types.
	/// </summary>
	readonly HashSet<GoalsTask> EMPTY_TASK_SET = new HashSet<GoalsTask>();
	HashSet<GoalsTask> GetTasksForType( GoalTaskType type )
	{
		HashSet<GoalsTask> tasks = null;

		if ( _activeTasks.ContainsKey( type ) )
		{
			tasks = _activeTasks[type];
		}
		else
		{
			tasks = EMPTY_TASK_SET;
		}

		return tasks;
	}

	#region MonoBehaviour

	/// <summary>
	/// Subscribes to static events, and to PlayerManager's instance event only if an instance
	/// exists at this moment. Each extra call adds another subscription, so a single event would
	/// then add progress more than once.
	/// </summary>
	public void StartListening()
	{
		HarvestableBuilding.BuildingHarvested += OnBuildingHarvested;
		ProductionBuilding.ProductionBuildingOrderHarvested += OnProductionBuildingHarvested;
		HarvestableBuilding.BuildingHarvestTimerStarted += OnHarvestTimerStarted;
		FranchiseStats.FranchiseCreated += OnFranchiseCreated;
		ConstructableBuilding.BuildingConstructionFinished += OnBuildingConstructionFinished;
		EntityPlacementController.PlacementStorageStarted += OnBuildingStored;
		ExpansionEntity.ExpansionComplete += OnExpansionComplete;
		UpgradeableBuilding.UpgradeBuildingFinished += OnBuildingUpgraded;
		SVEngineNotifications.ResourceChanged += OnResourceChanged;
		StampablePlacementController.NewRoadPlaced += OnNewRoadPlaced;
		if( PlayerManager.Instance != null )
		{
			PlayerManager.Instance.CityNameChanged += OnCityNameChanged;
		}
		ProductionBuilding.ProductionBuildingOrderStarted += OnProductionBuildingOrderStarted;
		NeighborVisitManager.OnVisitFriend += OnVisitFriend;
		CityProjectsManager.CityProjectCompleted += OnCityProjectCompleted;
		Festival.FestivalOpened += Festival_FestivalOpened;
	}

	/// <summary>
	/// Removing a handler that was never added has no effect, so this can run from OnDestroy even
	/// if StartListening was never called.
	/// </summary>
	public void StopListening()
	{
		HarvestableBuilding.BuildingHarvested -= OnBuildingHarvested;
		ProductionBuilding.ProductionBuildingOrderHarvested -= OnProductionBuildingHarvested;
		HarvestableBuilding.BuildingHarvestTimerStarted -= OnHarvestTimerStarted;
		FranchiseStats.FranchiseCreated -= OnFranchiseCreated;
		ConstructableBuilding.BuildingConstructionFinished -= OnBuildingConstructionFinished;
		EntityPlacementController.PlacementStorageStarted -= OnBuildingStored;
		ExpansionEntity.ExpansionComplete -= OnExpansionComplete;
		UpgradeableBuilding.UpgradeBuildingFinished -= OnBuildingUpgraded;
		SVEngineNotifications.ResourceChanged -= OnResourceChanged;
		StampablePlacementController.NewRoadPlaced -= OnNewRoadPlaced;
		if( PlayerManager.Instance != null )
		{
			PlayerManager.Instance.CityNameChanged -= OnCityNameChanged;
		}
		ProductionBuilding.ProductionBuildingOrderStarted -= OnProductionBuildingOrderStarted;
		NeighborVisitManager.OnVisitFriend -= OnVisitFriend;
		CityProjectsManager.CityProjectCompleted -= OnCityProjectCompleted;
		Festival.FestivalOpened -= Festival_FestivalOpened;
	}
	
	void OnDestroy() { StopListening(); }

	#endregion

	#region Task history check

	/// <summary>
	/// Progress is added only when the history count is positive, so a zero result raises no
	/// progress event.
	/// </summary>
	void CheckTaskHistory( GoalsTask task )
	{
		int initialProgress = GetTaskHistory( task.taskData );
		if ( initialProgress > 0 )
		{
			task.AddProgress( initialProgress );
		}
	}

	/// <summary>
	/// Static, so it can be called without an instance. Task types and targets that are not listed
	/// give 0.
	/// </summary>
	public static int GetTaskHistory( ProtoGoalTask taskData )
	{
		int calculatedProgress = 0;
		
		switch ( taskData.taskType )
		{
			case GoalTaskType.HaveBuilding:
			{
				// An "Id" target counts placed instances of the building id held in
				// targetModifier. The category targets count entities by group name.
				if ( taskData.target == "Id" )
				{
					string buildingId = taskData.targetModifier;
					if ( !string.IsNullOrEmpty( buildingId ) )
					{
						calculatedProgress = GameExpression.GetWorldIdCount( buildingId );
					}
				}
				else if ( taskData.target == "House" )
				{
					calculatedProgress = SVEntitiesManager.GetNumEntitiesOnWorldByGroupName( "house" );
				}
				else if ( taskData.target == "Decoration" )
				{
					calculatedProgress = SVEntitiesManager.GetNumEntitiesOnWorldByGroupName( "decoration" );
				}
				else if ( taskData.target == "Business" )
				{
					calculatedProgress = SVEntitiesManager.GetNumEntitiesOnWorldByGroupName( "business" );
				}
				break;
			}
			case GoalTaskType.HaveResource:
			{
				// An "Item" target counts one item, while an "Inventory" target calls
				// GetInventoryCount with targetModifier as the inventory name.
				if( taskData.target == "Item" )
				{
					calculatedProgress = InventoryHelper.GetItemCount( taskData.targetModifier );
				}
				else if( taskData.target == "Inventory" )
				{
					calculatedProgress = InventoryHelper.GetInventoryCount( taskData.targetModifier );
				}
				break;
			}
			case GoalTaskType.HaveSpecialist:
			{
				if( taskData.target == "Id" )
				{
					calculatedProgress = InventoryHelper.GetItemCount( taskData.targetModifier );
				}
				break;
			}
			case GoalTaskType.HaveExpansion:
			{
				IEnumerable<string> expansions = LandExpansionManager.GetCompletedExpansions();
				foreach( string expansion in expansions )
				{
					// An empty target counts every completed expansion; otherwise only expansions
					// equal to the target count.
					if( string.IsNullOrEmpty( taskData.target ) || expansion == taskData.target )
						calculatedProgress++;
				}
				break;
			}
			case GoalTaskType.NameCity:
			{
				// Counts 1 once the city name differs from the default, so a name set before the
				// task started still completes it.
				if( PlayerManager.Instance.CityName != PlayerManager.Instance.DefaultCityName )
					calculatedProgress = 1;
				break;
			}
		}
		
		return calculatedProgress;
	}

	#endregion

	#region event listeners

	/// <summary>
	/// Does nothing for a null or empty id. Proto data is looked up once and checked against every
	/// task of the type. An "Id" task matches the exact id or, when isStrict is false, any id that
	/// ProtoUpgradeableBuilding reports as an upgraded version of the task's building. Category
	/// targets match by proto class. amt may be negative, as the storage handler passes -1.
	/// </summary>
	void AddAppropriateProgress( GoalTaskType goalType, string id, int amt = 1, bool isStrict = false )
	{
		if ( !string.IsNullOrEmpty( id ) )
		{
			ProtoData protoData = SVProtoDatabase.GetDataByTypeAndId<ProtoData>( id );
			foreach ( GoalsTask task in GetTasksForType( goalType ) )
			{
				if ( task.taskData.target == "Id" )
				{
					string taskModifier = task.taskData.targetModifier;
					if ( id == taskModifier || (!isStrict && ProtoUpgradeableBuilding.IsUpgradedVersionOfBuilding( taskModifier, id )) )
					{
						task.AddProgress( amt );
					}
				}
				else if ( task.taskData.target == "Business" )
				{
					if ( protoData is ProtoBusiness )
					{
						task.AddProgress( amt );
					}
				}
				else if ( task.taskData.target == "House" )
				{
					if ( protoData is ProtoHouse )
					{
						task.AddProgress( amt );
					}
				}
				else if ( task.taskData.target == "Decoration" )
				{
					if ( protoData is ProtoDecoration )
					{
						task.AddProgress( amt );
					}
				}
			}
		}
	}

	/// <summary>
	/// An "Id" task matches when the named building's nextLevelId equals the new building's id, so
	/// only the single step from that building counts. Targets other than Id, Business and House
	/// get no progress here.
	/// </summary>
	void OnBuildingUpgraded( UpgradeableBuilding building, int upgradeLevel )
	{
		ProtoData data = building.BuildingData;
		foreach ( GoalsTask task in GetTasksForType( GoalTaskType.Upgrade ) )
		{
			if ( task.taskData.target == "Id" )
			{
				string buildingID = task.taskData.targetModifier;
				IProtoUpgradeable upgradeableData = SVProtoDatabase.GetDataByTypeAndId<IProtoUpgradeable>( buildingID );
				if ( upgradeableData.nextLevelId == data.id )
				{
					task.AddProgress( 1 );
				}
			}
			else if ( task.taskData.target == "Business" )
			{
				if ( data is ProtoBusiness )
				{
					task.AddProgress( 1 );
				}
			}
			else if ( task.taskData.target == "House" )
			{
				if ( data is ProtoHouse )
				{
					task.AddProgress( 1 );
				}
			}
		}
	}

	void OnBuildingHarvested( HarvestableBuilding harvestableBuilding )
	{
		AddAppropriateProgress( GoalTaskType.Harvest, harvestableBuilding.SourceId );
	}

	/// <summary>
	/// Matching uses the order's data id and not the building id. The building id only has to be
	/// non-empty.
	/// </summary>
	void OnProductionBuildingHarvested( ProductionBuilding building, ProductionBuildingOrder order )
	{
		string buildingID = building.SourceId;
		if ( !string.IsNullOrEmpty( buildingID ) )
		{
			foreach ( GoalsTask task in GetTasksForType( GoalTaskType.CollectGoods ) )
			{
				if ( task.taskData.target == "Id" && order.Data.id == task.taskData.targetModifier )
				{
					task.AddProgress( 1 );
				}
				
			}
		}
	}

	/// <summary>
	/// Fund tasks advance when a harvest timer starts, matched through the same id and category
	/// rules as building tasks.
	/// </summary>
	void OnHarvestTimerStarted( HarvestableBuilding harvestableBuilding )
	{
		AddAppropriateProgress( GoalTaskType.Fund, harvestableBuilding.SourceId );
	}

	/// <summary>
	/// Every EstablishFranchise task gains 1, and the event arguments are not read.
	/// </summary>
	void OnFranchiseCreated( object sender, FranchiseStatEventArgs e )
	{
		foreach ( GoalsTask task in GetTasksForType( GoalTaskType.EstablishFranchise ) )
		{
			task.AddProgress( 1 );
		}
	}

	/// <summary>
	/// A building placed from storage may match Id tasks for a lower-level building it upgrades
	/// from. A newly constructed building must match the id exactly.
	/// </summary>
	void OnBuildingConstructionFinished( ConstructableBuilding constBuilding, string buildingId )
	{
		bool isStrict = !constBuilding.PlacedFromStorage;
		AddAppropriateProgress( GoalTaskType.HaveBuilding, buildingId, 1, isStrict );
	}

	void OnBuildingStored( GameObject storedBuilding )
	{
		if ( storedBuilding == null )
		{
			return;
		}

		ConstructableBuilding constBuilding = storedBuilding.GetComponent<ConstructableBuilding>();

		if ( constBuilding == null )
		{
			return;
		}

		// Subtracts 1 from matching HaveBuilding tasks, using non-strict matching. AddProgress
		// keeps progress at 0 or above and ignores completed tasks.
		AddAppropriateProgress( GoalTaskType.HaveBuilding, constBuilding.Data.id, -1 );
	}

	void OnExpansionComplete( ExpansionEntity entity )
	{
		foreach ( GoalsTask task in GetTasksForType( GoalTaskType.Expand ) )
		{
			// One expansion advances both Expand and HaveExpansion tasks, and an empty target
			// accepts any expansion key.
			if( string.IsNullOrEmpty( task.taskData.target ) || entity.Key == task.taskData.target )
				task.AddProgress( 1 );
		}
		foreach ( GoalsTask task in GetTasksForType( GoalTaskType.HaveExpansion ) )
		{
			if( string.IsNullOrEmpty( task.taskData.target ) || entity.Key == task.taskData.target )
				task.AddProgress( 1 );
		}
	}

	/// <summary>
	/// Changes with reason "oops_grant" are never counted. The first change after a flush creates
	/// the lists and schedules the coroutine. Later changes look for an entry with the same item
	/// and inventory and append a new entry only if none exists.
	/// </summary>
	void OnResourceChanged( string inventoryName, string itemName, int amount, int delta, string reason )
	{
		if( reason == "oops_grant" )
			return;

		if( _deferredResourceChanges == null )
		{
			_deferredResourceChanges = new List<ProtoItemAmount>();
			_deferredResourceInventory = new List<string>();
			_deferredResourceChanges.Add( new ProtoItemAmount( itemName, delta ) );
			_deferredResourceInventory.Add( inventoryName );
			StartCoroutine( ProcessResourceChanges() );
		}
		else
		{
			bool found = false;
			for( int i = 0; i < _deferredResourceChanges.Count; ++i )
			{
				ProtoItemAmount item = _deferredResourceChanges[i];
				string inv = _deferredResourceInventory[i];
				if ( item.item == itemName && inv == inventoryName )
				{
					found = true;
					item.amount += delta;
					break;
				}
			}
			if ( !found )
			{
				_deferredResourceChanges.Add( new ProtoItemAmount( itemName, delta ) );
				_deferredResourceInventory.Add( inventoryName );
			}
		}
	}

	/// <summary>
	/// Yielding null waits one frame, so every change raised in the current frame is applied in a
	/// single flush.
	/// </summary>
	IEnumerator ProcessResourceChanges()
	{
		yield return null;
		FlushResourceChanges();
	}

	/// <summary>
	/// Can be called directly to apply pending changes early. The already scheduled coroutine then
	/// finds the list null and returns.
	/// </summary>
	public void FlushResourceChanges()
	{
		// if nothing has been deferred, just exit
		if( _deferredResourceChanges == null )
			return;

		for( int i = 0; i < _deferredResourceChanges.Count; ++i )
		{
			ProtoItemAmount resourceChange = _deferredResourceChanges[i];
			string itemName = resourceChange.item;
			int amount = resourceChange.amount;
			string inventoryName = _deferredResourceInventory[i];

			// ignore non-changes
			if( amount == 0 )
				continue;

			// check all specialist tasks to see if the resource change accomplishes a task
			foreach( GoalsTask task in GetTasksForType( GoalTaskType.HaveSpecialist ) )
			{
				// Specialist tasks count gains only.
				if( amount > 0 && task.taskData.target == "Id" )
				{
					string taskItem = task.taskData.targetModifier;
					if( taskItem == itemName )
					{
						task.AddProgress( amount );
					}
				}
			}

			// check all "HaveResource" tasks to see if the resource change accomplishes a task
			foreach( GoalsTask task in GetTasksForType( GoalTaskType.HaveResource ) )
			{
				if ( task.taskData.target == "Item" )
				{
					string taskItem = task.taskData.targetModifier;
					if( taskItem == itemName )
					{
						task.AddProgress( amount );
					}
				}
				else if ( task.taskData.target == "Inventory" )
				{
					string taskItem = task.taskData.targetModifier;
					if( taskItem == inventoryName )
					{
						task.AddProgress( amount );
					}
				}
			}

			foreach ( GoalsTask task in GetTasksForType( GoalTaskType.ResourceUpdate ) )
			{
				if( amount > 0 )
				{
					// Targets starting with Earn or Train, such as "EarnItem", count gains. The
					// continue skips the Spend check for them.
					if ( task.taskData.target.StartsWith( GoalsTask.TARGET_EARN ) || task.taskData.target.StartsWith( GoalsTask.TARGET_TRAIN ) )
					{
						if ( task.taskData.target.EndsWith( GoalsTask.TARGET_ITEM ) )
						{
							string taskItem = task.taskData.targetModifier;
							if( taskItem == itemName )
							{
								task.AddProgress( amount );
							}
						}
						else if ( task.taskData.target.EndsWith( GoalsTask.TARGET_INVENTORY ) )
						{
							string taskItem = task.taskData.targetModifier;
							if (taskItem == inventoryName)
							{
								task.AddProgress( amount );
							}
						}
						continue;
					}
				}
				// Spend targets count losses as positive progress: an amount of -50 adds 50.
				if ( amount < 0 && task.taskData.target.StartsWith( GoalsTask.TARGET_SPEND ) )
				{
					if ( task.taskData.target.EndsWith( GoalsTask.TARGET_ITEM ) )
					{
						string taskItem = task.taskData.targetModifier;
						if ( taskItem == itemName )
						{
							task.AddProgress( -amount );
						}
					}
					else if ( task.taskData.target.EndsWith( GoalsTask.TARGET_INVENTORY ) )
					{
						string taskItem = task.taskData.targetModifier;
						if ( taskItem == inventoryName )
						{
							task.AddProgress( -amount );
						}
					}
				}
			}
		}
		
		// Setting the list to null marks that nothing is pending, so the next change schedules a
		// new coroutine.
		_deferredResourceChanges.Clear();
		_deferredResourceChanges = null;
	}

	void OnNewRoadPlaced()
	{
		foreach( GoalsTask task in GetTasksForType( GoalTaskType.RoadPlaced ) )
		{
			task.AddProgress( 1 );
		}
	}

	/// <summary>
	/// Any rename adds 1, whatever the new name is.
	/// </summary>
	void OnCityNameChanged( string cityName )
	{
		foreach( GoalsTask task in GetTasksForType( GoalTaskType.NameCity ) )
		{
			task.AddProgress( 1 );
		}
	}

	void OnProductionBuildingOrderStarted( ProductionBuilding building, ProductionBuildingOrder order )
	{
		foreach( GoalsTask task in GetTasksForType( GoalTaskType.OrderGoods ) )
		{
			if ( task.taskData.target == "Id" && task.taskData.targetModifier == order.Data.id )
			{
				task.AddProgress( 1 );
			}
		}
	}

	/// <summary>
	/// Every VisitFriend task gains 1, and the visited player id is not read.
	/// </summary>
	void OnVisitFriend( string playerId )
	{
		foreach( GoalsTask task in GetTasksForType( GoalTaskType.VisitFriend ) )
		{
			task.AddProgress( 1 );
		}
	}

	void OnCityProjectCompleted( CityProject project )
	{
		// Every CityProjectCompleted task gains 1, whichever project finished.
		foreach( GoalsTask task in GetTasksForType( GoalTaskType.CityProjectCompleted ) )
		{
			task.AddProgress( 1 );
		}
	}

	void Festival_FestivalOpened ( Festival obj )
	{
		// Every OpenFestival task gains 1, whichever festival opened.
		foreach( GoalsTask task in GetTasksForType( GoalTaskType.OpenFestival ) )
		{
			task.AddProgress( 1 );
		}
	}

	#endregion

}
