/*
 * Runs a repairable landmark from locked to repaired to boosted. Tapping it while locked opens a
 * cost dialog. Paying the costs, with a free builder, starts construction on the sibling
 * ConstructableBuilding, and that component's events move the state through TIMER_IN_PROGRESS and
 * WAIT_FOR_TAP to UNLOCKED. Once unlocked, a boost stores an end time. While that time lies ahead
 * the landmark is ACTIVE, shows a progress pick and plays a peep animation, and a once-a-second
 * coroutine later re-checks the state. Only the unlocked flag and the boost end time go into the
 * user blob, and Start rebuilds state and models from them.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Wellezo.Dravalin.ZLocalization;

[RequireComponent (typeof (PickDisplay))]
public class LandmarkBuilding : SVTouchBehavior, IUserBlobCallbacksBase, IUserBlobCallbacks2, IComponentInterface, IBoostable
{
	private const string BOOSTABLE_PICK_NAME = "boostableProgress";
	private const ActionBar.ButtonPosition ACTION_BAR_POSITION = ActionBar.ButtonPosition.Right;
	public const string UNLOCKED_DESCRIPTION_SUFFIX = "_description_unlocked";
	private const string BOOSTED_DESCRIPTION_SUFFIX = "_description_boosted";
	private const string UNREPAIRED_TRANSFORM_NAME = "unrepaired";
	
	/// <summary>
	/// Keys in the saved blob that RestoreFromBlobData reads back, so renaming one makes existing
	/// saves fall back to their defaults.
	/// </summary>
	private const string IS_UNLOCKED_KEY = "u";
	private const string BOOST_FINISH_TIME = "bf";
	
	private SVDataScript _data;
	private ProtoLandmark _landmarkData = null;
	private ActionBarController _actionBarController;
	private ConstructableBuilding _constructableBuilding;
	private GameObject _unrepairedModel;
	private PickDisplay _pickDisplay;
	private GuitarPickBoostable _pick;
	
	//Landmark building states.
	private LandmarkState _currentState;
	private bool _isUnlocked = false;

	/// <summary>
	/// A value of -1 means no boost is stored; CheckState and CanBoost treat it as an expired
	/// boost.
	/// </summary>
	private long _boostEndTime = -1;

	/// <summary>
	/// Static events, so a subscriber hears about every landmark and gets the instance as the
	/// argument.
	/// </summary>
	public static event System.Action<LandmarkBuilding> LandmarkRepaired;
	
	public static event System.Action<LandmarkBuilding, ProtoItemAmount[]> LandmarkRepairing;
	
	public static void RaiseLandmarkRepaired(LandmarkBuilding landmark)
	{
		if (LandmarkRepaired != null)
		{
			LandmarkRepaired(landmark);
		}
	}
	
	
	public static void RaiseLandmarkRepairing(LandmarkBuilding landmark, ProtoItemAmount[] costs)
	{
		if (LandmarkRepairing != null)
		{
			LandmarkRepairing(landmark, costs);
		}
	}
	
	/// <summary>
	/// Loads the proto lazily from SVDataScript, so it also works if read before Awake has filled
	/// _landmarkData.
	/// </summary>
	public ProtoLandmark Data
	{
		get
		{
			if(_landmarkData == null)
			{
				SVDataScript dataScript = gameObject.GetComponent<SVDataScript>();
				_landmarkData = dataScript.Data as ProtoLandmark;
			}
			
			return _landmarkData;
		}	
	}
	
	public bool IsUnlocked
	{
		get
		{
			return _isUnlocked;
		}
	}

	public void Awake()
	{
		_data = GetComponent<SVDataScript>();
		_landmarkData = _data.Data as ProtoLandmark;
		
		// Registering puts GetBlobDataToSave and RestoreFromBlobData into user blob saving and
		// loading.
		SVGameManager.Instance.RegisterComponentForUserBlob(this);	
		
		// The state stays LOCKED until construction events fire or CheckState finds the landmark
		// unlocked.
		_currentState = LandmarkState.LOCKED;

		_constructableBuilding = GetComponent<ConstructableBuilding>();
		if(_constructableBuilding != null)
		{
			// These handlers are removed again in OnDestroy, so the subscription pairs must stay
			// in step.
			_constructableBuilding.ConstructionStarted += OnConstructionStarted;
			_constructableBuilding.ConstructionStageEvent += OnConstructionStageStarted;
			_constructableBuilding.ConstructionFinished += OnConstructionFinished;
			_constructableBuilding.PostConstructionFinished += AfterConstructionFinshed;
		}

		_actionBarController = gameObject.GetComponent<ActionBarController>();
		if (_actionBarController != null)
		{
			_actionBarController.ActionBarSpawned += OnActionBarSpawned;
		}

		// The optional child named "unrepaired" is the broken model, shown instead of the real
		// model while the landmark is locked.
		Transform unrepairedTransform = transform.Find(UNREPAIRED_TRANSFORM_NAME);
		if (unrepairedTransform != null)
		{
			_unrepairedModel = unrepairedTransform.gameObject;
		}
	}
	
	void OnDestroy()
	{
		if(_constructableBuilding != null)
		{
			_constructableBuilding.ConstructionStarted -= OnConstructionStarted;
			_constructableBuilding.ConstructionStageEvent -= OnConstructionStageStarted;
			_constructableBuilding.ConstructionFinished -= OnConstructionFinished;
			_constructableBuilding.PostConstructionFinished -= AfterConstructionFinshed;
		}

		if (_actionBarController != null)
		{
			_actionBarController.ActionBarSpawned -= OnActionBarSpawned;
		}
	}

	void Start()
	{
		// Runs first, so a landmark restored as unlocked gets its ACTIVE or UNLOCKED state and
		// pick before any model swap.
		CheckState();

		// Models are swapped only when construction is neither running nor finished persistently,
		// so a landmark being repaired keeps its current model.
		if(_constructableBuilding != null && !_constructableBuilding.Active && !_constructableBuilding.FinishedPersistentConstruction)
		{
			// Building is locked, swap out the models.
			if (!IsUnlocked && _unrepairedModel != null)
			{
				ModelReference modelRef = GetComponent<ModelReference>();
				if(modelRef != null && modelRef.IsModelInstantiated)
				{
					modelRef.ModelInstance.SetActive(false);
				}

				_unrepairedModel.SetActive(true);
			}
		}
	}

	// Checks if the player tapped building
	public override bool OnTouch(SVGestureEvent gesture)
	{				
		bool handled = false;

		if(gesture is SVTapEvent)
		{
			switch (_currentState) 
			{
			// A tap is consumed only in LOCKED; every other state returns false and leaves the
			// gesture to other handlers.
			case LandmarkState.LOCKED:
				handled = true;
				OpenDialog();
				break;
					
			case LandmarkState.TIMER_IN_PROGRESS:
			case LandmarkState.WAIT_FOR_TAP:
			case LandmarkState.UNLOCKED:
			case LandmarkState.ACTIVE:
				break;
			
			case LandmarkState.UNINITIALIZED:
				Debug.LogError("Landmark " + _landmarkData.id + " is in uninitialized state");
				break;

			default:
				break;
			}
		}

		return handled;
	}
					
	/// <summary>
	/// The dialog's purchase callback runs RepairBuilding, which checks costs again, and the camera
	/// is centred on this landmark. A CenterOnSelect component is expected here, with no null
	/// check.
	/// </summary>
	private void OpenDialog()
	{
		CityUnlockPreReqDialog dialog = CityUnlockPreReqDialog.OpenLandmarkDialog(_landmarkData);
		dialog.SetPurchaseCallback(
			delegate 
			{
				RepairBuilding();
			});
		
		CenterOnSelect center = GetComponent<CenterOnSelect>();
		center.CenterCamera(false, true);
	}
	
	private void OnConstructionStarted()
	{
		_currentState = LandmarkState.TIMER_IN_PROGRESS;
	}
	
	/// <summary>
	/// A tap stage after unlocking does not move the state back to WAIT_FOR_TAP.
	/// </summary>
	private void OnConstructionStageStarted(string eventName, ConstructionStage stageStarted)
	{
		if (stageStarted is TapConstructionStage)
		{
			if (!_isUnlocked)
			{
				_currentState = LandmarkState.WAIT_FOR_TAP;
			}
		}
	}
	
	/// <summary>
	/// Sets the unlocked flag before CheckState. With no boost stored, the state stays UNLOCKED and
	/// any pick is removed. It then swaps the broken model for the real one and requests a save, so
	/// the unlocked flag persists.
	/// </summary>
	private void OnConstructionFinished()
	{
		_currentState = LandmarkState.UNLOCKED;
		_isUnlocked = true;
		CheckState();

		if (_unrepairedModel != null)
		{
			Destroy( _unrepairedModel );
		}

		ModelReference modelRef = GetComponent<ModelReference>();
		if (modelRef != null && modelRef.IsModelInstantiated)
		{
			modelRef.ModelInstance.SetActive(true);
		}

		SVUserBlobManager.RequestSaveUserBlob();
	}

	/// <summary>
	/// The repaired event fires from the post-construction step, after OnConstructionFinished has
	/// already updated the state and models.
	/// </summary>
	private void AfterConstructionFinshed()
	{
		RaiseLandmarkRepaired(this);
	}
	
	public void RepairBuilding()
	{
		CheckRequirementsAndUnlock(_landmarkData.investmentData.costs);
	}
	
	/// <summary>
	/// Repair needs at least one free builder and all items. On success it removes the items,
	/// raises LandmarkRepairing, tracks the click and starts construction, returning true. On
	/// failure, OutOfResources is told whether builders are missing. Its first callback retries
	/// with the same costs and its second reopens the dialog, and false is returned.
	/// </summary>
	protected bool CheckRequirementsAndUnlock(ProtoItemAmount[] costs)
	{
		bool buildersAvailable = BuilderManager.Instance.BuildersAvailable > 0;
		if(buildersAvailable && InventoryHelper.CheckItems(costs))
		{
			InventoryHelper.RemoveItems(costs, "repair_landmark", HudResourceUpdateActionType.Instant, string.Empty, null);
			RaiseLandmarkRepairing(this, costs);
			
			StatManager.Instance.TrackCount("board", "click", Data.groupName, "repair_landmark", Data.id, 1);
			StartLandmarkConstruction();
			return true;
		}
		else
		{
			InventoryHelper.OutOfResources(
				costs, 
				true, 
				!buildersAvailable, 
				"repair_landmark",
				delegate(int hcSpent, System.Collections.Generic.List<ProtoItemAmount> missingItems){CheckRequirementsAndUnlock(costs);}, 
				delegate(){ OpenDialog();},
				null,
				"purchase",
				null,
				null);
		}
		
		return false;
	}

	/// <summary>
	/// The obstruction, if any, is removed before the timed construction starts. A
	/// ConstructableBuilding is expected, with no null check.
	/// </summary>
	private void StartLandmarkConstruction()
	{
		SVObstruction obstruction = GetComponent<SVObstruction>();
		if(obstruction != null)
		{
			obstruction.Remove();
		}
		_constructableBuilding.StartConstruction(true);
	}
	
	/// <summary>
	/// Same as StartLandmarkConstruction, but it starts the rushed construction.
	/// </summary>
	private void UnlockLandmarkInstantly()
	{
		SVObstruction obstruction = GetComponent<SVObstruction>();
		if(obstruction != null)
		{
			obstruction.Remove();
		}
		_constructableBuilding.StartRushedConstruction(true);
	}

	// Sets pick and state variables if unblob gave us correct values
	private void CheckState()
	{
		// Does nothing while the landmark is locked. For example, an end time of 1000 at time 900
		// gives ACTIVE with a fresh pick and coroutine. At time 1000 or later it gives UNLOCKED,
		// with the pick and animation stopped.
		if (IsUnlocked)
		{
			if (_boostEndTime > SVTime.CurrentTime)
			{
				_currentState = LandmarkState.ACTIVE;
				InitPickAndCoroutine();
				StartAnimation();
			}
			else
			{
				_currentState = LandmarkState.UNLOCKED;
				RemovePick();
				StopAnimation();
			}
		}
	}

	/// <summary>
	/// Unlike repair, a boost needs no builder. On shortage, the retry callback calls this method
	/// again with the same costs, and the cancel callback does nothing.
	/// </summary>
	private void CheckRequirementsAndBoost(ProtoItemAmount[] costs)
	{
		if (InventoryHelper.CheckItems(costs))
		{
			InventoryHelper.RemoveItems(costs, "supercharge_landmark", HudResourceUpdateActionType.Instant, string.Empty, null);
			StatManager.Instance.TrackCount("board", "click", Data.groupName, "supercharge_landmark", Data.id, 1);
			StartBoost();
			_actionBarController.DismissActionBar(false);
		}
		else
		{
			InventoryHelper.OutOfResources(
				costs, 
				true, 
				false, 
				"supercharge_landmark",
				delegate(int hcSpent, System.Collections.Generic.List<ProtoItemAmount> missingItems) {CheckRequirementsAndBoost(costs);}, 
				delegate(){ },
				null,
				"purchase",
				null,
				null);
		}
	}
	
	/// <summary>
	/// For example, a boostDuration of 3600 at time 1000 sets the end time to 4600. The public
	/// Boost calls this directly without any cost check.
	/// </summary>
	private void StartBoost()
	{
		_boostEndTime = SVTime.CurrentTime + _landmarkData.boostDuration;
		_currentState = LandmarkState.ACTIVE;
		InitPickAndCoroutine();
		StartAnimation();
	}
	
	private void StartAnimation()
	{
		LandmarkPeepAnimator animator = GetComponent<LandmarkPeepAnimator>();
		if(animator != null)
		{
			// The animation target is the parent of the first MeshRenderer found under this
			// object; with no renderer or parent, nothing plays.
			MeshRenderer mesh = GetComponentInChildren<MeshRenderer>();
			if(mesh == null)
			{
				return;
			}
			
			Transform target = mesh.gameObject.transform.parent;
			if(target == null)
			{
				return;
			}
			
			ProtoSetpieceAnimation data = SVProtoDatabase.GetDataByTypeAndId<ProtoSetpieceAnimation>("landmark_generic_anim");
			animator.StartAnimation(data, target);
		}
	}
	
	private void StopAnimation()
	{
		LandmarkPeepAnimator animator = GetComponent<LandmarkPeepAnimator>();
		if(animator != null)
		{
			animator.StopAnimation();
		}
	}

	/// <summary>
	/// The bar is filled only for ACTIVE or UNLOCKED; in other states it is left as spawned.
	/// </summary>
	private void OnActionBarSpawned(ActionBarController source, ActionBar actionBar)
	{
		// Don't setup the action bar unless we are actually selected
		if (_currentState != LandmarkState.ACTIVE && _currentState != LandmarkState.UNLOCKED)
		{
			return;
		}
		
		actionBar.SetNameAndLevel(_landmarkData.GetItemName(), 0);
		
		// The localized text key is the landmark id plus the unlocked suffix, and "amt" is the
		// effectiveness rounded up, so 2.3 shows as 3.
		actionBar.SetSubheaderText(ZLoc.T2("Dialogs", _landmarkData.id + UNLOCKED_DESCRIPTION_SUFFIX, new object[]{"amt", Mathf.CeilToInt(_landmarkData.areaOfEffect.effectiveness)}));
	}
	
	private IEnumerator WaitForFinish()
	{
		// Polls once a second until the pick is gone or reports Finished. CheckState then picks
		// ACTIVE or UNLOCKED again, and the action bar is refreshed to match.
		while ((_pick != null)&&(!_pick.Finished)&&(TimeLeft()>=-1))
		{
			yield return new WaitForSeconds(1.0f);
		}
		CheckState();
		if (_actionBarController != null)
		{
			_actionBarController.RefreshActionBar();
		}
	}
	
	//Boost
	public bool CanBoost()
	{
		// True only when the end time is strictly in the past, so a stored -1 allows boosting and
		// the exact end second does not.
		return _boostEndTime < SVTime.CurrentTime;
	}
	
	public int TimeLeft()
	{
		// For example, an end of 4600 at time 4000 gives 600; once past the end, the negative
		// difference is clamped to 0.
		int timeLeft = (int)(_boostEndTime - SVTime.CurrentTime);
		timeLeft = Mathf.Max(timeLeft, 0);
		return timeLeft;
	}

	public int TotalTime()
	{
		int totalTime = _landmarkData.boostDuration;
		// A zero or negative boostDuration is reported as 1.
		if (totalTime < 1)
		{
			totalTime = 1;
		}
		return totalTime;
	}
	
	public float BoostEffectiveness()
	{
		return Data.boostEffectiveness;
	}
	
	public void Boost()
	{
		StartBoost();
	}
	
	private void InitPickAndCoroutine()
	{
		// Removing first means repeated calls leave a single pick; each call starts another
		// WaitForFinish coroutine.
		RemovePick();
		AddPick();
		StartCoroutine(WaitForFinish());	
	}
	
	public void SetSelectedState(bool selected)
	{
		if (_pickDisplay != null)
		{
			_pickDisplay.SetStateEnabled(BuildingState.ACTION_BAR_TARGET, selected);
		}	
	}

	private void AddPick()
	{
		if (_pickDisplay == null)
		{
			_pickDisplay = GetComponent<PickDisplay>();
		}
		
		if(_pickDisplay == null)
		{
			return;
		}
		
		// RemovePick has already taken the pick off, so this normally spawns a fresh one that
		// reads its timing from this IBoostable.
		if (!_pickDisplay.HasPick(BOOSTABLE_PICK_NAME))
		{
			PickData pickData = PickDisplayManager.Instance.GetPickDataByName(BOOSTABLE_PICK_NAME);
			
			SVGuitarPick newPick = pickData.SpawnPick(_pickDisplay);
			
			_pick = newPick.GetComponent<GuitarPickBoostable>();
			_pick.Init(this);
			// Highlights the pick when there is no action bar controller or when its bar is open.
			SetSelectedState(_actionBarController == null || _actionBarController.IsOpen);
		}
	}
	
	private void RemovePick()
	{			
		if (_pickDisplay != null)
		{
			_pickDisplay.RemovePickData(_pickDisplay.GetPick(BOOSTABLE_PICK_NAME));	
			// Clearing the reference makes the next AddPick fetch PickDisplay again, and makes a
			// second RemovePick do nothing.
			_pickDisplay = null;
		}		
	}
	
	// IUserBlobCallbacksBase
	public BlobSaveDictionary GetBlobDataToSave()
	{
		BlobSaveDictionary dictionary = new BlobSaveDictionary();

		// A locked landmark saves an empty dictionary, which restores as locked with an end time
		// of -1.
		if (_isUnlocked)
		{
			dictionary.Add(IS_UNLOCKED_KEY, _isUnlocked);
			dictionary.Add(BOOST_FINISH_TIME, _boostEndTime);
		}

		return dictionary;
	}

	public void RestoreFromBlobData(System.Collections.Generic.Dictionary<string, object> dict)
	{
		// Missing keys give false and -1, the same values a new landmark starts with.
		_isUnlocked = dict.GetOrDefaultBoolean(IS_UNLOCKED_KEY, false);
		_boostEndTime = dict.GetOrDefaultInt64(BOOST_FINISH_TIME, -1);
	}
}
