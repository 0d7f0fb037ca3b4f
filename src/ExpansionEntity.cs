using System;
using System.Collections;
using UnityEngine;
using Wellezo.Dravalin.ZLocalization;

/// <summary>
/// One plot of land of the board, named by its key "x,z" (expansion coordinates). Until the plot
/// is complete nothing can be placed on its land (SVObstructionManager counts its tiles as taken).
/// Tapping an open plot next to the playable area opens the expansion dialog; buying it
/// pays the next unlock investment and starts the expansion, which is ready to finish once its
/// time has run, and a tap then completes it (the land becomes playable).
/// The plot registers with LandExpansionManager, which hands it its data and its saved state;
/// it registers again after each visit-mode change, as the manager then starts afresh.
/// </summary>
public class ExpansionEntity : MonoBehaviour
{
	public const string LOC_PACKAGE = "Dialogs";

	public static event Action<ExpansionEntity> ExpansionStarted;
	public static event Action<ExpansionEntity> ExpansionComplete;
	public static event Action<ExpansionEntity> ExpansionAdjacentToPlayableArea;

	[SerializeField]
	private string _key;

	/// <summary>
	/// Colliders of reward chests standing on this plot.
	/// </summary>
	[SerializeField]
	private Collider[] _rewardColliders;

	public ProtoLandExpansion data;

	private bool _complete;
	private bool _working;
	private long _startTime;
	private long _finishTime;
	private bool _adjacentToPlayable;
	private ProtoInvestment _paidInvestment;
	private GameObject _sign;
	// The work on a bought plot (the expansion's dynamic prefab), tapped to finish it when ready.
	private GameObject _workSite;
	private bool _signCanAfford;

	/// <summary>
	/// The plot's key; setting it also puts the plot's object at the plot's centre.
	/// </summary>
	public string Key
	{
		get { return _key; }
		set
		{
			_key = value;
			if (!string.IsNullOrEmpty(_key))
			{
				transform.position = LandExpansionManager.GetExpansionCenter(_key);
			}
		}
	}

	public int X
	{
		get
		{
			int x, z;
			LandExpansionManager.DecodeKey(_key, out x, out z);
			return x;
		}
	}

	public int Z
	{
		get
		{
			int x, z;
			LandExpansionManager.DecodeKey(_key, out x, out z);
			return z;
		}
	}

	/// <summary>
	/// The key as used in localization keys ("2,3" gives "2_3").
	/// </summary>
	public string LocalizationKey
	{
		get { return _key == null ? string.Empty : _key.Replace(',', '_'); }
	}

	public bool Complete
	{
		get { return _complete; }
	}

	public bool Unplayable
	{
		get { return data != null && data.expansionType == LandExpansionType.Unplayable; }
	}

	/// <summary>
	/// True once a started expansion's time has run out; a tap then completes it.
	/// </summary>
	public bool ReadyToFinish
	{
		get { return _working && !_complete && SVTime.CurrentTime >= _finishTime; }
	}

	/// <summary>
	/// The gateway zone this plot belongs to is open (or it belongs to none).
	/// </summary>
	public bool ZonePrereqsMet
	{
		get { return data == null || data.zonePreReq == null || data.zonePreReq.Met(); }
	}

	/// <summary>
	/// The plot touches unlocked land, or needs not to.
	/// </summary>
	public bool HasAdjacentExpansion
	{
		get
		{
			if (data != null && !data.checkForAdjacentExpansion)
			{
				return true;
			}
			return LandExpansionManager.Instance != null && LandExpansionManager.Instance.HasAdjacentUnlockedExpansion(X, Z);
		}
	}

	/// <summary>
	/// What buying this plot costs: its own investment, or else the manager's next unlock
	/// investment.
	/// </summary>
	public ProtoInvestment NextInvestment
	{
		get
		{
			if (data != null && data.unlockInvestment != null)
			{
				return data.unlockInvestment;
			}
			return LandExpansionManager.Instance != null ? LandExpansionManager.Instance.GetNextUnlockInvestment() : null;
		}
	}

