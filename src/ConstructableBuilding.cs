using System;
using System.Collections;
using System.Collections.Generic;
using Wellezo.Core.Util;

using UnityEngine;

public class ConstructableBuilding : MonoBehaviour, IUserBlobCallbacksBase, IUserBlobCallbacks2, IComponentInterface, ISimulationEntity, IBuilderConsumer, IRushable
{
	#region Constants
	
	/// <summary>
	/// Key for the restoring index in the blob data
	/// </summary>
	private const string RESTORE_AT_INDEX_KEY = "r";
	private const string SAVED_DATA_KEY = "d";
	
	/// <summary>
	/// Returned when the saved blob has no restore index.
	/// </summary>
	private const int NO_RESTORE_INDEX = -1;
	
	private const string NEEDS_REWARDS_GRANT = "rg";
	
	private const string RUSHED_KEY = "ff";
	private const string PLACED_FROM_STORAGE_KEY = "fs";
	private const string FROM_DATA_KEY = "fd";
	
	#endregion
	
	#region Instance Variables
	
	/// <summary>
	/// The stages of construction for this building
	/// </summary>
	private List<ConstructionStage> _constructionStages;
	
	/// <summary>
	/// The index of the current construction stage
	/// </summary>
	private int _currentStageIndex;
	
	/// <summary>
	/// Set when a stage finishes, and consumed by the end-of-frame poller that starts the stage at
	/// _currentStageIndex.
	/// </summary>
	private bool _startNextStage;
	
	#endregion
	
	#region Serialized Fields
	
	/// <summary>
	/// The construction stage sequence to use for construction instructions
	/// </summary>
	[SerializeField]
	public ConstructionStageSequence _constructionStageSequence;
	
	private ResourceGranterBuilding _resourceGranterBuilding;
	
	private SVTouchDelegate _touchDelegate;
	
	private MeshMergeableBuilding _meshMergeableBuilding;
	
	private SVObstruction _obstruction;
	
	private SVDataScript _dataScript;
	
	/// <summary>
	/// This flag survives save and restore so rewards are granted once, on completion.
	/// </summary>
	private bool _needsRewardGrant;
	
	#endregion
	
	#region Delegate Definitions
	
	/// <summary>
	/// Represents a delegate used for the ConstructionStageEvent
	/// </summary>
	public delegate void ConstructionStageEventHandler(string eventName, ConstructionStage stage);
	
	/// <summary>
	/// Represents a delegate used for ConstructionStarted and ConstructionFinished
	/// </summary>
	public delegate void ConstructionEventHandler();
	
	/// <summary>
	/// Represents a delegate used for BuildingConstructionStarted and BuildingConstructionFinished
	/// </summary>
	public delegate void BuildingConstructionEventHandler(ConstructableBuilding building, string buildingId);
	
	#endregion
	
	#region Event Handlers
	
	/// <summary>
	/// The construction stage event handler
	/// </summary>
	public event ConstructableBuilding.ConstructionStageEventHandler ConstructionStageEvent;
	
	/// <summary>
	/// The construction started event handler
	/// </summary>
	public event ConstructableBuilding.ConstructionEventHandler ConstructionStarted;
	
	/// <summary>
	/// The construction finished event handler
	/// </summary>
	public event ConstructableBuilding.ConstructionEventHandler ConstructionFinished;
	
	/// <summary>
	/// An event handler that is called after all normal processing for construction finished is complete.
	/// For internal Simulation System usage.
	/// </summary>
	public event ConstructableBuilding.ConstructionEventHandler PostConstructionFinished;
	
	/// <summary>
	/// The building construction started event handler
	/// </summary>
	public static event ConstructableBuilding.BuildingConstructionEventHandler BuildingConstructionStarted;
	
	/// <summary>
	/// Event handler fired after all constructable building processing for construction started has been processed.
	/// </summary>
	public static event ConstructableBuilding.BuildingConstructionEventHandler PostBuildingConstructionStarted;
	
	/// <summary>
	/// The building construction finished event handler
	/// </summary>
	public static event ConstructableBuilding.BuildingConstructionEventHandler BuildingConstructionFinished;
	
	private void RaiseConstructionStarted()
	{
		if (ConstructionStarted != null)
		{
			ConstructionStarted();
		}
	    // The static event is skipped when the building data cannot be found.
	    if (BuildingConstructionStarted != null && Data != null)
	    {
	        BuildingConstructionStarted(this, Data.id);
	    }
	}
	
