/*
 * Runs the visitor train station building: a train spawned from a prefab arrives through TrainIn
 * and leaves through TrainOut, and each move plays as a stepped animation guarded by
 * _isTrainMoving. Two picks on the building's PickDisplay follow the train state. The hostRewards
 * pick shows while the train is in and opens the host rewards dialog when tapped. The rushable
 * progress pick shows while the action bar is open and the train is away. Outside visit mode the
 * station becomes the static Instance and keeps the "Visitors" alerts in step with recent
 * visitors. The city simulation can collect one host reward per action while the train is in.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Wellezo.Dravalin.ZLocalization;

[RequireComponent(typeof(UpgradeableBuilding))]
public class VisitorTrainStation : SVTouchBehavior, IComponentInterface, ISimulationEntity, IRushable
{
	private const string VisitorAlertCategory = "Visitors";

	private const string PROGRESS_PICK_NAME = "rushableProgress";

	private const string HARVEST_PICK_NAME = "hostRewards";

	/// <summary>
	/// Set only in Start outside visit mode, and cleared in OnDestroy only if it still points at
	/// this station.
	/// </summary>
	private static VisitorTrainStation _instance;

	public string _inAnimName;

	public string _outAnimName;

	public GameObject _trainPrefab;

	private GameObject _trainObject;

	private Animation _trainObjectAnimation;

	/// <summary>
	/// _trainIn flips as soon as TrainIn or TrainOut runs, while _isTrainMoving stays true until
	/// the animation coroutine finishes; both methods do nothing while it is true.
	/// </summary>
	private bool _trainIn;

	private bool _isTrainMoving;

	private UpgradeableBuilding _building;

	private PickDisplay _pickDisplay;

	protected ActionBarController _actionBarController;

	protected bool _showRushablePick;

	protected SVGuitarPick _rushablePickObject;

	protected PickData _rushablePickData;

	public static VisitorTrainStation Instance => _instance;

	private ProtoTrainStation ProtoData => _building.BuildingData as ProtoTrainStation;

	private void Start()
	{
		_actionBarController = base.gameObject.GetComponent<ActionBarController>();
		if (_actionBarController != null)
		{
			_actionBarController.ActionBarSpawned += OnActionBarSpawned;
			_actionBarController.ActionBarDismissed += OnActionBarDismissed;
			// Dismissal triggers both OnActionBarDismissed and this handler, so UpdateView runs
			// twice then.
			_actionBarController.ActionBarDismissed += HandleActionBarToggled;
		}
		_building = GetComponent<UpgradeableBuilding>();
		_pickDisplay = GetComponent<PickDisplay>();
		if (_trainPrefab != null)
		{
			_trainObject = Object.Instantiate(_trainPrefab);
		}
		if (_trainObject != null)
		{
			_trainObject.SetActive(value: false);
			// Parented to the station and given the prefab's local position and scale, so the
			// train sits relative to the building.
			_trainObject.transform.parent = base.transform;
			_trainObject.transform.localPosition = _trainPrefab.transform.localPosition;
			_trainObject.transform.localScale = _trainPrefab.transform.localScale;
			_trainObjectAnimation = null;
			// Without an Animation on this child, PlayTrainAnimHandler skips all animation and
			// only runs its callback.
			Transform childTransformByName = SVGameObjectUtil.GetChildTransformByName(_trainObject.transform, "train_goods_engine");
			if (childTransformByName != null)
			{
				_trainObjectAnimation = childTransformByName.GetComponent<Animation>();
			}
			if (_trainObjectAnimation == null)
			{
				Debug.LogError("Cannot find animation for train");
			}
			// Every collider, inactive ones included, forwards clicks to the station and swallows
			// taps, so tapping the train counts as tapping the station.
			BoxCollider[] componentsInChildren = _trainObject.GetComponentsInChildren<BoxCollider>(includeInactive: true);
			foreach (BoxCollider boxCollider in componentsInChildren)
			{
				ForwardEventsFromGameboard forwardEventsFromGameboard = boxCollider.gameObject.AddComponent<ForwardEventsFromGameboard>();
				forwardEventsFromGameboard.target = base.gameObject;
				forwardEventsFromGameboard.onClick = true;
				SVTouchDelegate sVTouchDelegate = boxCollider.gameObject.AddComponent<SVTouchDelegate>();
				sVTouchDelegate.TouchBehaviors = new List<SVTouchBehavior>(1)
				{
					forwardEventsFromGameboard
				};
				sVTouchDelegate.SwallowTaps = true;
			}
		}
		UpdateView();
		// Only the player's own station registers as Instance and listens for visitor changes;
		// stations shown while visiting another city do not.
		if (!SVVisitModeManager.VisitMode)
		{
			_instance = this;
			NeighborVisitManager.OnVisitorsChanged += HandleVisitorsChanged;
			NeighborVisitManager.Instance.UpdateVisitActionAlerts();
		}
	}

	protected virtual void OnDestroy()
	{
		if (_actionBarController != null)
		{
			_actionBarController.ActionBarSpawned -= OnActionBarSpawned;
			_actionBarController.ActionBarDismissed -= OnActionBarDismissed;
			_actionBarController.ActionBarDismissed -= HandleActionBarToggled;
		}
		// Removing a handler that was never added does nothing, so this is also fine for
		// visit-mode stations.
		NeighborVisitManager.OnVisitorsChanged -= HandleVisitorsChanged;
		if (this == _instance)
		{
			_instance = null;
		}
	}

	protected void RefreshActionBar()
	{
		if (_actionBarController != null && _actionBarController.Target == base.gameObject)
		{
			_actionBarController.RefreshActionBar();
		}
	}

	private void HandleActionBarToggled(ActionBarController source, ActionBar actionBar)
	{
		UpdateView();
	}

	private void OnActionBarSpawned(ActionBarController source, ActionBar actionBar)
	{
		_showRushablePick = false;
		// While the train is away, the bar shows a working status and the rushable pick; its pick
		// data is built once on the first spawn and reused afterwards, with priority 11 above the
		// hostRewards pick's 10.
		if (!IsTrainIn())
		{
			actionBar.SetStatus(ZLoc.T("Dialogs", "ActionBar_Working"));
			if (_rushablePickData == null)
			{
				_rushablePickData = PickDisplayManager.Instance.GetPickDataByName("rushableProgress");
				_rushablePickObject = SVGuitarPickManager.Instance.SpawnCustomPick(_pickDisplay.gameObject.transform, 10f, null, _rushablePickData.pick.gameObject, true);
				GuitarPickRushable component = _rushablePickObject.GetComponent<GuitarPickRushable>();
				component.Init(this);
				component.SetIcon("icon_visitSuitcase");
				_rushablePickData.priority = 11;
				_rushablePickData.pick = _rushablePickObject;
				_rushablePickData.shouldShowPick = ShouldShowRushablePick;
				_pickDisplay.AddPickData(_rushablePickData);
			}
			_showRushablePick = true;
		}
		UpdateView();
	}

	private void OnActionBarDismissed(ActionBarController source, ActionBar actionBar)
	{
		_showRushablePick = false;
		UpdateView();
	}

	protected virtual bool ShouldShowHarvestPick(SVGuitarPick pick)
	{
		return IsTrainIn();
	}

	protected bool ShouldShowRushablePick(SVGuitarPick pick)
	{
		return _showRushablePick;
	}

	private void UpdateView()
	{
		if (_pickDisplay == null)
		{
			return;
		}
		// The hostRewards pick is spawned on the first UpdateView only, so its click and
		// visibility handlers are attached once; HandleVisitorsChanged then sets its face.
		if (!_pickDisplay.HasPick("hostRewards"))
		{
			PickData pickDataByName = PickDisplayManager.Instance.GetPickDataByName("hostRewards");
			pickDataByName?.SpawnPick(_pickDisplay);
			if (pickDataByName != null && pickDataByName.pick != null)
			{
				GuitarPickFriendProfile component = pickDataByName.pick.GetComponent<GuitarPickFriendProfile>();
				if (component != null)
				{
					pickDataByName.pick.ClickHandler += OnTapTrain;
					pickDataByName.priority = 10;
					pickDataByName.shouldShowPick += ShouldShowHarvestPick;
					HandleVisitorsChanged();
				}
			}
			else
			{
				Debug.LogError("Cannot find pick: hostRewards");
			}
		}
		if (_pickDisplay != null)
		{
			// HARVEST_HARVESTABLE while the train is in, HARVEST_WORKING while it is away; both
			// flags are passed as the enabled set.
			BuildingState buildingState = BuildingState.HARVEST_WORKING;
			if (IsTrainIn())
			{
				buildingState = BuildingState.HARVEST_HARVESTABLE;
			}
			_pickDisplay.SetEnabledAndDisabledStates(buildingState, BuildingState.HARVEST_HARVESTABLE | BuildingState.HARVEST_WORKING);
			_pickDisplay.UpdatePickShown(false);
		}
	}

	/// <summary>
	/// Returns the first visitor id SocialManager knows as a friend, with a non-empty Picture when
	/// pictureRequired; null if none match or SocialManager is missing.
	/// </summary>
	private string FindFacePick(List<string> visitors, bool pictureRequired)
	{
		if (SocialManager.Instance != null)
		{
			foreach (string visitor in visitors)
			{
				Friend friendByPID = SocialManager.Instance.GetFriendByPID(visitor);
				if (friendByPID != null && (!pictureRequired || !string.IsNullOrEmpty(friendByPID.Picture)))
				{
					return visitor;
				}
			}
		}
		return null;
	}

	private void HandleVisitorsChanged()
	{
		if (NeighborVisitManager.Instance == null)
		{
			return;
		}
		List<string> visitors = NeighborVisitManager.Instance.GetRecentVisitors();
		// The larger of NumVisits and recent visitors, clamped to 3..100: 1 visit and no visitors
		// give alerts Visitors1..Visitors3, and 250 gives 100. Earlier alerts in the category are
		// removed first, so the count replaces rather than adds.
		int alertCount = Mathf.Max(FriendAppendBlobManager.Instance.NumVisits, visitors.Count);
		alertCount = Mathf.Clamp(alertCount, 3, 100);
		SVAlertManager.RemoveAlertByCategory("Visitors");
		for (int i = 1; i <= alertCount; i++)
		{
			SVAlertManager.AddAlert("Visitors" + WellezoConvert.ToStringInvariant(i), "Visitors");
		}
		if (!(_pickDisplay != null) || !IsTrainIn())
		{
			return;
		}
		PickData pick = _pickDisplay.GetPick("hostRewards");
		if (pick == null || !(pick.pick != null))
		{
			return;
		}
		GuitarPickFriendProfile friendPick = pick.pick.GetComponent<GuitarPickFriendProfile>();
		if (!(friendPick != null))
		{
			return;
		}
		// The NPC face is the default and is replaced only when a visitor is found.
		friendPick.SetupNpc("temp_goals_NPC_Sam");
		if (visitors != null && visitors.Count > 0)
		{
			// A visitor with a picture is preferred; any known friend is the fallback.
			string visitorId = FindFacePick(visitors, pictureRequired: true);
			if (visitorId == null)
			{
				visitorId = FindFacePick(visitors, pictureRequired: false);
			}
			if (visitorId != null)
			{
				friendPick.Setup(visitorId);
				return;
			}
			// When no visitor is known locally, missing friends are fetched and the search repeats
			// in the callback; the null checks cover the station or pick being destroyed before
			// the callback runs.
			SocialManager.Instance.GetMissingFriends(visitors, delegate
			{
				if (this != null && friendPick != null)
				{
					string fetchedVisitorId = FindFacePick(visitors, pictureRequired: true);
					if (fetchedVisitorId == null)
					{
						fetchedVisitorId = FindFacePick(visitors, pictureRequired: false);
					}
					if (fetchedVisitorId != null)
					{
						friendPick.Setup(fetchedVisitorId);
					}
				}
			});
		}
	}

	public virtual bool CanRush()
	{
		return false;
	}

	/// <summary>
	/// Seconds until the visit train time; negative once that time has passed.
	/// </summary>
	public int TimeLeft()
	{
		return (int)(NeighborVisitManager.Instance.GetVisitTrainTime() - SVTime.CurrentUnix());
	}

	public int TotalTime()
	{
		return NeighborVisitManager.Instance.GetVisitTrainCooldown();
	}

	public void Rush()
	{
	}

	public int GetMaxVisitActions()
	{
		// Falls back to 3 actions when there is no building or its data is not a
		// ProtoTrainStation, since the as-cast then yields null.
		if (_building != null && ProtoData != null)
		{
			return ProtoData.maxVisitActions;
		}
		return 3;
	}

	public int GetLevel()
	{
		if (_building != null && ProtoData != null)
		{
			return ProtoData.level;
		}
		return 0;
	}

	public bool IsTrainIn()
	{
		return _trainIn;
	}

	public void TrainIn()
	{
		// Ignored when already in or while moving, so repeated calls do not restart the animation.
		if (!_trainIn && !_isTrainMoving)
		{
			_trainIn = true;
			UpdateView();
			// Called after _trainIn is set, because HandleVisitorsChanged stops before touching
			// the pick while the train is out.
			HandleVisitorsChanged();
			SVEngineNotifications.Raise3DSound("sndTrainArrive", _trainPrefab);
			PlayTrainAnim(_inAnimName);
		}
	}

	public void TrainOut()
	{
		if (_trainIn && !_isTrainMoving)
		{
			_trainIn = false;
			UpdateView();
			SVEngineNotifications.Raise3DSound("sndTrainLeave", _trainPrefab);
			PlayTrainAnim(_outAnimName);
		}
	}

	private void PlayTrainAnim(string animName)
	{
		// Cleared only by the callback at the end of the coroutine.
		if (!_isTrainMoving)
		{
			_isTrainMoving = true;
			StartCoroutine(PlayTrainAnimHandler(animName, delegate
			{
				_isTrainMoving = false;
			}));
		}
	}

	private IEnumerator PlayTrainAnimHandler(string animName, System.Action callback = null)
	{
		if (_trainObject != null && _trainObjectAnimation != null)
		{
			if (!_trainObject.activeSelf)
			{
				_trainObject.SetActive(value: true);
			}
			MeshRenderer meshRenderer = _trainObject.GetComponent<MeshRenderer>();
			if (meshRenderer != null && !meshRenderer.enabled)
			{
				meshRenderer.enabled = true;
			}
			// Every 0.075 s the target time moves 0.05 s ahead and is forced onto the clip if the
			// clip lags; if the clip is ahead, t follows it. A 2 s clip therefore ends after at
			// most 40 steps, about 3 s.
			if (animName != null && _trainObjectAnimation[animName] != null)
			{
				float t = 0f;
				_trainObjectAnimation.Rewind(animName);
				_trainObjectAnimation.Play(animName);
				AnimationState anim = _trainObjectAnimation[animName];
				float timeStep = 0.05f;
				while (t < anim.length)
				{
					yield return new WaitForSeconds(timeStep * 1.5f);
					t = Mathf.Clamp(t + timeStep, 0f, anim.length);
					if (anim.time < t)
					{
						anim.time = t;
						anim.enabled = true;
						_trainObjectAnimation.Sample();
					}
					else
					{
						t = anim.time;
					}
				}
			}
			// The train is hidden after the out animation and stays visible after the in
			// animation.
			if (_trainObject.activeSelf && animName == _outAnimName)
			{
				_trainObject.SetActive(value: false);
			}
		}
		// Runs even when nothing was animated, so _isTrainMoving is cleared in that case too.
		callback?.Invoke();
	}

	private void OnClick()
	{
		OnTapTrain();
	}

	private void SpawnFlyoffText(string flyOffText)
	{
		// Projects the station's world position through the main camera's viewport into HUD camera
		// space, at the HUD camera's far clip depth.
		Vector3 position = Camera.main.WorldToViewportPoint(base.gameObject.transform.position);
		position = SVUIManager.Instance.HudCamera.ViewportToWorldPoint(position);
		position.z = SVUIManager.Instance.HudCamera.farClipPlane;
		SVFlyOffTextManager.Instance.SpawnText(flyOffText, position, 3.5f, Color.white, false, true, false, 0.1f);
	}

	private void OnTapTrain()
	{
		// Does nothing unless the train is in and no dialog is open; when the connectivity check
		// fails, fly-off text replaces the dialog.
		if (_trainIn && !SVUIManager.Instance.AnyOpenDialogs())
		{
			if (SocialManager.FastConnectivityCheck())
			{
				HostRewardsDialog.OpenHostRewardsDialog();
			}
			else
			{
				SpawnFlyoffText(ZLoc.T2("Dialogs", "HostRewardsDialog_Offline"));
			}
		}
	}

	public override bool OnTouch(SVGestureEvent gesture)
	{
		// Taps are consumed only while the train is in; all other cases return false.
		if (gesture is SVTapEvent && _trainIn)
		{
			OnTapTrain();
			return true;
		}
		return false;
	}

	public void SimulationBuildActions(CitySimulationActionFactory factory)
	{
		if (_trainIn)
		{
			factory.CreateHarvestCoinsAction(this);
		}
	}

	public GameObject SimulationExecuteAction(int userData = 0)
	{
		if (_trainIn)
		{
			List<ProtoItemAmount> hostRewards = NeighborVisitManager.Instance.GetHostRewards(1);
			// Random.Range with ints excludes its upper bound, so with 4 rewards startIndex is
			// 0..2. The list is then tried in rotation from there, and the first item that fits is
			// granted and resets the train. If none fit, nothing is granted and the train is not
			// reset.
			int startIndex = Random.Range(0, hostRewards.Count - 1);
			for (int i = 0; i < hostRewards.Count; i++)
			{
				ProtoItemAmount item = hostRewards[(i + startIndex) % hostRewards.Count];
				if (InventoryHelper.CanAddItem(item, false))
				{
					InventoryHelper.AddItem(item, "Train Collect", HudResourceUpdateActionType.Doober, string.Empty, base.gameObject);
					NeighborVisitManager.Instance.ResetVisitTrain(1);
					break;
				}
			}
		}
		return null;
	}

	public int GetSecondsTilNextInteraction()
	{
		return -1;
	}
}
