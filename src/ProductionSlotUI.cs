/*
 * Displays one production queue slot and keeps it in step with its order's state: locked, add-slot
 * (extra, with a hard-currency price), empty, queued, working, complete or ready to collect. Init
 * and Reconfigure both run ConfigureUi, which fills icons, names, reward and rush price, binds the
 * buttons and calls CheckOrderState to toggle the state groups. Each frame, Update polls a working
 * order for the timer and rush price, and it fires the done callback once when the order becomes
 * Done. Rushes reported by ProductionBuilding reconfigure the matching slot, and ResetToEmpty
 * plays the collect tween before reinitialising the slot as empty.
 */
using System;
using UnityEngine;
using Wellezo.Dravalin.ZLocalization;

public class ProductionSlotUI : MonoBehaviour
{
	/// <summary>
	/// Each prefix is followed by the slot index to name the background or the rush button, so slot
	/// 2 gives "ProductionSlot_Slot_2".
	/// </summary>
	private const string PRODUCTION_SLOT_PREFIX = "ProductionSlot_Slot_";
	private const string PRODUCTION_SLOT_RUSH_PREFIX = "ProductionSlotRush_Slot_";

	[SerializeField]
	protected UISprite[] _fictionIcons;
	[SerializeField]
	protected UILabel _fictionLabel;
	[SerializeField]
	protected UILabel _timeLabel;
	
	public ProductionBuildingOrder Order { get; private set; }
	public bool IsLocked { get; private set; }
	
	/// <summary>
	/// True while an extra-cost getter is held; ConfigureUi drops the getter when it returns zero
	/// or less.
	/// </summary>
	public bool IsExtra 
	{
		get
		{
			return getExtraCost != null;
		}
	}
	
	/// <summary>
	/// Only slot index 0 counts as first; the index is -1 until Init runs.
	/// </summary>
	public bool IsFirst
	{
		get
		{
			return _slotIndex == 0;
		}
	}
	
	[SerializeField]
	protected GameObject[] _emptyGroups;
	
	[SerializeField]
	protected GameObject[] _emptyFirstGroups;
	
	[SerializeField]
	protected GameObject[] _queuedGroups;
	
	[SerializeField]
	protected GameObject[] _workingGroups;
	
	[SerializeField]
	protected GameObject[] _completeGroups;
	
	[SerializeField]
	protected GameObject[] _collectGroups;
	
	[SerializeField]
	protected GameObject[] _addSlotGroups;
    
	[SerializeField]
	protected GameObject[] _lockedGroups;
	
	[SerializeField]
	protected CityUICenteredIconLabel _rewardAmount;
	
	[SerializeField]
	protected UISprite _extraCostIcon;
	
	[SerializeField]
	protected UILabel _extraCostLabel;
	
	[SerializeField]
	protected SVButtonCallDelegate _buyThroughButton;
	
	[SerializeField]
	protected CityUICenteredIconLabel _buyThroughAmountLabel;
	
	[SerializeField]
	protected SVButtonCallDelegate _onClickDelegate;
	
	[SerializeField]
	protected UISimpleTweenerGroup[] _slotFillTweeners;
	
	[SerializeField]
	protected UISimpleTweenerGroup[] _slotPulseTweeners;
	
	[SerializeField]
	protected Transform _tweenTransform;
	
	[SerializeField]
	protected Transform _tweenTransformAlt;
	
	[SerializeField]
	protected float _harvestableIdleDelay = 3f;
	/// <summary>
	/// Marks the next time the idle tween may play; Update moves it forward by
	/// _harvestableIdleDelay each time it is reached.
	/// </summary>
	private DateTime nextHop = DateTime.Now;
	
	[SerializeField]
	protected UISimpleTweenerGroup _harvestableIdleTweener;
	/// <summary>
	/// _wasFree latches the free rush label so it is written only once, and wasDone lets the done
	/// callback fire only on the change to Done.
	/// </summary>
	private bool _wasFree = false;
    private bool wasDone = false;

	[SerializeField]
	protected float _tweenFromTime = 0.5f;
    [SerializeField]
    protected float _tweenFromHeight = -100f;
	
	[SerializeField]
	protected UISimpleTweenerGroup _onCollectTweener;
	
	[SerializeField]
	protected GameObject _productionSlotBackground;
	
	private Action<ProductionBuildingOrder> _onClickCallback;
	
	private Action<ProductionBuildingOrder> _rushCallback;
	
	private Action<ProductionBuildingOrder> _doneCallback;

	private CanCollectDelegate canCollect;
	
	private ExtraCostDelegate getExtraCost;

	public delegate bool CanCollectDelegate(ProductionBuildingOrder order);

