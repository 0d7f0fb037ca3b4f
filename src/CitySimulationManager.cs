/*
 * Runs an automated play-through of the city while simulating. A master coroutine handles pause,
 * stop and reload requests, then gathers candidate actions from tracked simulation entities, the
 * market, land expansion, scrapping, specialist inventory, city projects and friend visits. The
 * current strategy picks one of them to execute, and CitySimulationSessionManager then advances
 * simulated time. Turning SimulationEnabled on runs the game clock ten times faster, hides
 * spawners according to the hide flags and holds a save-pause handle; OnStopping reverses this and
 * unsubscribes the handlers the coroutine subscribed. Player controls only set PlayerRequest,
 * which the loop consumes at the top of each iteration.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CitySimulationManager : MonoBehaviour
{
	/// <summary>
	/// Signature of the two static events, which the selection loop in SimulatorMasterCoroutine
	/// raises with the action it just tried.
	/// </summary>
	public delegate void SimulationActionHandler (CitySimulationAction action);
	
	public static event SimulationActionHandler OnSimulationActionFailed;
	public static event SimulationActionHandler OnSimulationActionPerformed;
	
	/// <summary>
	/// A pending request is read at the top of each master-loop iteration, not when it is set; None
	/// means nothing is pending.
	/// </summary>
	public enum PlayerRequestEnum
	{
		None,
		Pause,
		Stop,
		Reload,
	}
	
	public  bool		buildRoads = true;
	public  bool		buildFranchiseHQs = true;
	public  bool		upgradeBuilders = true;
	public  bool		buildGuild = false;
	public  bool		scrapBuildings = false;
	public  bool		upgradeBuildings = true;
	public  bool		upgradeProInv = true;
	public  bool		doCityEvents = true;
	public  bool		hidePeeps = true;
	public  bool		hideVehicles = true;
	public  bool		hideDoobers = true;
	public  bool		visitFriends = true;
	public  bool		freeBuildingUpgrades = false;
	public  bool		freeMarketPurchases = false;
	
	
	/// <summary>
	/// Only read here by AppendParametersToStatsCSV, which writes it into the stats output.
	/// </summary>
	public  int			franchiseFundingTimesPerDay = 4;	
	public  int			upgradeProInvWhenXRemains = 2;
	public  int			doCityEventsWhenXRemains = 1;
	
	[Range(0, 100)]
	public  int			decoBeforeHousePct = 50;
	
		
	[NonSerialized]
	public  bool		isPaused = false; 
	[NonSerialized]
	public  float		waitBetweenActions = 0f;
	/// <summary>
	/// Smallest positive wait reported by any simulation entity in the last gather pass, or 1 when
	/// none reported one; PassTime uses it to skip ahead when no action was taken.
	/// </summary>
	private int 		_minTimeTilNextHarvestSeconds = 0; 
	
	private string		_currentActiveString = string.Empty;
	
	private const float SIM_GAME_SPEED = 10.0f;
	
	public StrategyTypes					curStrategyType = StrategyTypes.Ranked;	
	public PlacementStyle					decoPlacementStyle = PlacementStyle.BestAOE;
	public PlacementStyle					housePlacementStyle = PlacementStyle.BestAOE;
	public PlacementStyle					businessPlacementStyle = PlacementStyle.BestAOE;
	
	private CitySimulationStrategy			_currentStrategy = null;
	private CitySimulationActionFactory		_actionFactory;
	/// <summary>
	/// Objects that carry at least one ISimulationEntity component, without duplicates; destroyed
	/// entries are pruned during the entity gather pass.
	/// </summary>
	private List<UnityEngine.GameObject>	_simulatorObjects = new List<UnityEngine.GameObject>();
	private List<CitySimulationAction>		_potentialActions = new List<CitySimulationAction>();
	
	public bool				IsSimulating { get; private set; }
	public bool				IsAwake { get; private set; }
	
	/// <summary>
	/// Static, so at most one save-pause handle exists across all instances; SetSavingDisabled is
	/// the only code that acquires or releases it.
	/// </summary>
	private static IDisposable	_blobPauseSaveHandler;
	
	[NonSerialized]
	public	CitySimulationAutomator		testAutomator = null;	
	
	[NonSerialized]
	public DateTime StartTime;
	[NonSerialized]
	public DateTime EndTime;
	
	public PlayerRequestEnum			PlayerRequest { get; private set; }
	
	private MarketDialog				_marketDialogue;
	private MarketCategory[]			_marketCategories;
	
	/// <summary>
	/// Counts requested road builds; the master loop consumes at most one per iteration, and only
	/// while buildRoads is set.
	/// </summary>
	private			 int				_pendingRoadBuildAttempts = 0;	
	/// <summary>
	/// Maps a spend reason to item name to the number of remove transactions, not the summed
	/// amount; UpdateSpecialistsSpentStats clears it.
	/// </summary>
	private Dictionary<string, Dictionary<string, int>>		_specialistSpendTypes;
	
	/// <summary>
	/// Returns the categories from the most recent market dialog that FetchActionsBuild opened, or
	/// from the prefab loaded in Awake before any pass.
	/// </summary>
	public MarketCategory[] MarketCategories
	{
		get
		{
			return _marketCategories;
		}
	}
	
	/// <summary>
	/// Loads the market prefab once so MarketCategories has a value before the first build pass. It
	/// subscribes to chunk loading so test data is applied after entities finish loading.
	/// </summary>
	private void Awake()
	{
		IsAwake = true;
		
		_marketDialogue = SVAssetManager.Load<MarketDialog>("Prefabs/UI/Market/CityMarketDialog");
		_marketCategories = _marketDialogue.GetComponentsInChildren<MarketCategory>(true);
		_specialistSpendTypes = new Dictionary<string, Dictionary<string, int>>();
		
		testAutomator = new CitySimulationAutomator();
				
		SVEntityChunkManager.LoadAddedEntitiesComplete += LoadAddedEntitiesCompleteHandler;
	}
	
	private void OnDestroy()
	{
		IsAwake = false;
		
		SVEntityChunkManager.LoadAddedEntitiesComplete -= LoadAddedEntitiesCompleteHandler;
	}
	
	public static CitySimulationManager Instance
	{
		get 
		{ 
			return SVSingleton<CitySimulationManager>.Get(); 
		}
	}
	
	public static bool SimulationEnabled
	{ 
		get
		{
			return CitySimulationManager.Instance.IsSimulating;
		}
		
		// Each hide flag only takes effect while simulating, so turning simulation off always
		// restores doobers, vehicles and peeps. For the same reason, time scale returns to 1 and
		// level-up dialogs are re-enabled.
		set
		{
			CitySimulationManager.Instance.IsSimulating	= value;
			
			InventoryHelper.DisableDoobers = value && CitySimulationManager.Instance.hideDoobers;
			
			CitySimulationManager.SetSavingDisabled(value);
			TrafficManager.Instance.DisableSpawningVehicles = value && CitySimulationManager.Instance.hideVehicles;
			PeepManager.Instance.DisablePeepSpawn = value && CitySimulationManager.Instance.hidePeeps;
			PlayerManager.Instance.enableLevelUpDialog = !value;			
			Time.timeScale = value ? SIM_GAME_SPEED : 1.0f;
			
		}
	}
	
	/// <summary>
	/// Repeated disable calls keep the first handle instead of acquiring another, and enabling is a
	/// no-op when no handle is held, so calls need not be balanced.
	/// </summary>
	public static void SetSavingDisabled(bool disable)
	{
		if(disable && _blobPauseSaveHandler == null)
		{
			_blobPauseSaveHandler = SVBlobSerializer.GetBlobSavePauseHandle();
		}
		else if(!disable && _blobPauseSaveHandler != null)
		{
			_blobPauseSaveHandler.Dispose();
			_blobPauseSaveHandler=null;
		}
	}
	
	/// <summary>
	/// Settings are validated before anything starts; on failure only an error is logged.
	/// </summary>
	public void StartSimulator()
	{
		if( !CitySimulationSessionManager.Instance.AreSettingsValid() )
		{
			Debug.LogError("Cannot start the simulation... some settings are wrong");
			return;
		}
		
		StartCoroutine( StartSimulatorCoroutine() );
	}
	
	IEnumerator StartSimulatorCoroutine()
	{		
		// The 0.1 s delay uses scaled time. The IsSimulating check after it means a second start
		// request made before the first takes effect does not launch a second master loop.
		yield return new UnityEngine.WaitForSeconds(0.1f);
		
		if(!Application.isPlaying || IsSimulating)
		{
			yield break;
		}
		
		StartCoroutine(SimulatorMasterCoroutine());		
		yield return null;
	}
	
	/// <summary>
	/// A pause only takes effect when the loop next checks PlayerRequest; an already pending Stop
	/// or Reload is not overwritten.
	/// </summary>
	public void PauseSimulator()
	{
		if(!Application.isPlaying) { return; }
		if(isPaused) { return; }
		
		if(PlayerRequest == PlayerRequestEnum.None)
		{
			PlayerRequest = PlayerRequestEnum.Pause;
		}
	}
	
	/// <summary>
	/// Unlike pausing, this clears isPaused at once, but only when no other request is pending.
	/// </summary>
	public void UnPauseSimulator()
	{
		if(!Application.isPlaying) { return; }
		if(!isPaused) { return; }
		
		if(PlayerRequest == PlayerRequestEnum.None)
		{
			isPaused = false;
		}
		
	}
	
	public void ReloadSimulator()
	{
		if(!Application.isPlaying) { return; }
		
		if(!isPaused)
		{
			isPaused = false;
		}
		
		// Reload overrides any pending request, including Stop.
		PlayerRequest = PlayerRequestEnum.Reload;
	}
	
	/// <summary>
	/// Stop may replace a pending Pause but never a pending Reload.
	/// </summary>
	public void StopSimulator()
	{
		if(!Application.isPlaying) { return; }
		if(!IsSimulating) { return; }
		
		if(PlayerRequest == PlayerRequestEnum.None || PlayerRequest == PlayerRequestEnum.Pause)
		{
			PlayerRequest = PlayerRequestEnum.Stop;
		}
	}
	
	/// <summary>
	/// Called by the master loop for both Stop and Reload. Setting SimulationEnabled to false here
	/// restores time scale, spawning and saving. It removes the same handlers the master coroutine
	/// added, then returns the camera to its default mode.
	/// </summary>
	void OnStopping()
	{
		EndTime = SVDateTime.Now;

		IsSimulating = false;
		isPaused = false;
		PlayerRequest = PlayerRequestEnum.None;
		
		CitySimulationStats.Instance.OnSessionOver ();
		
		SimulationEnabled = false;
		
		SVTransaction.OnSVTransactionAdd 	-= TransactionAddHandler;
		SVTransaction.OnSVTransactionRemove	-= TransactionRemoveHandler;
		
		UpgradeableBuilding.UpgradedBuildingStarted 				-= HandleBuildingUpgrade;
		SVLevelManager.ReachLevel																-= HandleLevelUp;
		GoalsTask.GoalTaskFinished									-= HandleTaskFinished;
		PlacementModeDelegator.Instance.BuildingReplaced 						-= HandleBuildingReplaced; 
		
		CityCameraController cityCameraController = Camera.main.GetComponent<CityCameraController>();
		if(cityCameraController!=null)
			cityCameraController.SetCameraMode(cityCameraController.GetComponent<CityDefaultCameraMode>() as CityCameraModeBase, false);
	}
	
	/// <summary>
	/// Rebuilds the tracked object list from every entity the entities manager visits, so it must
	/// run after SimulationEnabled is set and before the first gather pass.
	/// </summary>
	void InitSimulator()
	{
		_simulatorObjects.Clear();
		
		UpdateStrategy();
		if(_actionFactory == null)
		{
			_actionFactory = new CitySimulationActionFactory (this);
		}
		
		SVEntitiesManager.Instance.VisitEntities(
			(id, list) => 
			{
				foreach(var e in list)
				{
					TestAndStoreGameObject(e);
				}
			}
		);
		
		// Below level 2 the player is granted exactly the XP still missing. For example, a
		// requirement of 50 with 20 held adds 30.
		if(SVLevelManager.Instance.Level < 2)
		{
			ProtoLevel level = SVProtoDatabase.GetProtoLevelForLevel(2);
			if(level != null)
			{
				var currency = InventoryHelper.Currency;
				int currentAmt = currency.GetCount(SVLevelManager.Instance.XpCurrencyName);
				ProtoItemAmount currencyNeeded = new ProtoItemAmount(SVLevelManager.Instance.XpCurrencyName, level.xpRequirement - currentAmt);
				SVInventoryManager.Instance.Add(currency.GetName(), currencyNeeded.item, currencyNeeded.amount, "Simulator");			
			}				
		}
		
		// setup Builders
		if(upgradeBuilders && BuilderManager.Instance.CanPurchaseBuilder)
		{
			ProtoInventoryUpgrade nextUpgrade = BuilderManager.Instance.GetNextBuilderUpgrade();
			InventoryUpgradeManager.Instance.PurchaseInventoryUpgrade(nextUpgrade, true);
		}

		FranchiseDataManager.Instance.SetupSimulationData();
	}
	
	/// <summary>
	/// Polled each frame, so changing curStrategyType at runtime swaps the strategy even
	/// mid-session.
	/// </summary>
	void Update()
	{
		UpdateStrategy();
	}
	
	/// <summary>
	/// Subscribes the game-event handlers before InitSimulator, so buildings upgraded or replaced
	/// during setup are also tracked. One road build is requested up front.
	/// </summary>
	IEnumerator SimulatorMasterCoroutine()
	{
		SimulationEnabled = true;
		
		PlayerRequest = PlayerRequestEnum.None;
		
		StartTime = SVDateTime.Now;
		
		CitySimulationStats.Instance.OnSessionStart();
				
		SVTransaction.OnSVTransactionAdd 					+= TransactionAddHandler;
		SVTransaction.OnSVTransactionRemove					+= TransactionRemoveHandler;

		UpgradeableBuilding.UpgradedBuildingStarted 		+= HandleBuildingUpgrade;
		SVLevelManager.ReachLevel 											+= HandleLevelUp;
		GoalsTask.GoalTaskFinished											+= HandleTaskFinished; 
		PlacementModeDelegator.Instance.BuildingReplaced 					+= HandleBuildingReplaced;
		
		InitSimulator();
		
		RequestBuildRoads();
		
		while(true)
		{
			_currentActiveString = "Hold";
			
			// With automated tests remaining, Stop is turned into Reload and the loop re-runs at
			// once, so the Reload branch stops again and reloads the game.
			if(PlayerRequest == PlayerRequestEnum.Stop)
			{
				OnStopping();
				if(testAutomator.HasTestsRemaining())
				{
					PlayerRequest = PlayerRequestEnum.Reload;
					continue;
				}
				else
				{
					yield break;
				}
			}
			else if(PlayerRequest == PlayerRequestEnum.Pause)
			{
				PlayerRequest = PlayerRequestEnum.None;
				isPaused = true;
			}
			else if(PlayerRequest == PlayerRequestEnum.Reload)
			{
				OnStopping();
				
				SVGameManager.ResetUserBlob();
				SVGameLoadManager.Reload();
				
				yield break;
			}
			
			// While paused the loop yields one frame per pass but still checks requests, so Stop
			// and Reload are honoured during a pause.
			if(isPaused)
			{
			    yield return null;
			    continue;
			}
			
			// Build Roads
			if(_pendingRoadBuildAttempts > 0 && CitySimulationManager.Instance.buildRoads)
			{
				_pendingRoadBuildAttempts--;
				CitySimulationActionBuildRoads.BuildRoads();
			}
			
			// Each gather step below adds to this list, with a frame yield between steps to spread
			// the work across frames. The entity step runs first because it also refreshes
			// _minTimeTilNextHarvestSeconds.
			_potentialActions.Clear();
			
			FetchActionsFromSimulationEntities();
			
			yield return null;
			
			FetchActionsBuild();
			
			yield return null;
			
			FetchActionsExpand();
			
			yield return null;
			
			FetchActionsScrap();
			
			yield return null;
			
			FetchActionsUpgradeSpecialistInventory();
			
			yield return null;
			
			FetchActionsCityProjects();
			
			yield return null;
			
			FetchActionsVisitFriends();
			
			yield return null;

			CitySimulationAction selectedAction = null;
			// Candidates are tried until one succeeds. A failed one raises
			// OnSimulationActionFailed and is removed before the strategy is asked again, and a
			// null choice ends the search. selectedAction is null only when nothing was gathered
			// or the strategy declined; after a failed last attempt it still holds that action.
			while(_potentialActions.Count > 0)
			{
				_currentActiveString = "StrategySelect";
				yield return null;
				
				selectedAction = _currentStrategy.SelectAction(_potentialActions);
				if(selectedAction != null)
				{
					_currentActiveString = "ActionExecute - " + selectedAction.ToString();
					yield return null;
					if(selectedAction.Execute())
					{
						if(OnSimulationActionPerformed != null)
						{
							OnSimulationActionPerformed(selectedAction);
						}
						break;
					}
					else
					{
						if(OnSimulationActionFailed != null)
						{
							OnSimulationActionFailed(selectedAction);
						}
						
						_potentialActions.Remove(selectedAction);						
					}
				}
				else
				{
					break;	
				}
			}
			
			// WaitForSeconds counts scaled time, so with the simulation time scale of 10 a value
			// of 1 waits about 0.1 real seconds.
			if(CitySimulationManager.Instance.waitBetweenActions > 0f)
			{
				yield return new WaitForSeconds(CitySimulationManager.Instance.waitBetweenActions);
			}
			
			_currentActiveString = "PassTime - " + _minTimeTilNextHarvestSeconds;
			// Time advances after every iteration, whether or not an action ran.
			CitySimulationSessionManager.Instance.PassTime(selectedAction, _minTimeTilNextHarvestSeconds);
			yield return null;
		}
	}
	
	public void StorePotentialAction(CitySimulationAction newAction)
	{
		_potentialActions.Add(newAction);
	}
	
	void FetchActionsFromSimulationEntities()
	{
		_currentActiveString = "FetchActionsHarvestAndSupply";
		
		int minTimeTilNextHarvestSeconds = Int32.MaxValue;
		// Unity's null check is true for destroyed objects, so these are removed in place. The
		// index steps back so the next element is not skipped.
		for(int i=0; i < _simulatorObjects.Count; i++)
		{
			UnityEngine.GameObject gameObject = _simulatorObjects[i];
			if(_simulatorObjects[i] == null)
			{
				_simulatorObjects.RemoveAt(i);
				i--;
				continue;
			}
			
			Component[] components = gameObject.GetComponents(typeof(Component));
			foreach(var component in components)
			{
				ISimulationEntity simEntity = component as ISimulationEntity;
				if(simEntity != null)
				{
					simEntity.SimulationBuildActions(_actionFactory);
						
					int tilNextAction = simEntity.GetSecondsTilNextInteraction();
					// A result of -1 means the entity reports no upcoming interaction and is
					// ignored for the minimum.
					if(tilNextAction !=-1 && tilNextAction < minTimeTilNextHarvestSeconds)
					{
						minTimeTilNextHarvestSeconds = tilNextAction;
					}
				}
			}
		}
		
		// When no entity reported a wait, the value falls back to 1 second rather than staying at
		// Int32.MaxValue.
		if(minTimeTilNextHarvestSeconds == Int32.MaxValue)
		{
			minTimeTilNextHarvestSeconds = 1;
		}
		
		_minTimeTilNextHarvestSeconds = minTimeTilNextHarvestSeconds;
	}
	
	private void FetchActionsBuild()
	{
		_currentActiveString = "FetchActionsBuild";
		
		int cap = InventoryHelper.GetItemCap("Population");
		int curr = InventoryHelper.GetItemCount("Population");
		
		int buyableType = 0;
		// The categories and their controllers are made when the market opens, so it is opened
		// for the pass and closed after it.
		GameObject market = SVUIManager.Instance.OpenDialogByProtoId(MarketDialog.DIALOG_PROTO_ID);
		_marketCategories = market.GetComponentsInChildren<MarketCategory>(true);
		foreach(MarketCategory mCat in this._marketCategories)
		{
			var protoBuildables = mCat.marketControllerForCategory.GetMarketInfosForCategory(mCat);
			foreach(var proto in protoBuildables)
			{
				var buildable = proto as IProtoBuildable;
				
				// skip block if no builders
				if(!BuilderManager.Instance.IsBuilderAvailable(buildable))
				{
					continue;
				}
				
				// isHouse is true only for house-group items while population is at or above its
				// cap, and is passed to DetermineBuyableType.
				bool isHouse = curr >= cap && proto.groupName == "house";
				
				// skip building franchise if asked
				if(proto.groupName == "franchise" && !CitySimulationManager.Instance.buildFranchiseHQs)
				{
					continue;
				}
				// skip building guild if asked
				else if(proto.groupName == "guild" && !CitySimulationManager.Instance.buildGuild)
				{
					continue;
				}
								
				// special case for buildings that should't be built
				if(proto.id.Contains("Road"))
				{
					continue;
				}

				// Only items the market reports as Buyable become build actions; any other buyable
				// type is dropped.
				if(MarketCard.DetermineBuyableType(proto, isHouse, proto.groupName, out buyableType) == MarketInfoBuyableType.Buyable)
				{
					_actionFactory.CreateBuildAction(proto);
				}
			}
		}
		market.GetComponent<SVDialog>().CloseDialog(true, true);
	}
	
	private void FetchActionsExpand()
	{
		_currentActiveString = "FetchActionsExpand";
		
		// At most one expansion action is offered per pass, chosen at random; the integer Range
		// excludes its upper bound, so every index is valid.
		List<ExpansionEntity> expandables = LandExpansionManager.Instance.GetPurchasableExpansionEntities();
		if(expandables == null || expandables.Count == 0)
		{
			return;
		}
		
		ExpansionEntity expandableObject = expandables[UnityEngine.Random.Range(0, expandables.Count)];
		_actionFactory.CreateExpansionAction(expandableObject);
	}
	
	private void FetchActionsUpgradeSpecialistInventory()
	{
		_currentActiveString = "FetchActionsUpgradeSpecialistInventory";
		
		// The upgrade is offered only when remaining specialist space is at or below
		// upgradeProInvWhenXRemains (default 2) and the next upgrade exists, is unlocked and has
		// costs.
		if(InventoryHelper.SpecialistInventory.GetTotalSpaceRemaining() <= CitySimulationManager.Instance.upgradeProInvWhenXRemains)
		{
			ProtoInventoryUpgrade nextUpgrade = InventoryUpgradeManager.Instance.GetNextUpgradeForInventory("Specialists");
			if (nextUpgrade!=null && nextUpgrade.investmentData.IsUnlocked() && nextUpgrade.investmentData.costs != null)
			{
				_actionFactory.CreateUpgradeSpecialistInventoryAction(nextUpgrade);
			}
		}
	}
	
	private void FetchActionsCityProjects()
	{
		_currentActiveString = "FetchActionsCityProjects";
		
		// Job board actions are offered on every pass; other city project actions only when
		// specialist space remaining is at or below doCityEventsWhenXRemains.
		CityProjectsManager.Instance.SimulatorCreateJobBoardActions(_actionFactory);
		
		if(InventoryHelper.SpecialistInventory.GetTotalSpaceRemaining() <= CitySimulationManager.Instance.doCityEventsWhenXRemains)
		{
			CityProjectsManager.Instance.SimulatorCreateActions(_actionFactory);
		}
	}
	
	private void FetchActionsVisitFriends()
	{
		_currentActiveString = "FetchActionsVisitFriends";
		
		// Visits are offered only while the flag is set, visits remain and Goods are below their
		// cap.
		if( CitySimulationManager.Instance.visitFriends
			&& NeighborVisitManager.Instance.GetNumVisitActionsRemaining() > 0
			&& InventoryHelper.GetItemCount("Goods") < InventoryHelper.GetItemCap("Goods")
			)
		{
			_actionFactory.CreateVisitFriendsAction();
		}
	}
	
	private void FetchActionsScrap()
	{
		if(!CitySimulationManager.Instance.scrapBuildings)
		{
			return;
		}
		
		_currentActiveString = "FetchActionScrap";
		
		GameObject objToScrap = null;
		IProtoMarketInfo protoMarketInfoToScrap = null;
		// Picks one house to scrap by keeping the cheapest seen so far. One with fewer cost
		// entries wins outright. With equal counts, per-entry CompareTo results of the candidate
		// against the kept one are summed; a positive sum keeps the current choice, and otherwise
		// the later house replaces it. So a sum of 0 favours the later house.
		foreach(var obj in _simulatorObjects)
		{					
			SVDataScript svData = obj.GetComponent(typeof(SVDataScript)) as SVDataScript;
			if(svData != null)
			{
				IProtoMarketInfo proto = svData.Data as IProtoMarketInfo;
				if(proto != null && proto.groupName == "house")
				{
					bool shouldScrap = true;
					if(protoMarketInfoToScrap != null)
					{
						
						if(protoMarketInfoToScrap.marketInvestment.costs.Length < proto.marketInvestment.costs.Length)
						{
							shouldScrap = false;	
						}
						else if(protoMarketInfoToScrap.marketInvestment.costs.Length == proto.marketInvestment.costs.Length)
						{
							int currPriority = 0;
							for(int i=0; i < protoMarketInfoToScrap.marketInvestment.costs.Length; i++)
							{
								currPriority += proto.marketInvestment.costs[i].CompareTo(protoMarketInfoToScrap.marketInvestment.costs[i]);
							}
							
							if(currPriority > 0)
							{
								shouldScrap = false;	
							}
						}
					}
					
					if(shouldScrap)
					{
						protoMarketInfoToScrap = proto;
						objToScrap = obj;
					}
				}
			}
		}
		
		if(objToScrap != null)
		{
			_actionFactory.CreateScrapAction(objToScrap);
		}
	}
	
	/// <summary>
	/// Null objects, objects already tracked and objects without any ISimulationEntity component
	/// are ignored.
	/// </summary>
	public void TestAndStoreGameObject(UnityEngine.GameObject newObj)
	{
		if(newObj == null)
		{
			return;
		}
		
		if(_simulatorObjects.Contains(newObj))
		{
			return;
		}
		
		// check if it implements our interface
		Component[] components = newObj.GetComponents(typeof(Component));
		foreach(var component in components)
		{
			ISimulationEntity simEntity = component as ISimulationEntity;
			if(simEntity != null)
			{
				_simulatorObjects.Add(newObj);
				break;
			}
		}
	}
	
	void TransactionAddHandler(string inventory, string item, int amount, string reason)
	{
		// Coins, goods, population, hearts and the XP currency are excluded by case-insensitive
		// name before any stat lookup.
		if( item.Equals(InventoryHelper.COINS_ITEM_NAME, StringComparison.OrdinalIgnoreCase)		||
			item.Equals(InventoryHelper.GOODS_ITEM_NAME, StringComparison.OrdinalIgnoreCase)		||
			item.Equals("Population", StringComparison.OrdinalIgnoreCase) 							||
			item.Equals("Hearts", StringComparison.OrdinalIgnoreCase)								||
			item.Equals(SVLevelManager.Instance.XpCurrencyName, StringComparison.OrdinalIgnoreCase) )
		{
			return;
		}
		
		string trackedStatString = "ItemGain_" + item;
		try
		{
			Stats stat = (Stats)System.Enum.Parse(typeof(Stats), trackedStatString);
		}
		catch(ArgumentException)
		{
		}
		
	}
	
	void TransactionRemoveHandler(string inventory, string item, int amount, string reason)
	{
		if( item.Equals(InventoryHelper.COINS_ITEM_NAME, StringComparison.OrdinalIgnoreCase)		||
			item.Equals(InventoryHelper.GOODS_ITEM_NAME, StringComparison.OrdinalIgnoreCase)		||
			item.Equals("Hearts", StringComparison.OrdinalIgnoreCase))
		{
			return;
		}
		
		// Enum.Parse throws ArgumentException when Stats has no member with this name, so only
		// items with an ItemSpent_ stat are counted. For example, two removals of item X for
		// reason R give R -> X -> 2.
		string trackedStatString = "ItemSpent_" + item;
		try
		{
			Stats stat = (Stats)System.Enum.Parse(typeof(Stats), trackedStatString);
			
			// if successfully parses, track it
			if(!_specialistSpendTypes.ContainsKey(reason))
			{
				_specialistSpendTypes.Add(reason, new Dictionary<string, int>());
			}
			
			Dictionary<string, int> itemDict = _specialistSpendTypes[reason];
			int val = 1;
			if (itemDict.ContainsKey(item))
				val = itemDict[item] + 1;
			itemDict[item] = val;			
			
		}
		catch(ArgumentException)
		{

		}
	}
	
	void HandleBuildingUpgrade(UpgradeableBuilding building, int level, bool isSkip)
	{
		if(null != building)
		{
			TestAndStoreGameObject(building.gameObject);
		}
	}
	
	void HandleBuildingReplaced(GameObject newBuilding)
	{
		TestAndStoreGameObject(newBuilding);		
	}
	
	void HandleLevelUp(int level)
	{
		MarketController.Instance.CheckForAndNotifyOfMarketUnlocks();
	}
	
	/// <summary>
	/// Completing the goal is deferred to the end of the frame instead of happening inside the
	/// task-finished callback.
	/// </summary>
	void HandleTaskFinished(GoalsTask task)
	{
		if(task.parentGoal.IsFinished())
		{
			StartCoroutine(DelayedCompleteGoal(task.parentGoal));
		}		
	}
	
	private IEnumerator DelayedCompleteGoal(GoalObject goal)
	{
		yield return new WaitForEndOfFrame();
		GoalsManager.Instance.CompleteGoal(goal);
	}
	
	/// <summary>
	/// Removes itself first, so test data is applied once per subscription made in Awake.
	/// </summary>
	private void LoadAddedEntitiesCompleteHandler()
	{
		SVEntityChunkManager.LoadAddedEntitiesComplete -= LoadAddedEntitiesCompleteHandler;
		
		testAutomator.ApplyTestData();
	}
	
	void UpdateStrategy()
	{
		// A strategy is built on first use or when the selected type changes; the old one is
		// destroyed before its replacement is created and initialised.
		if(_currentStrategy == null || _currentStrategy.StrategyType != this.curStrategyType)
		{
			if(_currentStrategy != null)
			{
				_currentStrategy.Destroy();
			}
			
			switch(this.curStrategyType)
			{
				case StrategyTypes.Ranked:
					_currentStrategy = new CitySimulationStrategy_Ranked();
					break;
				case StrategyTypes.Random:
					_currentStrategy = new CitySimulationStrategy_Random();
					break;				
			}
			
			_currentStrategy.Init();
		}
	}
	
	/// <summary>
	/// Returns an empty string until a strategy exists.
	/// </summary>
	public string GetNextActionString()
	{
		if(_currentStrategy != null)
		{
			return _currentStrategy.GetNextMoveString();	
		}
		return string.Empty;
	}
	
	public string GetPrevActionString()
	{
		if(_currentStrategy != null)
		{
			return _currentStrategy.GetPrevMoveString();	
		}
		return string.Empty;
	}
	
	public string CurrentActivityString()
	{
		return _currentActiveString;
	}
	
	public void MoveCameraToTarget(UnityEngine.GameObject obj)
	{
		CityCameraController cityCameraController = Camera.main.GetComponent<CityCameraController>();
		if(cityCameraController != null)
		{
			CitySimulatorCameraMode cameraMode = cityCameraController.GetComponent<CitySimulatorCameraMode>();
			if(cityCameraController.CameraMode != cameraMode)
			{	
				cityCameraController.SetCameraMode(cameraMode, false);	
			}
			
			// Passes the simulation speed constant to the zoom call.
			cameraMode.ZoomToTarget(obj.transform.position, 0, SIM_GAME_SPEED);
		}
	}
	
	public void RequestBuildRoads()
	{
		_pendingRoadBuildAttempts++;
	}
	
	/// <summary>
	/// Each reason must have a matching SpecialistSpentReason_ Stats member, or an error is logged
	/// naming the reason. The map is then replaced, so tallies start fresh after each call.
	/// </summary>
	public void UpdateSpecialistsSpentStats()
	{
		// add a stat marker for each type of reason specialists were spent
		foreach (var reason in _specialistSpendTypes.Keys)
		{
			var subDict = _specialistSpendTypes[reason];
			
			string trackedStatString = "SpecialistSpentReason_" + reason;
			
			try
			{
				Stats stat = (Stats)System.Enum.Parse(typeof(Stats), trackedStatString);
				
				foreach (var itemSpent in subDict.Keys)
				{
					var amount = subDict[itemSpent];
				}
				
			}
			catch(ArgumentException)
			{
				Debug.LogError("Specialists are getting spent in an untracked way. Add a new stat that matched the key! " + reason);
			}
		}
		
		_specialistSpendTypes = new Dictionary<string, Dictionary<string, int>>();		
	}
	
	/// <summary>
	/// Starts with a blank line, then appends one "Name: value" line per parameter.
	/// </summary>
	public void AppendParametersToStatsCSV(System.Text.StringBuilder sb)
	{
		sb.AppendLine();
		sb.AppendLine("Session Per Day: " + CitySimulationSessionManager.Instance.sessionsPerDay.ToString());
		sb.AppendLine("Session Time Minutes: " + CitySimulationSessionManager.Instance.sessionTimeMinutes.ToString());
		sb.AppendLine("Upgrade Builders: " + CitySimulationManager.Instance.upgradeBuilders.ToString());
		sb.AppendLine("Franchise Funded Times Per Day: " + CitySimulationManager.Instance.franchiseFundingTimesPerDay.ToString());
	}
}