	private void RaiseConstructionFinished()
	{
		// Set before any handler runs, so listeners already see construction as finished.
		FinishedPersistentConstruction = true;
		if (ConstructionFinished != null)
		{
			ConstructionFinished();
		}
	    if (BuildingConstructionFinished != null && Data != null)
        {
			BuildingConstructionFinished(this,  Data.id);
        }
	}
	
	/// <summary>
	/// The builder consumed start handler for builders.
	/// </summary>
	public event BuilderConsumerUpdateHandler StartedUsingBuilder;
	
	/// <summary>
	/// The builder consumer finish handler for builders.
	/// </summary>
	public event BuilderConsumerUpdateHandler FinishedUsingBuilder;
	
	#endregion
	
	#region Properties

	/// <summary>
	/// Gets a value indicating whether this building is constructing.
	/// </summary>
	/// <value>
	/// <c>true</c> if this instance is constructing; otherwise, <c>false</c>.
	/// </value>
	public bool Active {get; private set;}
	
	/// <summary>
	/// Gets a value indicating whether the construction was rushed.
	/// </summary>
	/// <value>
	/// <c>true</c> if the construction was rushed; otherwise, <c>false</c>.
	/// </value>
	public bool Rushed { get; private set; }

	/// <summary>
	/// Gets a value indicating whether the construction was performed on a building that was in the buildable
	/// storage list. It will have 0 construction time and is placed immediately.
	/// </summary>
	/// <value>
	/// <c>true</c> if the building was placed from storage; otherwise, <c>false</c>.
	/// </value>
	public bool PlacedFromStorage { get; private set; }
	
	/// <summary>
	/// Gets a value indicating that this building has finished potentially long running persistent
	/// construction operations.
	/// </summary>
	public bool FinishedPersistentConstruction { get; private set; }
	
	/// <summary>
	/// Gets the current construction stage
	/// </summary>
	/// <value>
	/// The current construction stage.
	/// </value>
	private ConstructionStage CurrentStage
	{
		get
		{
			ConstructionStage stage = null;
			
			// This returns null after construction finishes, because the list is then null.
			if(_constructionStages != null && _currentStageIndex < _constructionStages.Count)
			{
				stage = _constructionStages[_currentStageIndex];
			}
			
			return stage;
		}
	}
	
	/// <summary>
	/// Gets the construction stage sequence instance
	/// </summary>
	/// <value>
	/// The construction stage sequence instance.
	/// </value>
	public GameObject ConstructionSequenceInstance { get; private set; }

	
	/// <summary>
	/// Gets or sets the Wellezo data id of the resource or action this building constructable is from.
	/// (Actions and Resources both can have buildables)
	/// </summary>
	/// <value>
	/// The Wellezo data id for the calling resource or action.
	/// </value>
	public string FromData { get; private set; }
	
	/// <summary>
	/// Gets the data of this building from its data script.
	/// </summary>
	/// <value>
	/// The building data, or null if it is not available.
	/// </value>
	public ProtoData Data
	{
		get
		{
			// Unity's overloaded equality makes this true once the object is destroyed. Handlers
			// that fire afterwards get null instead of touching a destroyed object.
			if(this == null)
			{
				return null;
			}
			
			if(_dataScript == null)
			{
				// Cached on first use. While no data script exists, every access logs an error.
				_dataScript = gameObject.GetComponent<SVDataScript>();
			}
			
			ProtoData data = null;
			
			if(_dataScript != null)
			{
				data = _dataScript.Data;
			}
			else
			{
				Debug.LogError("Couldn't get data to construct building " + gameObject.name);
			}
			
			return data;
		}
	}
	
	#endregion
	
	#region Component Lifecycle
	
	/// <summary>
	/// Awake is called by Unity automatically when the game object is created
	/// </summary>
	public void Awake()
	{
		SVGameManager.Instance.RegisterComponentForUserBlob(this);
		Active = false;
		Rushed = false;
		PlacedFromStorage = false;
		FinishedPersistentConstruction = false;
		
		SVVisitModeManager.VisitModeChanged += OnVisitModeChanged;
	}
	