	public delegate int ExtraCostDelegate();

	private int _slotIndex = -1;
	
	/// <summary>
	/// Shared by every slot: false tweens _tweenTransform and true tweens _tweenTransformAlt.
	/// </summary>
	public static bool whichMode = true;
	
	/// <summary>
	/// Passing a null order with the default flags makes an empty slot. A slot counts as locked
	/// when asked to be or when it is an extra slot. wasDone is taken after ConfigureUi, so an
	/// order that is already Done at Init does not trigger the done callback.
	/// </summary>
	public void Init(int slotIndex, ProductionBuildingOrder order = null, bool isLocked = false, Action<ProductionBuildingOrder> onClickCallback = null, Action<ProductionBuildingOrder> onRushCallback = null, Action<ProductionBuildingOrder> onDoneCallback = null, CanCollectDelegate canCollect = null, ExtraCostDelegate getExtraCost = null)
	{
		Order = order;
		this.canCollect = canCollect;
		this.getExtraCost = getExtraCost;
		IsLocked = isLocked || IsExtra;

		_slotIndex = slotIndex;
		_onClickCallback = onClickCallback;
		_rushCallback = onRushCallback;
		_doneCallback = onDoneCallback;
		_wasFree = false;
		
		this.ConfigureUi();

        wasDone = Order != null && Order.State == ProductionBuildingOrderState.Done;
	}

	public void Reconfigure()
	{
		this.ConfigureUi();
	}

	private void ConfigureUi()
	{
		if (IsExtra)
		{
			// A non-positive price clears the getter, so IsExtra is false from here on, but
			// IsLocked keeps the value Init computed while the getter was held; a getter returning
			// 0 at Init therefore leaves a locked, non-extra slot that shows the locked groups.
			int hardCost = getExtraCost();
			if (hardCost <= 0)
			{
				getExtraCost = null;
			}
			else
			{
				if (_extraCostIcon != null)
				{
					UIHelper.SetIconForProtoItem(_extraCostIcon, GameProtoDatabase.GetHardCostCurrencyName());
				}

				if (_extraCostLabel != null)
				{
					_extraCostLabel.text = Convert.ToString(hardCost);
				}
			}
		}
		
		if(Order != null && Order.Data != null){
			
		
			if(_fictionIcons != null)
			{
				foreach(UISprite icon in _fictionIcons)
				{
					if(icon != null)
					{
						UIHelper.SetIcon(icon, Order.Data.fictionIcon);
					}
				}
			}
			
			
			if(_fictionLabel != null)
			{
				_fictionLabel.text = LocHelper.GetItemNameFromFictionName(Order.Data.fictionName);
			}
		}
		else if(_fictionLabel != null)
		{
			// Clears the name when there is no order data.
			_fictionLabel.text = "";
		}
		
		// Reward, rush price and rush button are set only for an unlocked slot holding an order,
		// and _buyThroughButton is required on this path.
		if(IsLocked == false && Order != null){
			UpdateRewardText();
			
			UpdateBuyThroughAmountLabel();
			_buyThroughButton.name = PRODUCTION_SLOT_RUSH_PREFIX + _slotIndex;
			_buyThroughButton.Clicked -= OnBuyThroughClicked;
			_buyThroughButton.Clicked += OnBuyThroughClicked;
		}
		
		this.CheckOrderState();
		
		// Unsubscribing first keeps a single handler across repeated ConfigureUi calls.
		_onClickDelegate.Clicked -= OnClicked;
		_onClickDelegate.Clicked += OnClicked;
		
		_productionSlotBackground.name = PRODUCTION_SLOT_PREFIX + _slotIndex;

		if (_onCollectTweener != null)
		{
			// Restores the collect tweener to unit scale on every configure.
			_onCollectTweener.transform.localScale = Vector3.one;
		}
	}

	private void ShowHideGroups(GameObject[] gos, bool active)
	{
		if(gos != null)
		{
			foreach(GameObject go in gos)
			{
				if(go != null)
				{
					go.SetActive(active);
				}
			}
		}		
	}
	