	void Awake()
	{
		if (!string.IsNullOrEmpty(_key))
		{
			transform.position = LandExpansionManager.GetExpansionCenter(_key);
		}
		SVVisitModeManager.VisitModeChanging += OnVisitModeChanging;
		SVVisitModeManager.VisitModeChanged += OnVisitModeChanged;
	}

	void Start()
	{
		Register();
	}

	void OnDestroy()
	{
		SVVisitModeManager.VisitModeChanging -= OnVisitModeChanging;
		SVVisitModeManager.VisitModeChanged -= OnVisitModeChanged;
	}

	private void Register()
	{
		if (LandExpansionManager.Instance != null && !string.IsNullOrEmpty(_key))
		{
			LandExpansionManager.Instance.RegisterExpansionEntity(this);
		}
	}

	private void OnVisitModeChanging(bool visitMode)
	{
		// The other city's plots start locked; its saved state completes them again.
		_complete = false;
		_working = false;
		_adjacentToPlayable = false;
		_paidInvestment = null;
		HideSign();
	}

	private void OnVisitModeChanged(bool visitMode)
	{
		Register();
	}

	/// <summary>
	/// Takes the plot's data. A plot that starts unlocked, or that the current city has completed,
	/// is completed at once.
	/// </summary>
	public void SetData(ProtoLandExpansion expansionData)
	{
		data = expansionData;
		if (_complete || data == null)
		{
			return;
		}
		LandExpansionState state = null;
		if (LandExpansionManager.Instance != null)
		{
			LandExpansionManager.Instance.CurrentExpansionState.TryGetValue(_key, out state);
		}
		if (data.expansionType == LandExpansionType.Unlocked || (state != null && state.Complete))
		{
			CompleteExpansion(false, false, 0f);
		}
	}

	/// <summary>
	/// Recomputes whether the plot lies next to the playable area. A plot that becomes so after
	/// the first check raises ExpansionAdjacentToPlayableArea.
	/// </summary>
	public void UpdateAdjacency(bool initialCheck)
	{
		bool adjacent = data != null && data.expansionType == LandExpansionType.Unlockable && !_complete && !_working
			&& LandExpansionManager.Instance != null && LandExpansionManager.Instance.HasAdjacentUnlockedExpansion(X, Z);
		bool becameAdjacent = adjacent && !_adjacentToPlayable;
		_adjacentToPlayable = adjacent;
		if (!adjacent)
		{
			HideSign();
		}
		if (becameAdjacent && !initialCheck && ExpansionAdjacentToPlayableArea != null)
		{
			ExpansionAdjacentToPlayableArea(this);
		}
	}

	/// <summary>
	/// Shows the plot's sign: the "can afford" one when canAfford, else the "cannot afford" one.
	/// Plots not open for purchase show none.
	/// </summary>
	public void UpdateSignDisplay(bool canAfford)
	{
		if (_complete || _working || Unplayable)
		{
			HideSign();
			return;
		}
		if (_sign != null && _signCanAfford == canAfford)
		{
			return;
		}
		HideSign();
		string prefabName = canAfford ? LandExpansionManager.CanAffordSignPrefabName : LandExpansionManager.CannotAffordSignPrefabName;
		GameObject prefab = string.IsNullOrEmpty(prefabName) ? null : SVAssetManager.Load<GameObject>(prefabName);
		if (prefab != null)
		{
			_sign = Instantiate(prefab, transform.position, Quaternion.identity) as GameObject;
			_sign.transform.parent = transform;
			_signCanAfford = canAfford;
		}
	}

	private void HideSign()
	{
		if (_sign != null)
		{
			Destroy(_sign);
		}
		_sign = null;
	}

	private void ShowWorkSite()
	{
		string prefabName = LandExpansionManager.ExpansionAnimationDynamicPrefabName;
		GameObject prefab = string.IsNullOrEmpty(prefabName) ? null : SVAssetManager.Load<GameObject>(prefabName);
		if (prefab != null && _workSite == null)
		{
			_workSite = Instantiate(prefab, transform.position, Quaternion.identity) as GameObject;
			_workSite.transform.parent = transform;
		}
	}