	/// <summary>
	/// OnDestroy is called by Unity automatically when the game object is destroyed
	/// </summary>
	public void OnDestroy()
	{
		// Static events would keep this instance alive and calling back if it is destroyed
		// mid-construction.
		AreaOfEffectManager.OnGlobalAreaOfEffectAdded -= HandleAreaOfEffectBuildingTimerChanged;
		AreaOfEffectManager.OnGlobalAreaOfEffectRemoved -= HandleAreaOfEffectBuildingTimerChanged;
		
		SVVisitModeManager.VisitModeChanged -= OnVisitModeChanged;
	}
	
	#endregion
	
	#region Blob Storage
	
	/// <summary>
	/// Gets the blob data to save.
	/// </summary>
	/// <returns>
	/// The blob data to save.
	/// </returns>
	public BlobSaveDictionary GetBlobDataToSave()
	{
		BlobSaveDictionary blob = null;

		if(Active == true)
		{
			// Only the first stage at or after the current index that saves state is stored, and
			// restore resumes there. For [Tap(no save), Build(saves)] at index 0, index 1 is
			// saved, so a reload skips the Tap stage. If no remaining stage saves state, null is
			// returned and nothing is restored.
			for(int i = _currentStageIndex; i < _constructionStages.Count; ++i)
			{
				ConstructionStage stage = _constructionStages[i];
				
				if(stage.ShouldSaveState)
				{
					blob = new BlobSaveDictionary();
					
					BlobSaveDictionary stageData = stage.GetSaveData();
					
					if(stageData != null)
					{
						blob.Add(SAVED_DATA_KEY, stageData);
					}
					
					blob.Add(RESTORE_AT_INDEX_KEY, i);
					blob.Add(NEEDS_REWARDS_GRANT, _needsRewardGrant);
					if (Rushed)
					{
						// Flags are written only when set, and each default on restore matches the
						// absent key.
						blob.Add(RUSHED_KEY, Rushed);
					}
					if (PlacedFromStorage)
					{
						blob.Add(PLACED_FROM_STORAGE_KEY, PlacedFromStorage);
					}
					if (!string.IsNullOrEmpty(FromData))
					{
						blob.Add(FROM_DATA_KEY, FromData);
					}
					
					break;
				}
			}
		}
		
		return blob;
	}
	
	/// <summary>
	/// Restores the blob data.
	/// </summary>
	/// <param name='dict'>
	/// The dictionary where the data to restore is stored.
	/// </param>
	public void RestoreFromBlobData(Dictionary<string, object> dict)
	{
		// A missing index means nothing was saved mid-construction, and the building is not
		// restarted.
		int restoreIndex = dict.GetOrDefaultInt32(RESTORE_AT_INDEX_KEY, NO_RESTORE_INDEX);

		if(restoreIndex != NO_RESTORE_INDEX)
		{
			// When the key is absent, rewards are still owed on completion.
			_needsRewardGrant = dict.GetOrDefaultBoolean(NEEDS_REWARDS_GRANT, true);
			Rushed = dict.GetOrDefaultBoolean(RUSHED_KEY, false);
			PlacedFromStorage = dict.GetOrDefaultBoolean(PLACED_FROM_STORAGE_KEY, false);
			FromData = dict.GetOrDefaultString(FROM_DATA_KEY, null);
			Dictionary<string, object> stageDict = dict.GetDictionary(SAVED_DATA_KEY);
			StartConstruction(restoreIndex, stageDict);
		}
	}
	
	#endregion
	
	#region Methods
	
	/// <summary>
	/// Starts the construction.
	/// </summary>
	/// <param name='grantRewards'>
	/// Grant rewards.
	/// </param>
	public void StartConstruction(bool grantRewards)
	{
		StartConstruction(grantRewards, null);
	}
	
	/// <summary>
	/// Starts the construction.
	/// </summary>
	/// <param name="grantRewards">Grant rewards.</param>
	/// <param name="fromData">
	/// A reference to the Wellezo Data that this building is from.  Can be an Action or Resource.
	/// </param>
	public void StartConstruction(bool grantRewards, string fromData)
	{
		_needsRewardGrant = grantRewards;
		FromData = fromData;
		// _obstruction is looked up inside StartConstruction(0), so Add must follow it. The
		// restore path calls the private overload directly and never adds the obstruction.
		StartConstruction(0);
		
		if(_obstruction != null)
		{
			_obstruction.Add();
		}
	}
	
