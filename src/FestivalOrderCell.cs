/*
 * Shows one order tile in the festival dialog. UpdateState picks one of five view states from the
 * order, the player's inventory and the selection flag. OnViewChanged then fills the labels,
 * icons, helper profile and guild badges. Init removes old subscriptions to the order's
 * DataReceived and the dialog's SelectedOrder and RefreshOrders before adding new ones, so calling
 * it again never doubles them, and OnDestroy removes them. Tapping broadcasts through
 * SelectedOrder, so every cell updates its flag and only the tapped one marks itself selected.
 */
using System;
using UnityEngine;

public class FestivalOrderCell : MonoBehaviour
{
	public FestivalOrder order;

	bool _selected = false;
	FestivalDialog _festivalDialog;
	
	[SerializeField] protected UISprite[] _orderSprites;
	[SerializeField] protected UILabel _orderCostLabel;
	[SerializeField] protected UISprite _scaledOrderCostIcon;
	[SerializeField] protected UILabel _scaledOrderCostLabel;
	[SerializeField] protected UISprite[] _askForHelpIcons;
	[SerializeField] protected UISprite[] _guildBadgeIcons;
	[SerializeField] protected UIWidget _miniProfileContainer;
	MiniProfile _miniProfile;
	
	[UIViewControllerEnum(typeof(CellState))]
	public UIViewController Views;
	/// <summary>
	/// The values are powers of two cast to int for Views.SetView. UpdateState sets exactly one at
	/// a time.
	/// </summary>
	enum CellState
	{
		Uncompleted = 1,
		CanBeCompleted = 2,
		Completed = 4,
		SelectedUncompleted = 8,
		SelectedCompleted = 16
	}

	void Awake()
	{
		// Content is filled in OnViewChanged, so it runs when the controller reports a view
		// change.
		Views.ViewChanged += OnViewChanged;
	}
	
	public void Init(FestivalOrder festivalOrder, FestivalDialog festivalDialog)
	{
		if(order != null)
		{
			order.DataReceived -= UpdateState;
		}

		order = festivalOrder;

		if(_festivalDialog != null)
		{
			_festivalDialog.SelectedOrder -= OnSelected;
			_festivalDialog.RefreshOrders -= UpdateState;
		}
		_festivalDialog = festivalDialog;
		if(festivalDialog != null)
		{
			festivalDialog.SelectedOrder += OnSelected;
			festivalDialog.RefreshOrders += UpdateState;
		}

		if(festivalOrder != null)
		{
			festivalOrder.DataReceived += UpdateState;
		}
		
		UpdateState();
	}

	void UpdateState()
	{
		// Complete wins over inventory. If enough items are held, the cell shows CanBeCompleted or
		// SelectedCompleted; otherwise it shows Uncompleted or SelectedUncompleted, and a null
		// order also lands there.
		CellState state = CellState.Uncompleted;
		if(order != null && order.State == FestivalOrderState.Complete)
		{
			state = CellState.Completed;
		}
		else if(order != null && InventoryHelper.CheckItem(order.stack.item, order.stack.amount))
		{
			state = _selected ? CellState.SelectedCompleted : CellState.CanBeCompleted;
		}
		else
		{
			state = _selected ? CellState.SelectedUncompleted : CellState.Uncompleted;
		}
		Views.SetView((int)state);
	}

	void OnDestroy()
	{
		if(_festivalDialog != null)
		{
			_festivalDialog.SelectedOrder -= OnSelected;
			_festivalDialog.RefreshOrders -= UpdateState;
		}
		if(order != null)
		{
			order.DataReceived -= UpdateState;
		}
		Views.ViewChanged -= OnViewChanged;
	}