	/// <summary>
	/// Gives the sign a short hop, to show that the tap was on this plot.
	/// </summary>
	public void BounceSign()
	{
		if (_sign != null)
		{
			StartCoroutine(Bounce(_sign.transform));
		}
	}

	private IEnumerator Bounce(Transform signTransform)
	{
		Vector3 rest = signTransform.localPosition;
		const float duration = 0.3f;
		for (float t = 0f; t < duration && signTransform != null; t += Time.deltaTime)
		{
			float height = Mathf.Sin(t / duration * Mathf.PI) * SVObstructionManager.tileSize;
			signTransform.localPosition = rest + Vector3.up * height;
			yield return null;
		}
		if (signTransform != null)
		{
			signTransform.localPosition = rest;
		}
	}

	public bool CanRush()
	{
		return _working && !_complete && !ReadyToFinish;
	}

	public bool DoesContainRewardCollider(Collider collider)
	{
		return _rewardColliders != null && collider != null && Array.IndexOf(_rewardColliders, collider) >= 0;
	}

	/// <summary>
	/// Says that the reward on this plot waits for the plot to be unlocked.
	/// </summary>
	public void ShowLandmarkLockedText()
	{
		SVFlyOffTextManager.Instance.SpawnTextScreenCenter(ZLoc.T2(LOC_PACKAGE, "LandExpansion_" + LocalizationKey + "_lockText"), 3.5f);
	}

	/// <summary>
	/// A tap on the plot: finishes a ready expansion, or opens the expansion dialog on a plot that
	/// can be bought. Returns whether the tap was used.
	/// </summary>
	public bool HandleTapOnExpansion(GameObject source)
	{
		if (_complete || data == null || Unplayable || !enabled)
		{
			return false;
		}
		if (ReadyToFinish)
		{
			CompleteExpansion(true, true, 0f);
			SVUserBlobManager.RequestSaveUserBlob();
			return true;
		}
		if (_working)
		{
			return true;
		}
		OpenExpansionDialog();
		return true;
	}

	private void OpenExpansionDialog()
	{
		string dialogName = LandExpansionManager.ExpansionDialogName;
		if (SVUIManager.Instance.GetOpenDialog(dialogName) != null)
		{
			return;
		}
		GameObject dialogObject = SVUIManager.Instance.OpenDialogByProtoId(dialogName);
		BaseCoreDialog coreDialog = dialogObject != null ? dialogObject.GetComponentInChildren<BaseCoreDialog>() : null;
		if (coreDialog == null)
		{
			Debug.LogError("ExpansionEntity: dialog " + dialogName + " has no BaseCoreDialog");
			return;
		}
		bool prereqsMet = coreDialog.CorePreReqView.InitWithExpansion(this);
		// Purchase buttons work only when every prerequisite is met.
		if (prereqsMet)
		{
			coreDialog.CoreCostView.InitiatePurchase += InitiatePurchase;
			coreDialog.CoreCostView.InitiateInstant += InitiatePurchaseWithSkip;
			coreDialog.CoreCostView.InitWithInvestment(NextInvestment);
		}
	}

	private void CloseExpansionDialog()
	{
		SVDialog dialog = SVUIManager.Instance.GetOpenDialog(LandExpansionManager.ExpansionDialogName);
		if (dialog != null)
		{
			dialog.CloseDialog(false, false);
		}
	}

	private bool CanBuy()
	{
		if (_complete || _working || data == null || Unplayable || !ZonePrereqsMet || !HasAdjacentExpansion)
		{
			return false;
		}
		ProtoInvestment investment = NextInvestment;
		return investment != null && (investment.unlockPreReq == null || investment.unlockPreReq.Met(true));
	}