	/// <summary>
	/// Starts the rushed construction. This differs from StartConstruction
	/// because it will fire the appropriate events to notify that construction has
	/// begun, but the rush was performed before any other user input happens. This
	/// is used when prebuilt buildings are placed or new buildings are created using
	/// gems or coins.
	/// </summary>
	/// <param name='grantRewards'>
	/// Grant rewards.
	/// </param>
	public void StartRushedConstruction(bool grantRewards)
	{
		StartRushedConstruction(grantRewards, null);
	}
	
	/// <summary>
	/// Starts the rushed construction. This differs from StartConstruction
	/// because it will fire the appropriate events to notify that construction has
	/// begun, but the rush was performed before any other user input happens. This
	/// is used when prebuilt buildings are placed or new buildings are created using
	/// gems or coins.
	/// </summary>
	/// <param name="grantRewards">Grant rewards.</param>
	/// <param name="fromData">
	/// A reference to the Wellezo Data that this building is from.  Can be an Action or Resource.
	/// </param>
	public void StartRushedConstruction(bool grantRewards, string fromData)
	{
		// Set before starting so the started events and the save request already see the rushed
		// state.
		Rushed = true;
		StartConstruction(grantRewards, fromData);
	}
	

	/// <summary>
	/// Starts the construction from the buildable storage list.  This will give the illusion that
	/// the building is constructed at 0 time.
	/// </summary>
	public void StartFromStorageConstruction()
	{
		StartFromStorageConstruction(0);
	}

	
	/// <summary>
	/// Starts the construction from the buildable storage list.  This method will allow the building
	/// to use the overriden construction time.
	/// </summary>
	public void StartFromStorageConstruction(int buildTime)
	{
		PlacedFromStorage = true;
		// A build time of 0 is treated as an instant placement. Any other value overrides only the
		// first BuildConstructionStage, even if it is not the current one. Rewards are never
		// granted for storage placement.
		Rushed = (buildTime == 0);

		StartConstruction(false, null);

		if(Rushed == false)
		{
			for(int i = 0, stage_count = _constructionStages.Count; i< stage_count; i++)
			{
				// modify the first build time encountered.
				BuildConstructionStage newStage = _constructionStages[i] as BuildConstructionStage;

				if(newStage != null)
				{
					newStage.SetSpecificBuildTime(buildTime);
					break;
				}
			}
		}
	}

	/// <summary>
	/// Starts the construction.
	/// </summary>
	/// <param name="stageIndex">
	/// Stage index to start at.
	/// </param>
	/// <param name="runData">
	/// Run data.
	/// </param>
	private void StartConstruction(int stageIndex, Dictionary<string, object> runData = null)
	{
		Active = true;
		// The index starts at 0 and is walked up to stageIndex so every earlier stage gets Skip
		// called in order, even when restoring mid-construction.
		_currentStageIndex = 0;
		_startNextStage = false;
		FinishedPersistentConstruction = false;
		
		_resourceGranterBuilding = _resourceGranterBuilding ?? gameObject.GetComponent<ResourceGranterBuilding>();
		// While under construction, the granter uses the resources of the action or resource the
		// building came from.
		if (_resourceGranterBuilding != null && !string.IsNullOrEmpty(FromData))
		{
			IProtoResourceGranter resourceGranter = SVProtoDatabase.GetDataByTypeAndId<IProtoResourceGranter>(FromData);
			if (resourceGranter != null)
			{
				_resourceGranterBuilding.SetGrantedResources(resourceGranter.grantedResources);
			}
		}
		
		_touchDelegate = _touchDelegate ?? gameObject.GetComponent<SVTouchDelegate>();
		if(_touchDelegate != null)
		{
			_touchDelegate.enabled = false;
		}
		
		_meshMergeableBuilding = _meshMergeableBuilding ?? gameObject.GetComponent<MeshMergeableBuilding>();
		if(_meshMergeableBuilding != null)
		{
			_meshMergeableBuilding.DisableMeshMergeObjects();
		}
		
		_obstruction = _obstruction ?? gameObject.GetComponent<SVObstruction>();
		
		// The touch delegate and mesh merging are handled separately and restored in
		// FinishConstruction.
		SVComponentUtil.DisableAllComponents(gameObject);
		
		CreateConstructionSequence();
		
		//restore to mid-construction
		while(_currentStageIndex < stageIndex)
		{
			if(CurrentStage != null)
			{
				CurrentStage.Skip();
			}
			else
			{
				// A missing stage stops the skipping early. The stage at this index is then run,
				// which logs a second error if it is also missing.
				Debug.LogError("Failed to skip stage at index " + _currentStageIndex + " !");
				break;
			}
			
			++_currentStageIndex;
		}
		
		RaiseConstructionStarted();
		
		StartConstructionStage(_currentStageIndex, runData);
		// The polling coroutine is hosted by the first stage's component rather than this one. It
		// ends once Active turns false. The sequence must yield at least one stage, or indexing
		// here throws.
		_constructionStages[0].StartCoroutine(this.CheckStartNextStage());

		// handle Buildings Timer AOE's
		AddBuildingTimerAOEListeners();
		
		if (PostBuildingConstructionStarted != null && Data != null)
		{
			PostBuildingConstructionStarted(this, Data.id);
		}
		
		SVGameManager.RequestSaveUserBlob();
	}