	void OnViewChanged(object sender, EventArgs e)
	{
		bool isVisiting = SVVisitModeManager.VisitMode;
		
		if(_orderCostLabel != null && _scaledOrderCostLabel != null && order != null)
		{
			int current = InventoryHelper.GetItemCount(order.stack.item);;
			int total = order.stack.amount;
			// Holding 3 of a required 5 passes current 3 and amount 5. The same text goes to both
			// labels.
			string amountString = LocHelper.T2Dialog("Festival_Order_Amount", 
			                                         "current", 
			                                         current.ToString(), 
			                                         "amount", 
			                                         total.ToString());
			_orderCostLabel.text = amountString;
			_scaledOrderCostLabel.text = amountString;
		}
		
		if (_orderSprites != null && order != null) {
			foreach (UISprite sprite in _orderSprites) {
				UIHelper.SetIconForProtoItem(sprite, order.stack.item);
			}
		}

		if(_miniProfileContainer != null)
		{
			bool completed = (order != null && order.State == FestivalOrderState.Complete);
			// The helper's profile is created once for a completed order that has a helper id. In
			// every other case it is removed.
			if(completed && !string.IsNullOrEmpty(order.helperPlayerId))
			{
				if(_miniProfile == null)
				{
					_miniProfile = UIPrefabHelper.AddMiniProfile(_miniProfileContainer);
					if(_miniProfile != null)
					{
						_miniProfile.SetupWithPlayer(order.helperPlayerId,false);
						
					}
				}
				
			}
			else
			{
				if(_miniProfile != null)
				{
					// Destroys the whole profile object and clears _miniProfile, so the profile
					// can be added again afterwards.
					GameObject.Destroy(_miniProfile.gameObject);
					_miniProfile = null;
				}
			}
		}

		bool isActive = order != null && order.State == FestivalOrderState.Active;
		if(_askForHelpIcons != null)
		{
			foreach(UISprite icon in _askForHelpIcons)
			{
				if(icon != null)
				{
					// The public ask-help icon shows only for an Active order with no guild id.
					icon.gameObject.SetActive(isActive && string.IsNullOrEmpty(order.guildId));
				}
			}
		}

		bool haveGuildIcon = false;
		// A guild badge needs an Active guild order and a known guild: the visited player's guild
		// while visiting, or the player's own guild otherwise.
		if(isActive && !string.IsNullOrEmpty(order.guildId))
		{
			if(isVisiting)
			{
				haveGuildIcon = (NeighborVisitManager.Instance != null && 
				                 NeighborVisitManager.Instance.VisitModeGuildInfo != null);

			}
			else
			{
				haveGuildIcon = (GuildManager.CurrentGuild != null);
			}
		}
		if(_guildBadgeIcons != null)
		{
			foreach(UISprite icon in _guildBadgeIcons)
			{
				if(icon != null)
				{

					icon.gameObject.SetActive(haveGuildIcon);
					if(isVisiting && 
					   NeighborVisitManager.Instance != null && 
					   NeighborVisitManager.Instance.VisitModeGuildInfo != null)
					{
						UIHelper.SetIcon(icon, NeighborVisitManager.Instance.VisitModeGuildInfo.BannerIcon);
					}
					else if(!isVisiting && GuildManager.CurrentGuild != null)
					{
						UIHelper.SetIcon(icon, GuildManager.CurrentGuild.BannerIcon);
					}
				}
			}
		}
	}

	void OnSelected(FestivalOrderCell cell)
	{
		// Every cell receives every selection, so a null cell deselects them all.
		_selected = cell == this;
		UpdateState();
	}

	public void OnSelect()
	{
		// Completed orders cannot be selected.
		if(order.State == FestivalOrderState.Complete)
		{
			return;
		}

		// The sound and the stat fire only on the first tap, not when the cell is already
		// selected.
		if(!_selected)
		{
			SVEngineNotifications.RaiseSound("sndUIMove");
			bool isVisiting = SVVisitModeManager.VisitMode;
			StatManager.Instance.TrackCount("board",
			                                "click",
			                                "festival", 
			                                isVisiting ? "order_donor":"order",
			                                order.stack.item, 
			                                order.stack.amount.ToString(), 1);
		}

		if(_festivalDialog != null && _festivalDialog.SelectedOrder != null)
		{
			_festivalDialog.SelectedOrder(this);
		}
	}
}