	/// <summary>
	/// Shows or hides each group set from the current state, and several sets can be visible at
	/// once: a Done, unlocked, collectable order shows both the complete and the collect groups.
	/// </summary>
	private void CheckOrderState()
	{
		ShowHideGroups(_lockedGroups, IsLocked && !IsExtra);
		ShowHideGroups(_addSlotGroups, IsExtra);
		// For slot 0, the first-slot empty groups replace the normal empty groups whenever any are
		// assigned; otherwise slot 0 falls back to the normal ones.
		ShowHideGroups(_emptyGroups, Order == null && !IsLocked && !(IsFirst && _emptyFirstGroups != null && _emptyFirstGroups.Length > 0));
		ShowHideGroups(_emptyFirstGroups, Order == null && !IsLocked && IsFirst);
		ShowHideGroups(_queuedGroups, Order != null && Order.State == ProductionBuildingOrderState.NotStarted);
		ShowHideGroups(_workingGroups, Order != null && Order.State == ProductionBuildingOrderState.Working);
		ShowHideGroups(_completeGroups, Order != null && Order.State == ProductionBuildingOrderState.Done);
		// Collect groups also need canCollect to allow it, and a null predicate allows collection.
		ShowHideGroups(_collectGroups, Order != null && !IsLocked && Order.State == ProductionBuildingOrderState.Done && (canCollect == null || canCollect(Order)));
	}
	
	
	/// <summary>
	/// Plays the fill tweens only for an order that is not yet Done.
	/// </summary>
	public void Spawn()
	{
        if (Order != null && Order.State != ProductionBuildingOrderState.Done && _slotFillTweeners != null)
		{
			foreach(UISimpleTweenerGroup s in _slotFillTweeners)
			{
				if(s != null)
				{
					s.DoTween();	
				}
			}
		}
		
	}
	
	public void Pulse()
	{
		if(_slotPulseTweeners != null)
		{
			foreach(UISimpleTweenerGroup p in _slotPulseTweeners){
				if(p != null)
				{
					p.DoTween();	
				}
			}
		}
	}
	public void TweenFrom (Vector3 position)
	{
			if(!whichMode)
				TweenFrom(_tweenTransform, position);
			else
				TweenFrom(_tweenTransformAlt, position);
	
	}
    /// <summary>
    /// Moves tweenTransform to the world position, then animates it in its parent's local space
    /// back to this slot. A start to the right of the slot gives a straight eased move; otherwise X
    /// and Y are tweened separately so the path arcs.
    /// </summary>
    private void TweenFrom (Transform tweenTransform, Vector3 position)
    {
        if(tweenTransform != null)
        {
	        tweenTransform.position = position;
	        
	        if(position.x > base.transform.position.x)
	        {
	            ZTween.LocalMoveTo(tweenTransform.gameObject, tweenTransform.parent.InverseTransformPoint(transform.position), _tweenFromTime, ZTween.Ease.EaseInOutCubic);
	        }
	        else
	        {
	            Vector3 startPos = tweenTransform.localPosition;
	            Vector3 finalPos = tweenTransform.parent.InverseTransformPoint(transform.position);
	            // apex sits half of _tweenFromHeight away from the midpoint and newApex the full
	            // height, so with the default -100 they are -50 and -100 in local Y.
	            Vector3 apex = (startPos + finalPos) * 0.5f + new Vector3(0f, _tweenFromHeight * 0.5f, 0f);
	            Vector3 newApex = (startPos + finalPos) * 0.5f + new Vector3(0f, _tweenFromHeight, 0f);
				
				// Example with _tweenFromTime 0.5: totalTime is 0.25, upTime and downTime are
				// 0.125 each, the X move lasts 0.25 and is also given upTime, and the four Y steps
				// add up to 0.5.
				float totalTime = _tweenFromTime * 0.5f;
				float upTime = totalTime * 0.5f;
				float downTime = totalTime - upTime;
	            
	            ZTween.Group group = ZTween.CreateGroup(true);
	            group.LocalMoveToX(tweenTransform.gameObject, finalPos, downTime * 2, ZTween.Ease.EaseInOutQuad, upTime);
	            ZTween.SequenceGroupInterface seq = group.AddSequence();
	            seq.LocalMoveToY(tweenTransform.gameObject, apex, upTime, ZTween.Ease.EaseInQuad);
	            seq.LocalMoveToY(tweenTransform.gameObject, newApex, downTime, ZTween.Ease.EaseOutQuad);
		
	            seq.LocalMoveToY(tweenTransform.gameObject, apex, downTime, ZTween.Ease.EaseInQuad);
	            seq.LocalMoveToY(tweenTransform.gameObject, finalPos, upTime, ZTween.Ease.EaseOutQuad);
	        }
        }
    }