	/// <summary>
	/// Raises the visit mode changed event. This means that we are either going
	/// into or going out of visit mode.
	/// </summary>
	/// <param name="visitMode">If set to <c>true</c> visit mode.</param>
	private void OnVisitModeChanged(bool visitMode)
	{
		if(visitMode == false && Active)
		{
			// If a poller is already running, a second one is harmless. Whichever sees the flag
			// first clears it through StartConstructionStage.
			_constructionStages[0].StartCoroutine(this.CheckStartNextStage());		
		}
	}
	
	/// <summary>
	/// Starts the construction stage.
	/// </summary>
	/// <param name='stageIndex'>
	/// Stage index.
	/// </param>
	/// <param name='runData'>
	/// Run data.
	/// </param>
	private void StartConstructionStage(int stageIndex, Dictionary<string, object> runData = null)
	{
		_currentStageIndex = stageIndex;
		_startNextStage = false;
		
		if(CurrentStage != null)
		{
			CurrentStage.Run(runData);
			
			// check for timer AOE boost.
			if (CurrentStage is BuildConstructionStage)
			{
				ApplyBuildingTimerBoostEffects();
			}
		}
		else
		{
			Debug.LogError("Failed to run stage at index " + _currentStageIndex + " !");
		}
		
		SVGameManager.RequestSaveUserBlob();
	}
	
	/// <summary>
	/// Checks at the end of every frame while constructing whether the next stage should be started.
	/// </summary>
	private IEnumerator CheckStartNextStage()
	{
		while( Active == true)
		{
			yield return new WaitForEndOfFrame();
			if(_startNextStage == true)
			{
				StartConstructionStage(_currentStageIndex);
			}
		}
	}
	
	/// <summary>
	/// Finish the construction stage.
	/// </summary>
	/// <param name='stage'>
	/// Stage to finish.
	/// </param>
	public void FinishConstructionStage(ConstructionStage stage)
	{
		if(stage == CurrentStage)
		{
			// Invoke finds the method by name, so renaming FinishCurrentStage silently breaks this
			// path. With a single stage, finishing runs FinishConstruction, which nulls
			// _constructionStages. If that stage finishes from inside Run, doing it immediately
			// would clear the list before StartConstruction reaches the coroutine start that
			// indexes it, so the finish is deferred by 0.01 seconds.
			if(_currentStageIndex == 0 && _constructionStages.Count == 1)
			{
				Invoke("FinishCurrentStage", 0.01f);
			}
			else
			{
				FinishCurrentStage();
			}
		}
	}
	
	private void FinishCurrentStage()
	{
		CheckRaiseConstructionFinished(_currentStageIndex);
		// The next stage is not started here. Setting the flag lets the end-of-frame poller start
		// it, so a stage finishing inside its own callbacks never runs its successor in the same
		// call stack.
		if(_currentStageIndex + 1 < _constructionStages.Count)
		{
			++_currentStageIndex;
			_startNextStage = true;
		}
		else
		{
			FinishConstruction();
		}
	}
	
