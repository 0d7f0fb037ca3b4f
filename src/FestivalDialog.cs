/*
 * Shows one festival's orders and rewards. From here the owner fills orders from their own
 * inventory or asks others for help, and a visitor donates items to the owner's orders. Open gets
 * the dialog from the UI manager and calls Init, which keeps the festival, builds one order cell
 * per order and one reward cell per reward, and records where each reward sits on screen for the
 * later Finish and harvest calls. Order cells subscribe to the SelectedOrder and RefreshOrders
 * actions, so one invoke updates the dialog and every cell together. Update polls the festival
 * state every frame, and DialogStart reads Data, so both rely on Init having run first, as Open
 * does.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FestivalDialog : CityUIDialog
{
	//These prefabs are the child grids which we instantiate and display information about providing rewards and requests for help
	public GameObject orderCellPrefab;
	public GameObject rewardCellPrefab;
	//Active group when an order is selected
	public GameObject SelectedGroup;
	//Active group when an order is completed
	public GameObject CompletedGroup;
	//Active group when no order is selected
	public GameObject NothingSelectedGroup;
	
	public SVLocLabel titleLabel, timeTitleLabel, timeLabel;
	//The grids who containt the child cells
	public UIGrid orderGrid;
	public FestivalRewardCell permitReward;
	public SVLocLabel askLabel;
	public SVLocLabel completeOrderLabel;
	public UIButton askButton;
	public UIButton supplyButton, donateButton;
	public UISprite guildBadge;
	public GameObject askAllGroup, askGuildGroup, askNoGuildGroup;
	public SVLocLabel completeLabel;
	public UIButton dismissButton, completeButton;
	public TweenScale completeButtonPulse;

	/// <summary>
	/// Set only by Init. Update, the button handlers and RequestCount all dereference _festival.
	/// </summary>
	private ProtoFestival _data;
	private Festival _festival;

	public FestivalSelectedOrderCell selectedCell;
	public UISimpleTweener fadeInSelectedCellTweener;
	public UISimpleTweener fadeOutSelectedCellTweener;
	/// <summary>
	/// Holds viewport positions (0..1 screen fractions) keyed by reward item id, filled in Init and
	/// passed to Festival.Finish. A repeated item id overwrites the earlier entry.
	/// </summary>
	Dictionary<string, Vector3> festivalRewardLocations = new Dictionary<string, Vector3>();

	/// <summary>
	/// Holds the latest selection request. It is read only when the fade-out ends, so taps made
	/// during a fade-out leave just the last cell to be shown.
	/// </summary>
	FestivalOrderCell nextCell;

	/// <summary>
	/// Raised after an ask or donate callback. Ask always passes an empty string, and a successful
	/// donate passes the festival owner's PlayerId.
	/// </summary>
	public delegate void FestivalRequestHandler(string friendID);
	public static event FestivalRequestHandler OnFestivalDonate;
	public static event FestivalRequestHandler OnFestivalAsk;

	/// <summary>
	/// Multicast. This dialog adds OnOrderSelected in DialogStart, and each order cell adds its own
	/// OnSelected in its Init.
	/// </summary>
	public Action<FestivalOrderCell> SelectedOrder;
	public Action RefreshOrders;
	public UIGrid festivalRewardGrid;

	public ProtoFestival Data
	{
		get
		{
			return _data;
		}
	}

	public int RequestCount
	{
		get
		{
			return _festival.RequestCount;
		}
	}
	
	static void RaiseOnFestivalDonate(string friendID)
	{
		if(OnFestivalDonate != null) {
			OnFestivalDonate(friendID);
		}
	}

	static void RaiseOnFestivalAsk(string friendID)
	{
		if(OnFestivalAsk != null) {
			OnFestivalAsk(friendID);
		}
	}
	
	public static FestivalDialog Open(Festival festival)
	{
		FestivalDialog result = SVUIManager.Instance.OpenDialogByProtoIdAndGetComponent<FestivalDialog>("FestivalDialog");
		result.Init(festival);
		Festival.RaiseFestivalOpened(festival);
		return result;
	}

	protected override void DialogStart()
	{
		if(!string.IsNullOrEmpty(Data.uiOpenSound)) {
			SVEngineNotifications.RaiseSound(Data.uiOpenSound);
		}
		HUDTweenManager.RaiseTween(HUDTweenType.DisperseAll);
		// Invoking with null at once puts the selection panel and the buttons into the
		// nothing-selected state, and every cell already subscribed clears its _selected flag.
		SelectedOrder += OnOrderSelected;
		SelectedOrder(null);
		// Guild info can change which orders show guild badges, so its arrival refreshes all
		// cells. OnDestroy removes this handler.
		NeighborVisitManager.OnGuildInfoArrived += OnGuildInfoArrived;
	}
	
	protected override void OnDestroy()
	{
		// Undoes the HUD disperse tween raised in DialogStart.
		HUDTweenManager.RaiseReset(HUDTweenType.DisperseAll);
		NeighborVisitManager.OnGuildInfoArrived -= OnGuildInfoArrived;
	}

	void Init(Festival festival)
	{
		_festival = festival;
		_data = festival.Data;

		if(titleLabel != null)
		{
			titleLabel.LocalizeWithReplacements("festival", _data.GetItemNameToken());
		}

		if(timeTitleLabel != null)
		{
			// These per-festival keys are optional; for id X the key is Festival_TimeHeader_X.
			// When a key is missing, the label keeps its prefab text.
			if(Wellezo.Dravalin.ZLocalization.ZLoc.Exists("Dialogs", "Festival_TimeHeader_" + _data.id))
			{
				timeTitleLabel.Localize("Dialogs", "Festival_TimeHeader_" + _data.id);
			}
		}

		if(completeOrderLabel != null) {
			if(Wellezo.Dravalin.ZLocalization.ZLoc.Exists("Dialogs", "Festival_CompleteOrder_"+_data.id)) {
				completeOrderLabel.Localize("Dialogs", "Festival_CompleteOrder_"+_data.id);
			}
		}
		
		if(completeLabel != null) {
			if(Wellezo.Dravalin.ZLocalization.ZLoc.Exists("Dialogs", "Festival_Complete_"+_data.id)) {
				completeLabel.Localize("Dialogs", "Festival_Complete_"+_data.id);
			}
		}
		
		// each festival has orders that can be listed
		foreach(var o in festival.Orders())
		{
			// NGUITools.AddChild creates the instance under the grid, and the grid's AddChild then
			// registers it for layout.
			GameObject orderRequestObj = NGUITools.AddChild(orderGrid.gameObject, orderCellPrefab);
			orderGrid.AddChild(orderRequestObj.transform);
			FestivalOrderCell cell = orderRequestObj.GetComponent<FestivalOrderCell>();
			cell.Init(o, this);
		}

		// each festival has item rewards that can be listed
		foreach(ProtoItemAmount reward in festival.Rewards())
		{
			// Permits go to the fixed permitReward cell. If that cell is not assigned, Permits
			// fall through to an ordinary grid cell.
			if(reward.item == "Permits" && permitReward != null)
			{
				permitReward.Init(reward);
				
				//we need to take a snapshot of the position of the reward for use later
				if(UICamera.mainCamera != null)
				{
					// With no UI camera, no position is stored for this item.
					festivalRewardLocations[reward.item] = UICamera.mainCamera.WorldToViewportPoint(permitReward.transform.position);
				}
			}
			else
			{
				GameObject rewardObject = NGUITools.AddChild(festivalRewardGrid.gameObject, rewardCellPrefab);
				festivalRewardGrid.AddChild(rewardObject.transform);
				FestivalRewardCell cell = rewardObject.GetComponent<FestivalRewardCell>();
				cell.Init(reward);
				//we need to take a snapshot of the position of the reward for use later
				if(UICamera.mainCamera != null)
				{
					festivalRewardLocations[reward.item] = UICamera.mainCamera.WorldToViewportPoint(rewardObject.transform.position);
				}
			}
		}
		
		// The owner sees ask and supply, and a visitor sees only donate. Both ask and donate start
		// disabled when festival requests are switched off globally; OnOrderSelected recomputes
		// them once there is a selection.
		bool isVisiting = SVVisitModeManager.VisitMode;
		if(askButton != null)
		{
			askButton.gameObject.SetActive(!isVisiting);
		}
		if(supplyButton != null)
		{
			supplyButton.gameObject.SetActive(!isVisiting);
		}
		if(donateButton != null)
		{
			donateButton.gameObject.SetActive(isVisiting);
		}
		if(askButton != null)
		{
			askButton.isEnabled = Festival.RequestsEnabled();
		}
		if(donateButton != null)
		{
			donateButton.isEnabled = Festival.RequestsEnabled();
		}
	}
	
	void Update()
	{	
		bool isVisiting = SVVisitModeManager.VisitMode;
		if(timeLabel != null)
		{
			// This is re-localized every frame so the countdown keeps moving.
			timeLabel.LocalizeWithReplacements("time", SVTime.SecondsAsFormattedString(_festival.Duration,2));
		}

		if(dismissButton != null)
		{
			dismissButton.isEnabled = _festival.State == FestivalState.Idle && !isVisiting;
		}
		// The check at the next line runs before completeButton is updated further down, so it
		// still shows last frame's value. If the festival was Complete last frame and the player
		// was not visiting, Finish pays out the rewards before the dialog closes.
		if(_festival.State == FestivalState.Cooldown)
		{
			if(completeButton != null && completeButton.isEnabled)
			{
				_festival.Finish(gameObject,festivalRewardLocations);	
			}
			
			SVDialog d = gameObject.GetComponent<SVDialog>();
			if(d != null)
			{
				d.CloseDialog();
			}
		}

		if(completeButton != null)
		{
			completeButton.isEnabled = _festival.State == FestivalState.Complete && !isVisiting;
		}
		if(completeButtonPulse != null)
		{
			completeButtonPulse.enabled = _festival.State == FestivalState.Complete && !isVisiting;
		}

		if(askLabel != null)
		{
			// The max is the sum of both limits, so it reads for example 2 of 3+2=5 requests.
			askLabel.LocalizeWithReplacements("current", _festival.RequestCount.ToString(), "max", (FestivalOrder.RequestLimitAnyone + FestivalOrder.RequestLimitGuild).ToString());
		}
	}

	void OnGuildInfoArrived()
	{
		if(RefreshOrders != null)
		{
			RefreshOrders();
		}
	}

	public void OnDismiss()
	{
		FestivalDismissDialog.Open(_festival);
	}

	public void OnComplete()
	{
		// The dialog closes only when Finish reports success. On failure it stays open.
		if(_festival.Finish(gameObject,festivalRewardLocations))
		{
			SVEngineNotifications.RaiseSound("sndTap");
			SVDialog d = gameObject.GetComponent<SVDialog>();
			if(d != null)
			{
				d.CloseDialog();
			}
		}
	}

	public void OnAsk()
	{
		if (selectedCell != null && selectedCell.Order != null)
		{
			SVEngineNotifications.RaiseSound("sndTap");
			// Once RequestCount reaches RequestLimitAnyone, further asks need a guild. With a
			// limit of 3, a count of 3 and no guild, the join-guild dialog opens instead of
			// sending a request.
			if(_festival.RequestCount >= FestivalOrder.RequestLimitAnyone &&
			   GuildManager.CurrentGuild == null)
			{
				FestivalGuildJoinDialog.Open(this);
				return;
			}

			if(askButton != null)
			{
				// The button stays disabled while the request is in flight, which blocks repeat
				// taps. The callback enables it again.
				askButton.isEnabled = false;
			}

			FestivalOrder order = selectedCell.Order;
			order.RequestHelp((bool success) =>
			{
				// Unity's overloaded == reports a destroyed object as null, so a reply that
				// arrives after the dialog is gone does nothing.
				if(this == null)
				{
					return;
				}
				if(success)
				{
					string helpType = (string.IsNullOrEmpty(order.guildId) ? "global" : "guild");

					StatManager.Instance.TrackCount("game_action",
					                                "ask_help", 
					                                "festival",
					                                helpType, 
					                                order.stack.item, 
					                                order.stack.amount.ToString(), 1);
				}
				if(askButton != null)
				{
					// The button comes back only while the order is still Unfulfilled and requests
					// stay enabled.
					askButton.isEnabled = (order.State == FestivalOrderState.Unfulfilled &&
					                       Festival.RequestsEnabled());
				}
				if(RefreshOrders != null)
				{
					RefreshOrders();
				}
				// This is raised whether or not the request succeeded.
				RaiseOnFestivalAsk(string.Empty);
			});
		}
	}

	/// <summary>
	/// A donation needs an Active order and the donor holding the full stack. The order must also
	/// either have no guild id, or the donor's current guild id must equal the visited player's
	/// guild id.
	/// </summary>
	static bool CanDonate(FestivalOrder o)
	{
		bool result = o.State == FestivalOrderState.Active && 
			(string.IsNullOrEmpty(o.guildId) || 
			 (NeighborVisitManager.Instance != null && 
			  NeighborVisitManager.Instance.VisitModeGuildInfo != null && 
			  GuildManager.CurrentGuild != null && 
			  GuildManager.CurrentGuild.Id == NeighborVisitManager.Instance.VisitModeGuildInfo.Id)) &&
			InventoryHelper.CheckItems(new ProtoItemAmount[]{o.stack});
		return result;
	}

	public void OnDonate()
	{
		if(selectedCell == null || selectedCell.Order == null)
		{
			return;
		}

		// The order, the cell object and the reward positions are captured before the async call,
		// because the selection can change before the reply arrives.
		FestivalOrder order = selectedCell.Order;
		GameObject go = selectedCell.gameObject;
		Dictionary<string,Vector3> rewardLocations = selectedCell.OrderRewardLocations;

		// The click is counted before CanDonate, so rejected taps are tracked too.
		StatManager.Instance.TrackCount("board",
		                                "click",
		                                "festival",
		                                "fulfill_donor",
		                                order.stack.item, 
		                                order.stack.amount.ToString(), 1);

		if(!CanDonate(order))
		{
			return;
		}

		if(donateButton != null)
		{
			donateButton.isEnabled = false;
		}

		// The visited player's id is captured now, so the transaction names the player whose order
		// it was even if visit mode changes before the reply.
		string playerId = SVVisitModeManager.VisitModePlayerId;
		order.IssueHelp((bool success) =>
		                {
			if(this == null)
			{
				return;
			}
			if(donateButton != null)
			{
				donateButton.isEnabled = (CanDonate(order) && 
				                          Festival.RequestsEnabled());
			}
			if(success)
			{
				// On success the donated stack is queued for spending. A transaction tagged
				// iFestivalTap, carrying the saved order, is appended under the donor's own player
				// id. Then the order is harvested and the donate event fires with the festival
				// owner's id.
				NeighborVisitManager.Instance.QueueItemSpend(order.stack);
				
				var transaction = new Dictionary<string, object>() {
					{"action",    "iFestivalTap"},
					{"playerId",  playerId},
					{"data",      order.Save()}
				};
				
				FriendAppendBlobManager appendBlobManager = FriendAppendBlobManager.Instance;
				if(appendBlobManager != null)
				{
					appendBlobManager.AddTransaction(SVGameManager.PlayerIDString, "socialManager", transaction);
				}
				OnCompleteOrderInternal(order, go, rewardLocations);
				RaiseOnFestivalDonate(_festival.PlayerId);
			}
		});
	}

	/// <summary>
	/// The order is harvested first, then selection is cleared, then every cell refreshes, so the
	/// cells redraw after harvesting.
	/// </summary>
	void OnCompleteOrderInternal(FestivalOrder order, GameObject go, Dictionary<string,Vector3> rewardLocations)
	{
		_festival.HarvestCompletedOrder(order, go, rewardLocations);
		if(SelectedOrder != null) {
			SelectedOrder(null);
		}
		if(RefreshOrders != null)
		{
			RefreshOrders();
		}
	}

	public void OnCompleteOrder()
	{
		// The tap sound plays even when nothing is selected.
		SVEngineNotifications.RaiseSound("sndTap");
		if (selectedCell != null && selectedCell.Order != null)
		{
			FestivalOrder order = selectedCell.Order;
			GameObject go = selectedCell.gameObject;
			Dictionary<string,Vector3> rewardLocations = selectedCell.OrderRewardLocations;

			StatManager.Instance.TrackCount("board",
			                                "click",
			                                "festival",
			                                "fulfill",
			                                order.stack.item, 
			                                order.stack.amount.ToString(), 1);

			ProtoItemAmount[] costs = new ProtoItemAmount[]{order.stack};
			// If the items are held, they are removed, tracked and reported before the order is
			// harvested.
			if (InventoryHelper.CheckItems(costs))
			{
				InventoryHelper.RemoveItems(costs, "FestivalOrder");
				
				StatManager.Instance.TrackCount("game_action",
				                                "fulfill_order",
				                                "festival",
				                                null, 
				                                costs[0].item, 
				                                costs[0].amount.ToString(), 1);

				Festival.RaiseFestivalOrderCompleted(order.stack,order.rewards);

				OnCompleteOrderInternal(order, go, rewardLocations);
			}
			else
			{
				// If items are missing, the out-of-resources flow starts. After a buy-through, the
				// callback takes the missing amount of this item from the last matching entry (0
				// if none), reports it, and re-enters OnCompleteOrder. That second call checks the
				// inventory again and needs selectedCell to still hold the order. Cancelling does
				// nothing.
				InventoryHelper.OutOfResources(costs, true, false,"festival_order",
				                               (int hcSpent, List<ProtoItemAmount> missingItems) =>
				{
					int amount = 0;
					foreach(ProtoItemAmount l in missingItems)
					{
						if(l!=null && l.item == costs[0].item)
						{
							amount = l.amount;
						}
					}
					Festival.RaiseOrderBuyThrough(hcSpent,costs[0],amount); 
					OnCompleteOrder();
				},() =>
				{
					// onCancel
				},null,"festival","fulfill",order.stack.item);
			}
		}
	}

	/// <summary>
	/// This cross-fades the selection panel. The fade-out runs first, switchSelected fills the
	/// panel at its end, and the fade-in follows.
	/// </summary>
	public void OnOrderSelected(FestivalOrderCell cell)
	{
		nextCell = cell;

		Action switchSelected = () =>
		{
			if(nextCell != null)
			{
				selectedCell.Init(nextCell.order, _festival);
			}
			else
			{
				selectedCell.Init(null, _festival);
			}

			bool haveSelection = (selectedCell != null && selectedCell.Order != null);
			if(askButton != null)
			{
				// Asking needs a selected Unfulfilled order that allows a help request, with
				// requests enabled.
				askButton.isEnabled = (haveSelection && 
				                       (selectedCell.Order.State == FestivalOrderState.Unfulfilled && 
				                        selectedCell.Order.CanRequestHelp() && Festival.RequestsEnabled()));
			}
			if(askAllGroup != null)
			{
				// The three groups split on RequestCount against RequestLimitAnyone and on guild
				// membership. Below the limit only askAllGroup shows; at or above it,
				// askGuildGroup or askNoGuildGroup shows.
				askAllGroup.SetActive(_festival.RequestCount < FestivalOrder.RequestLimitAnyone);
			}
			if(askGuildGroup != null)
			{
				askGuildGroup.SetActive(_festival.RequestCount >= FestivalOrder.RequestLimitAnyone &&
				                        GuildManager.CurrentGuild != null);
			}
			if(askNoGuildGroup != null)
			{
				askNoGuildGroup.SetActive(_festival.RequestCount >= FestivalOrder.RequestLimitAnyone &&
				                          GuildManager.CurrentGuild == null);
			}
			if(guildBadge != null && GuildManager.CurrentGuild != null)
			{
				UIHelper.SetIcon(guildBadge, GuildManager.CurrentGuild.BannerIcon);
			}
			if(donateButton != null)
			{
				donateButton.isEnabled = (haveSelection &&
				                          CanDonate(selectedCell.Order) &&
				                          Festival.RequestsEnabled());
			}
		};

		// A running fade-in is cut short. If a fade-out is already running, the method returns:
		// that fade-out's end will call switchSelected with the nextCell just stored.
		if(fadeInSelectedCellTweener != null && fadeInSelectedCellTweener.IsTweening)
		{
			fadeInSelectedCellTweener.KillTween();
		}
		if(fadeOutSelectedCellTweener != null && fadeOutSelectedCellTweener.IsTweening)
		{
			return;
		}

		if(fadeOutSelectedCellTweener != null)
		{
			fadeOutSelectedCellTweener.ReRecordDefaultValues();
			fadeOutSelectedCellTweener.DoTween(()=>
			{
				switchSelected();
				if(fadeInSelectedCellTweener != null)
				{
					fadeInSelectedCellTweener.DoTween();
				}
			});
		}
		else
		{
			// Without a fade-out tweener, the panel switches at once.
			switchSelected();
		}
	}
}