	private void InitiatePurchase()
	{
		ProtoInvestment investment = NextInvestment;
		if (!CanBuy())
		{
			return;
		}
		ProtoItemAmount[] costs = investment.costs ?? new ProtoItemAmount[0];
		if (InventoryHelper.CheckItems(costs))
		{
			InventoryHelper.RemoveItems(costs, "LandExpansionStart", HudResourceUpdateActionType.Instant);
			CloseExpansionDialog();
			BeginPurchasedExpansion(investment);
		}
		else
		{
			InventoryHelper.OutOfResources(costs, true, false, "land_expansion",
				(hcSpent, missingItems) => { InitiatePurchase(); },
				() => { OpenExpansionDialog(); });
		}
	}

	private void InitiatePurchaseWithSkip(int hcCost, ProtoItemAmount[] itemsBought)
	{
		ProtoInvestment investment = NextInvestment;
		if (!CanBuy())
		{
			return;
		}
		HardCurrencyHelper.TryRemoveHC(hcCost, "UnlockExpansion",
			() =>
			{
				CloseExpansionDialog();
				BeginPurchasedExpansion(investment);
				CompleteExpansion(true, true, 0f);
				SVUserBlobManager.RequestSaveUserBlob();
			},
			() => { OpenExpansionDialog(); });
	}

	private void BeginPurchasedExpansion(ProtoInvestment investment)
	{
		long now = SVTime.CurrentTime;
		_paidInvestment = investment;
		StartExpansion(now + Math.Max(0, investment.timeInSeconds), now, false);
		SVUserBlobManager.RequestSaveUserBlob();
	}

	/// <summary>
	/// Starts the expansion of this plot, to be ready at finishTime (Unix seconds). Restoring
	/// brings back one started earlier.
	/// </summary>
	public void StartExpansion(long finishTime, long startTime, bool restoring)
	{
		if (_complete)
		{
			return;
		}
		_working = true;
		_startTime = startTime;
		_finishTime = finishTime;
		_adjacentToPlayable = false;
		HideSign();
		ShowWorkSite();
		if (ExpansionStarted != null)
		{
			ExpansionStarted(this);
		}
	}

	/// <summary>
	/// Completes the plot: its land becomes playable. With playAnimation the unlock is celebrated;
	/// with raiseEvent ExpansionComplete is raised (and the rewards of a plot bought here are
	/// granted); delay postpones all of it by that many seconds.
	/// </summary>
	public void CompleteExpansion(bool playAnimation, bool raiseEvent, float delay)
	{
		if (_complete)
		{
			return;
		}
		if (delay > 0f)
		{
			StartCoroutine(CompleteExpansionDelayed(playAnimation, raiseEvent, delay));
			return;
		}
		_complete = true;
		_working = false;
		_adjacentToPlayable = false;
		HideSign();
		if (_workSite != null)
		{
			Destroy(_workSite);
			_workSite = null;
		}

		if (playAnimation && LandExpansionManager.ExpansionFireworksPrefab != null)
		{
			GameObject fireworks = Instantiate(LandExpansionManager.ExpansionFireworksPrefab, transform.position, Quaternion.identity) as GameObject;
			StartCoroutine(DestroyAfter(fireworks, LandExpansionManager.ExpansionUnlockAnimationLength + LandExpansionManager.ExpansionFireworksDelay));
		}

		if (raiseEvent)
		{
			if (_paidInvestment != null && _paidInvestment.rewards != null && _paidInvestment.rewards.Length > 0)
			{
				InventoryHelper.AddItems(_paidInvestment.rewards, "LandExpansionComplete", HudResourceUpdateActionType.Doober, "", gameObject);
			}
			_paidInvestment = null;
			if (ExpansionComplete != null)
			{
				ExpansionComplete(this);
			}
		}
	}

	private IEnumerator DestroyAfter(GameObject target, float seconds)
	{
		yield return new WaitForSeconds(seconds);
		if (target != null)
		{
			Destroy(target);
		}
	}

	private IEnumerator CompleteExpansionDelayed(bool playAnimation, bool raiseEvent, float delay)
	{
		yield return new WaitForSeconds(delay);
		CompleteExpansion(playAnimation, raiseEvent, 0f);
	}
}