	/// <summary>
	/// Finishes the construction.
	/// </summary>
	private void FinishConstruction()
	{
		// Resetting PlacedFromStorage makes IsBuilderRequired true again from here on.
		Active = false;
		Rushed = false;
		PlacedFromStorage = false;
		
		Destroy(ConstructionSequenceInstance);
		
		_constructionStages.Clear();
		_constructionStages = null;
		
		// Components are re-enabled before rewards are granted and before PostConstructionFinished
		// listeners run.
		SVComponentUtil.EnableAllComponents(gameObject);
		
		GrantRewards();
		
		if(_touchDelegate != null)
		{
			_touchDelegate.enabled = true;
		}
		
		if(_meshMergeableBuilding != null)
		{
			_meshMergeableBuilding.ReenableMeshMergeObjects();
		}

		if (PostConstructionFinished != null)
		{
			PostConstructionFinished();
		}
		
		RemoveBuildingTimerAOEListeners();
		
		SVGameManager.RequestSaveUserBlob();
	}
	
	/// <summary>
	/// Grants the rewards.
	/// </summary>
	public void GrantRewards()
	{
		ProtoData data = this.Data;

		if(_needsRewardGrant)
		{
			// Cleared before granting, so a repeated call adds no items.
			_needsRewardGrant = false;
			
			if(data is IProtoBuildable)
			{
				IProtoBuildable BuildingData = data as IProtoBuildable;
				
				ProtoInvestment investmentData = BuildingData.investmentData;
				if (investmentData.rewards != null) 
				{
					InventoryHelper.AddItems(investmentData.rewards, "Construction Rewards", HudResourceUpdateActionType.None, string.Empty);
				}
			}
		}
		
		// Runs even when no reward is owed. It replaces any granted resources set from FromData at
		// start with those of the building's own data.
		IProtoResourceGranter resourceGranter = data as IProtoResourceGranter;
		if (resourceGranter != null && _resourceGranterBuilding != null)
		{
			_resourceGranterBuilding.SetGrantedResources(resourceGranter.grantedResources);
		}
	}
	
	/// <summary>
	/// Handles the area of effect building timer changed.
	/// </summary>
	/// <param name='areaOfEffect'>
	/// Area of effect.
	/// </param>
	private void HandleAreaOfEffectBuildingTimerChanged(AreaOfEffect areaOfEffect)
	{
		// Static AOE events can reach a destroyed instance, and Active filters out finished ones.
		if (this != null && Active && (areaOfEffect.aoeType == AreaOfEffectType.BUILDING_TIMER))
		{
			ApplyBuildingTimerBoostEffects();
		}
	}
	
	/// <summary>
	/// Applies the building timer bonus.
	/// </summary>
	private void ApplyBuildingTimerBoostEffects()
	{
		if (CurrentStage == null) return;
		BuildConstructionStage stage = CurrentStage as BuildConstructionStage;
		if (stage != null)
		{
			// The total global bonus is recomputed and reapplied whenever a build stage starts or
			// a building-timer AOE is added or removed.
			float bonus = AreaOfEffectManager.GetTotalGlobalBonus(AreaOfEffectType.BUILDING_TIMER);
			stage.ApplyBuildTimeAoEBoost(bonus);
		}
	}
	
	/// <summary>
	/// Removes the building timer AOE listeners.
	/// </summary>
	private void RemoveBuildingTimerAOEListeners()
	{
		AreaOfEffectManager.OnGlobalAreaOfEffectAdded -= HandleAreaOfEffectBuildingTimerChanged;
		AreaOfEffectManager.OnGlobalAreaOfEffectRemoved -= HandleAreaOfEffectBuildingTimerChanged;
	}
	
	/// <summary>
	/// Adds the building timer AOE listeners.
	/// </summary>
	private void AddBuildingTimerAOEListeners()
	{
		AreaOfEffectManager.OnGlobalAreaOfEffectAdded += HandleAreaOfEffectBuildingTimerChanged;
		AreaOfEffectManager.OnGlobalAreaOfEffectRemoved += HandleAreaOfEffectBuildingTimerChanged;
	}
	
	#endregion
	
	#region Helpers
	