    /// <summary>
    /// Runs every frame. It plays the idle tween at most once per _harvestableIdleDelay seconds
    /// while the first collect group is active, refreshes the timer and rush price for a working
    /// order, and detects the change to Done.
    /// </summary>
    void Update ()
    {
		DateTime now = DateTime.Now;
		if(now >= nextHop)
		{
			if(_collectGroups != null && _collectGroups.Length > 0 && _collectGroups[0] != null && 
				_collectGroups[0].activeInHierarchy && _harvestableIdleTweener != null)
			{
				_harvestableIdleTweener.DoTween();
			}
			nextHop = now.AddSeconds(_harvestableIdleDelay);
		}
		
		if(Order != null && Order.State == ProductionBuildingOrderState.Working)
		{
			
			if(_timeLabel != null)
			{
				// Remaining time is cast to whole seconds for display.
				_timeLabel.text = SVTime.SecondsAsFormattedString((int)Order.RemainingTime);
			}
			
			if(_buyThroughAmountLabel != null)
			{
				UpdateBuyThroughAmountLabel();
			}
			
			//I shouldn't have to do this - but let's see if we can't poll for some changes.
			CheckOrderState();
		}

        // wasDone guards this block so the done callback runs once per change to Done; only Init
        // resets it.
        if(Order != null && Order.State == ProductionBuildingOrderState.Done && !wasDone)
		{
            wasDone = true;
			//I shouldn't have to do this - but let's see if we can't poll for some changes.
			CheckOrderState();

            if (_doneCallback != null)
            {
                _doneCallback(Order);
            }
		}
	}
	
	/// <summary>
	/// Requires Order and _buyThroughAmountLabel. The free text and hidden icon are written only on
	/// the first free call; while the order is not free, the hard-currency price is recomputed from
	/// the remaining seconds on every call.
	/// </summary>
	private void UpdateBuyThroughAmountLabel()
	{
		if(Order.IsFree() && _wasFree == false)
		{
			_wasFree = true;
			_buyThroughAmountLabel.SetText(ZLoc.T("Dialogs", "Free_Cost"));
			_buyThroughAmountLabel.SetIconShown(false);
		}
		else if(Order.IsFree() == false)
		{
			_buyThroughAmountLabel.SetText(
					HardCurrencyHelper.GetHCCostForTime((int)Order.RemainingTime).ToString());
					
			_buyThroughAmountLabel.SetIconShown(true);
		}
		
		_buyThroughAmountLabel.CenterContent();
	}

	private void OnClicked(object sender, EventArgs e)
	{
		if(_onClickCallback != null)
		{
			_onClickCallback(Order);
		}
	}
	
	private void OnBuyThroughClicked(object sender, EventArgs e)
	{
		// A rush is passed on only while the order is Working.
		if(Order != null && Order.State == ProductionBuildingOrderState.Working && _rushCallback != null)
		{
			_rushCallback(Order);
		}
	}
	
	private void OnOrderRushed(ProductionBuilding building, ProductionBuildingOrder order, int hcCost, long timeRemaining )
	{
		// This is necessary to deactivate the subscription on the prefab clone
		if(this == null)
		{
			return;
		}
		
		// Only the slot showing the rushed order reconfigures.
		if(order == Order)
		{
			this.ConfigureUi();
		}
	}
	
	private void Start()
	{
		ProductionBuilding.ProductionBuildingOrderRushed += OnOrderRushed;
		
	}
	
	private void OnDestroy()
	{
		ProductionBuilding.ProductionBuildingOrderRushed -= OnOrderRushed;
		_onClickDelegate.Clicked -= OnClicked;
		_buyThroughButton.Clicked -= OnBuyThroughClicked;
	}

	/// <summary>
	/// Drops the callbacks at once, then, when the collect tween finishes, calls Init with only the
	/// slot index, leaving no order, no lock, no collect predicate and no extra cost.
	/// </summary>
	public void ResetToEmpty()
	{
		_onClickCallback = null;
		_rushCallback = null;
		_doneCallback = null;
		
		_onCollectTweener.DoTween(() => {
			Init(_slotIndex);
		});
	}

	/// <summary>
	/// Shows the goods amount when it is positive and otherwise the first reward amount, always
	/// with the goods icon; Order must be set before this is called.
	/// </summary>
	public void UpdateRewardText()
	{
		// Used by the simple bonus to recacluate the amount of goods the order is going to give.
		if(_rewardAmount != null)
		{
			int goodsReward = Order.GetGoodsRewardAmount();
			
			if(goodsReward > 0)
			{
				_rewardAmount.SetText(LocHelper.T2Dialog("plusCount", new object[] {"count", Order.GetGoodsRewardAmount()}));
			}else
			{
				_rewardAmount.SetText(LocHelper.T2Dialog("plusCount", new object[] {"count", Order.GetFirstRewardAmount()}));
			}
	
			_rewardAmount.SetIcon(UIPrefabHelper.GoodsIconName);
			_rewardAmount.CenterContent();
		}
	}
	
	/// <summary>
	/// Order must be set; this method has no null check.
	/// </summary>
	public bool IsDone()
	{
		return Order.State == ProductionBuildingOrderState.Done;
	}
}