	/// <summary>
	/// Creates the construction sequence.
	/// </summary>
	private void CreateConstructionSequence()
	{
		if(ConstructionSequenceInstance == null)
		{
			// The sequence is created as a child and then moved to sit right after the building
			// under the same parent, so it is a sibling rather than a child.
			ConstructionSequenceInstance = NGUITools.AddChild(gameObject, _constructionStageSequence.gameObject);
			ConstructionSequenceInstance.name = _constructionStageSequence.gameObject.name;
			ConstructionSequenceInstance.transform.parent = gameObject.transform.parent;
			ConstructionSequenceInstance.transform.SetSiblingIndex(gameObject.transform.GetSiblingIndex() + 1);
			
			_constructionStages = new List<ConstructionStage>();
			
			ConstructionStage[] stages = ConstructionSequenceInstance.GetComponent<ConstructionStageSequence>().GetStages();
			
			foreach(ConstructionStage stage in stages)
			{
				stage.constructableBuilding = this;
				stage.ConstructionStageEvent += ConstructionStageEventOccurred;
				
				_constructionStages.Add(stage);
			}
			
			// Copy the zui hold to edit to the instance.
			{
				HoldToEdit constructionHoldToEdit = ConstructionSequenceInstance.GetComponent<HoldToEdit>();
				
				// The hold-to-edit behavior is copied only when the building has one and the
				// sequence has a touch delegate to register it with.
				if(constructionHoldToEdit == null && gameObject.GetComponent<HoldToEdit>() != null)
				{
					SVTouchDelegate sequenceTouchDelegate = ConstructionSequenceInstance.GetComponent<SVTouchDelegate>();

					if(sequenceTouchDelegate != null)
					{
						constructionHoldToEdit = ConstructionSequenceInstance.AddComponent<HoldToEdit>();
						sequenceTouchDelegate.TouchBehaviors.Add(constructionHoldToEdit);
					}
				}
				
				if(constructionHoldToEdit != null)
				{
					constructionHoldToEdit.constructableBuilding = this;
					constructionHoldToEdit.dataScript = gameObject.GetComponent<SVDataScript>();
				}
			}
		}
	}
	
	/// <summary>
	/// Get the seconds left to construct
	/// </summary>
	/// <returns>
	/// The time left.
	/// </returns>
	public long GetTimeLeft()
	{
		var seconds = 0;
		if( _constructionStages != null )
		{
			for(int i = this._currentStageIndex; i < _constructionStages.Count; i++)
			{
				ConstructionStage stage = _constructionStages[i];
				IRushable rushStage = stage as IRushable;
                
			 	if(rushStage != null)
				{
					// The current stage counts its remaining time, and later stages count their
					// full time. With 30 seconds left now and a later 120-second stage, the result
					// is 150. Stages that are not rushable add nothing.
					seconds += (i == _currentStageIndex) ? rushStage.TimeLeft() : rushStage.TotalTime();
				}
			}
		}
		return seconds;
	}
	
	/// <summary>
	/// Gets the construction game object.
	/// </summary>
	/// <returns>
	/// The construction game object.
	/// </returns>
	public GameObject GetConstructionGameObject()
	{
		if(CurrentStage == null)
		{
			return null;
		}
		
		return CurrentStage.CachedStageSequence;
	}
	
	/// <summary>
	/// Constructions the stage event occurred.
	/// </summary>
	/// <param name='eventName'>
	/// Event name.
	/// </param>
	/// <param name='stage'>
	/// Stage.
	/// </param>
	private void ConstructionStageEventOccurred(string eventName, ConstructionStage stage)
	{
		if(ConstructionStageEvent != null)
		{
			ConstructionStageEvent(eventName, stage);
		}
	}

	/// <summary>
	/// Checks the raise construction finished.
	/// Raises the construction finished event if there isn't another construction stage that
	/// has not yet saved its data.
	/// </summary>
	/// <param name='fromStage'>
	/// From stage.
	/// </param>
	private void CheckRaiseConstructionFinished(int fromStage)
	{
		// Construction counts as finished once the finishing stage saves state (or is the first)
		// and no later stage saves state, since a reload would not resume anything. For stages
		// [Build(saves), Anim(no save)], finishing Build raises the event while Anim still runs.
		if(_constructionStages[fromStage].ShouldSaveState || fromStage == 0)
		{
			bool backlogged = false;
			for(int i = fromStage + 1; i < _constructionStages.Count; ++i)
			{
				if(_constructionStages[i].ShouldSaveState)
				{
					backlogged = true;
					break;
				}
			}
			
			if(!backlogged)
			{
				RaiseConstructionFinished();
			}
		}
	}

	/// <summary>
	/// Test if we can rush.
	/// </summary>
	/// <returns>
	/// <c>true</c> if the current stage can be rushed; otherwise, <c>false</c>.
	/// </returns>
	public bool CanRush()
	{
		bool canRush = false;

		IRushable rushStage = CurrentStage as IRushable;

		if(rushStage != null)
		{
			canRush = rushStage.CanRush();
		}

		return canRush;
	}

	/// <summary>
	/// Gets the seconds left in the current stage.
	/// </summary>
	public int TimeLeft()
	{
		int timeLeft = 0;

		IRushable rushStage = CurrentStage as IRushable;

		if(rushStage != null)
		{
			int maxTime = rushStage.TimeLeft();
			// Negative remaining time is reported as 0.
			timeLeft = Mathf.Max(maxTime, 0);
		}

		return timeLeft;
	}

	/// <summary>
	/// Gets the total seconds of the current stage.
	/// </summary>
	public int TotalTime()
	{
		int totalTime = 0;
		
		IRushable rushStage = CurrentStage as IRushable;

		if(rushStage != null)
		{
			int maxTime = rushStage.TotalTime();
			// This is never below 1 while a rushable stage is current, and 0 when there is none.
			totalTime = Mathf.Max(maxTime, 1);
		}

		return totalTime;
	}

	/// <summary>
	/// Rushes the current stage.
	/// </summary>
	public void Rush()
	{
		Rushed = true;
		CurrentStage.Rush();
	}
	#endregion

	#region Builder Handlers
	/// <summary>
	/// Gets the buildable data.
	/// </summary>
	/// <value>The buildable data.</value>
	public IProtoBuildable BuildableData
	{
		get
		{
			return Data as IProtoBuildable;
		}
	}

	/// <summary>
	/// Determines whether this instance is builder required.
	/// </summary>
	/// <returns><c>true</c> if this instance is builder required; otherwise, <c>false</c>.</returns>
	public bool IsBuilderRequired()
	{
		// Buildings placed from storage never occupy a builder.
		return !PlacedFromStorage;
	}

	/// <summary>
	/// Raises the started using builder event.
	/// </summary>
	public void RaiseStartedUsingBuilder()
	{
		if(IsBuilderRequired() && StartedUsingBuilder != null)
		{
			StartedUsingBuilder();
		}
	}

	/// <summary>
	/// Raises the finished using builder event.
	/// </summary>
	public void RaiseFinishedUsingBuilder()
	{
		if(IsBuilderRequired() && FinishedUsingBuilder != null)
		{
			FinishedUsingBuilder();
		}		
	}
	#endregion

	#region Simulation Helpers

	/// <summary>
	/// Simulations the build actions.  This involves completing the construction of the current stage
	/// if it is a tap construction stage.
	/// </summary>
	/// <param name="factory">Factory.</param>
	public void SimulationBuildActions(CitySimulationActionFactory factory)
	{
		// Only tap stages need a simulated action; timed stages finish on their own.
		if( (null != CurrentStage) && (CurrentStage is TapConstructionStage) )
		{
			factory.CreateCompleteConstructionAction(this);
		}
	}

	/// <summary>
	/// Simulations the execute action.
	/// </summary>
	/// <returns>The execute action.</returns>
	/// <param name="userData">The user data, which is ignorable in this case.</param>
	public GameObject SimulationExecuteAction(int userData = 0)
	{
		// Finishes a tap construction stage; no game object is returned.
		if( (null != CurrentStage) && (CurrentStage is TapConstructionStage) )
		{
			CurrentStage.Finish();
		}

		return null;
	}

	/// <summary>
	/// Gets the seconds til next interaction.
	/// </summary>
	/// <returns>The seconds til next interaction.</returns>
	public int GetSecondsTilNextInteraction()
	{
		// Returns -1 when one second or less remains, meaning no timed interaction is pending.
		if (TimeLeft() > 1)
		{
			return TimeLeft();
		}else{
			return -1;
		}
	}

	/// <summary>
	/// Simulations the set the is selected.
	/// </summary>
	/// <param name="selected">If set to <c>true</c> selected.</param>
	public void SetSelectedState(bool selected)
	{
		BuildConstructionStage buildConstructionStage = CurrentStage as BuildConstructionStage;
		
		if(buildConstructionStage != null)
		{
			buildConstructionStage.SetSelectedState(selected);
		}
	}

	#endregion
}
