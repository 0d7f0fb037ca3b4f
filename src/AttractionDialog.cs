/*
 * Shows one attraction building's production state: mastery stars, name and description, a bottom
 * pane in one of three states (start costs, running timer with rush, or collect), and a grid of
 * specialist rewards from its loot deck. OpenAttractionDialog is the entry point: it closes any
 * open instance, opens a fresh one and calls InitWithProductionLootDeckBuilding, which stores the
 * building and builds every pane through UpdateDisplay. DialogStart reads that building too, so
 * the init call has to come before it. Button handlers are wired in Awake (next/prev in
 * DialogStart) and unwired in OnDestroy. They start, buy, rush or harvest orders through the
 * building, then either refresh the panes or close the dialog. _shouldShowOrHideHUD is shared by
 * the static opener, DialogStart and OnDestroy, so swapping one instance for another leaves the
 * HUD dispersed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Wellezo.Core.Util;
using Wellezo.Dravalin.ZLocalization;

public class AttractionDialog : CityUIDialog
{
	/// <summary>
	/// Raised through RaiseAttractionDialogOpened on every InitWithProductionLootDeckBuilding call,
	/// before any pane is filled, with the building being shown.
	/// </summary>
	public delegate void AttractionDialogOpenedHandler(ProductionLootDeckBuilding productionLootDeckBuilding);
	public static event AttractionDialog.AttractionDialogOpenedHandler AttractionDialogOpened;
	
	/// <summary>
	/// Raised from the start button's purchase callback with the hard currency spent and the items
	/// bought, just before the order is retried.
	/// </summary>
	public delegate void AttractionResourcesPurchasedHandler(int hcSpent, List<ProtoItemAmount> resourcesBought, ProtoAttraction protoAttraction);
	public static event AttractionDialog.AttractionResourcesPurchasedHandler AttractionResourcesPurchased;
	
	public delegate void NextButtonClickedHandler(AttractionDialog dialog, bool next);
	/// <summary>
	/// Awake subscribes OnNextButtonClicked to this event, so next/prev clicks reach
	/// NextButtonHelper through it; next is true for forward and false for back.
	/// </summary>
	public event AttractionDialog.NextButtonClickedHandler NextButtonClicked;
	
	/// <summary>
	/// Appended to the attraction id to form the description's key in the "Item" localization
	/// table.
	/// </summary>
	private const string DESCRIPTION_SUFFIX = "_description";
	
	[SerializeField] protected UILabel _bottomHeaderLabel;
	[SerializeField] protected UILabel _bottomDescriptionLabel;
	[SerializeField] protected UILabel _bottomTimerLabel;
	
	/// <summary>
	/// Indexed in parallel with _starListUnlit in UpdateMasteryPane, so the unlit list needs at
	/// least as many entries as the lit list.
	/// </summary>
	[SerializeField] protected List<UISprite> _starListLit;
	[SerializeField] protected List<UISprite> _starListUnlit;
	
	//start pane start button
	[SerializeField] protected SVButtonCallDelegate _startButtonDelegate;
	[SerializeField] protected UILabel _startButtonWithCostCTALabel;
	[SerializeField] protected UILabel _startButtonNoCostCTALabel;
	[SerializeField] protected UISprite _startButtonCostIcon;
	[SerializeField] protected UILabel _startButtonCostLabel;
	[SerializeField] protected UILabel _startButtonTimeLabel;
	
	//start pane instant button
	[SerializeField] protected SVButtonCallDelegate _instantButtonDelegate;
	/// <summary>
	/// The rush delegate and _rushButton are separate objects; UpdateBottomPane toggles both
	/// together in the idle and in-progress states.
	/// </summary>
	[SerializeField] protected SVButtonCallDelegate _rushButtonDelegate;
	[SerializeField] protected UILabel _instantButtonLabel;
	[SerializeField] protected UILabel _instantButtonCostLabel;
	[SerializeField] protected UILabel _rushButtonCostLabel;
	
	//start pane costs
	[SerializeField] protected CityUIGrid _costsGrid;
	
	//start pane rewards
	[SerializeField] protected CityUIGrid _rewardsGrid;
	
	//main vs info panes
	[SerializeField] protected GameObject _mainContainer;
	[SerializeField] protected GameObject _infoContainer;
	[SerializeField] protected SVButtonCallDelegate _showInfoPaneButtonDelegate;
	[SerializeField] protected SVButtonCallDelegate _hideInfoPaneButtonDelegate;
	
	/// <summary>
	/// These four objects are switched by UpdateBottomPane according to whether the building has no
	/// orders, a running order or only completed orders.
	/// </summary>
	[SerializeField] protected GameObject _inProgressContainer;
	[SerializeField] protected GameObject _costsContainer;
	[SerializeField] protected GameObject _collectButton;
	[SerializeField] protected GameObject _rushButton;
	[SerializeField] protected UIProgressBar _progressBar;
	
	
	/// <summary>
	/// When true, DialogStart disperses the HUD and OnDestroy resets it. OpenAttractionDialog
	/// clears it on a replaced instance so that instance's OnDestroy skips the reset. It also
	/// clears it on the replacement so its DialogStart skips a second disperse. DialogStart then
	/// sets it back to true, so whichever instance closes last restores the HUD.
	/// </summary>
	protected bool _shouldShowOrHideHUD = true;
	
	[SerializeField] protected SVButtonCallDelegate _nextButtonCallDelegate;
	[SerializeField] protected SVButtonCallDelegate _prevButtonCallDelegate;
	[SerializeField] protected SVButtonCallDelegate _collectButtonCallDelegate;

	/// <summary>
	/// Set only by InitWithProductionLootDeckBuilding. Most handlers dereference it without a null
	/// check, so they rely on init having run.
	/// </summary>
	public ProductionLootDeckBuilding productionLootDeckBuilding
	{
		get;
		private set;
	}

	/// <summary>
	/// The null check avoids invoking the event when nothing has subscribed.
	/// </summary>
	public static void RaiseAttractionDialogOpened(ProductionLootDeckBuilding productionLootDeckBuilding)
    {
        if (AttractionDialog.AttractionDialogOpened != null)
        {
            AttractionDialog.AttractionDialogOpened(productionLootDeckBuilding);
        }
    }

	public static void RaiseAttractionResourcesPurchased(int hcSpent, List<ProtoItemAmount> resourcesBought, ProtoAttraction protoAttraction)
	{
		if (AttractionDialog.AttractionResourcesPurchased != null)
		{
			AttractionDialog.AttractionResourcesPurchased(hcSpent, resourcesBought, protoAttraction);
		}
	}	

	public static AttractionDialog OpenAttractionDialog(ProductionLootDeckBuilding building)
	{
		// Finds an instance that is already open, so a second building tapped while it is open
		// replaces it rather than stacking two dialogs.
		SVDialog currentOpenDialog = SVUIManager.Instance.GetOpenDialog("AttractionDialog");
		if (currentOpenDialog != null)
		{
			AttractionDialog dialogComponent = currentOpenDialog as AttractionDialog;
			dialogComponent._shouldShowOrHideHUD = false;
			currentOpenDialog.CloseDialog();
			// UI events from the main camera are switched off while the old dialog closes and back
			// on once the new one is opened and initialized.
			CityCameraController.MainGameCamera.sendUIEvents = false;
		}
		AttractionDialog attractionDialog = SVUIManager.Instance.OpenDialogByProtoIdAndGetComponent<AttractionDialog>("AttractionDialog");
		attractionDialog.InitWithProductionLootDeckBuilding(building);
		// True only when no dialog was replaced, so the HUD disperses only for a first open.
		attractionDialog._shouldShowOrHideHUD = (currentOpenDialog == null);
		CityCameraController.MainGameCamera.sendUIEvents = true;
		// Highlights the building in the world; OnDialogClosing removes that highlight.
		SelectedEntityUIManager.Instance.SelectEntity(building.gameObject);
		return attractionDialog;
	}

	/// <summary>
	/// Both checks let this run during teardown, when the manager may already be gone or init never
	/// happened.
	/// </summary>
	private void OnDialogClosing()
	{
		if (SelectedEntityUIManager.Instance != null && productionLootDeckBuilding != null)
		{
			SelectedEntityUIManager.Instance.DeselectEntity(productionLootDeckBuilding.gameObject);
		}
	}
	
	//INIT
	protected override void Awake()
	{
		base.Awake();
		
		// Next and prev are not wired here because DialogStart only wires them when the buttons
		// are shown.
		_startButtonDelegate.Clicked += HandleStartButtonClicked;
		_rushButtonDelegate.Clicked += HandleRushButtonClicked;
		_instantButtonDelegate.Clicked += HandleInstantButtonClicked;
		_showInfoPaneButtonDelegate.Clicked += HandleShowInfoButtonClicked;
		_hideInfoPaneButtonDelegate.Clicked += HandleHideInfoButtonClicked;
		_collectButtonCallDelegate.Clicked += HandleCollectButtonClicked;
		
		// Every instance starts on the main pane with the info pane hidden.
		_mainContainer.SetActive(true);
		_infoContainer.SetActive(false);
		
		NextButtonClicked += OnNextButtonClicked;
	}
	
	public override void UnhideDialog()
	{
		base.UnhideDialog();
		// Lays the cost cells out again once the dialog is visible.
		_costsGrid.Reposition();
	}
	
	protected override void DialogStart()
	{
		base.DialogStart();
		
		// Assumes the building's Data is a ProtoAttraction; the sound only plays when one is
		// configured.
		ProtoAttraction attractionData = productionLootDeckBuilding.Data as ProtoAttraction;
		if (!string.IsNullOrEmpty(attractionData.uiOpenSound))
		{
			SVEngineNotifications.RaiseSound(attractionData.uiOpenSound);
		}
		
		// Next/prev appear only when NextButtonHelper allows. The prev button is optional in the
		// prefab, hence the null checks here and in OnDestroy.
		bool shouldShowNextButton = NextButtonHelper.ShouldShowNextButton(productionLootDeckBuilding.Data, productionLootDeckBuilding.gameObject);
		if(shouldShowNextButton)
		{
			_nextButtonCallDelegate.Clicked += this.HandleNextButtonClicked;
			_nextButtonCallDelegate.gameObject.SetActive(true);
			
			if (_prevButtonCallDelegate != null)
			{
				_prevButtonCallDelegate.Clicked += this.HandlePrevButtonClicked;
				_prevButtonCallDelegate.gameObject.SetActive(true);
			}
		}
		else
		{
			_nextButtonCallDelegate.gameObject.SetActive(false);
			
			if (_prevButtonCallDelegate != null)
			{
				_prevButtonCallDelegate.gameObject.SetActive(false);
			}
		}
		
		if (_shouldShowOrHideHUD)
		{
			HUDTweenManager.RaiseTween(HUDTweenType.DisperseAll);
		}
		else
		{
			_shouldShowOrHideHUD = true;
		}

		if (PickDisplayManager.Instance != null)
		{
			PickDisplayManager.Instance.SetPickMode(PickDisplay.MODE.SELECT_ATTRACTION);
		}

		StatManager.Instance.TrackCount("dialog", "view", "attraction", null, productionLootDeckBuilding.Data.id, 1);
	}
	
	protected override void OnDestroy()
	{
		_startButtonDelegate.Clicked -= HandleStartButtonClicked;
		_rushButtonDelegate.Clicked -= HandleRushButtonClicked;
		_instantButtonDelegate.Clicked -= HandleInstantButtonClicked;
		_showInfoPaneButtonDelegate.Clicked -= HandleShowInfoButtonClicked;
		_hideInfoPaneButtonDelegate.Clicked -= HandleHideInfoButtonClicked;
		_nextButtonCallDelegate.Clicked -= this.HandleNextButtonClicked;
		if (_prevButtonCallDelegate != null)
		{
			_prevButtonCallDelegate.Clicked -= this.HandlePrevButtonClicked;
		}
		_collectButtonCallDelegate.Clicked -= this.HandleCollectButtonClicked;
		NextButtonClicked -= OnNextButtonClicked;
		
		// Only the instance that owns the dispersed HUD resets it. A replaced instance had this
		// flag cleared, so the HUD stays dispersed for the new one.
		if (_shouldShowOrHideHUD)
		{
			HUDTweenManager.RaiseReset(HUDTweenType.DisperseAll);
		}

		if (PickDisplayManager.Instance != null)
		{
			PickDisplayManager.Instance.ResetPickMode();
		}

		if (StatManager.Instance != null)
		{
			StatManager.Instance.TrackCount("dialog", "click", "attraction", "close");
		}
	}
	
	/// <summary>
	/// Raises the opened event with the new building before UpdateDisplay fills the panes from it.
	/// </summary>
	public void InitWithProductionLootDeckBuilding(ProductionLootDeckBuilding building)
	{
		productionLootDeckBuilding = building;

		RaiseAttractionDialogOpened(productionLootDeckBuilding);
		
		UpdateDisplay();
	}
	
	//UPDATE DISPLAY
	private void UpdateDisplay()
	{
		// Skips all pane updates while no building has been assigned.
		if (null != productionLootDeckBuilding)
		{
			ProtoAttraction attractionData = productionLootDeckBuilding.Data as ProtoAttraction;
			
			UpdateMasteryPane(attractionData);
			UpdateBottomPane(attractionData);
			UpdateRewardsPane();
		}
	}
	
	private void UpdateMasteryPane(ProtoAttraction attractionData)
	{
		int masteryLevel = productionLootDeckBuilding.GetMasteryLevel();
		
		// Star i is lit when i is below the mastery level. For example, with level 2 and three
		// stars, stars 0 and 1 are lit and star 2 is unlit.
		for (int i = 0; i < _starListLit.Count; i++)
		{
			_starListLit[i].gameObject.SetActive(i < masteryLevel);
			_starListUnlit[i].gameObject.SetActive(i >= masteryLevel);
		}
		
		_bottomHeaderLabel.text = attractionData.GetItemName();
		_bottomDescriptionLabel.text = ZLoc.T("Item", attractionData.id + DESCRIPTION_SUFFIX);
	}
	
	private void UpdateBottomPane(ProtoAttraction attractionData)
	{
		// Chooses one of three states. With no orders at all it shows the start pane. Any running
		// order wins over completed ones and shows the rush pane. Only when nothing is running but
		// something is completed does it show the collect pane.
		List<ProductionBuildingOrder> inProgressOrdersList = productionLootDeckBuilding.GetInProgressOrders();
		List<ProductionBuildingOrder> completedOrders = productionLootDeckBuilding.GetCompletedOrders();

        if (inProgressOrdersList.Count == 0 && completedOrders.Count == 0)
        {
			_inProgressContainer.SetActive(false);
			_costsContainer.SetActive(true);
			_collectButton.SetActive(false);
			_rushButton.SetActive(false);
			_startButtonDelegate.gameObject.SetActive(true);
			_rushButtonDelegate.gameObject.SetActive(false);
			
			// Only the first production order option is used, as in the start and instant
			// handlers, so the list must not be empty.
			ProtoProductionOrderOption orderData = SVProtoDatabase.GetDataByTypeAndId<ProtoProductionOrderOption>(attractionData.productionOrderOptionIds[0]);
			_startButtonTimeLabel.text = SVTime.SecondsAsFormattedString(productionLootDeckBuilding.GetBoostedOrderTime(orderData));
			
			// The instant price combines the order's item costs with its boosted duration;
			// HandleInstantButtonClicked charges the same amount.
			int costInHC = HardCurrencyHelper.GetHCCostForItemsAndTime(orderData.investment.costs, productionLootDeckBuilding.GetBoostedOrderTime(orderData));
			_instantButtonCostLabel.text = costInHC.ToString();
			_instantButtonLabel.text = ZLoc.T2("Dialogs", "UpgradeDialog_InstantButton");
			
			_costsGrid.gameObject.SetActive(true);
			// Detaching each child before destroying it lowers childCount at once, which is what
			// lets this loop end.
			while(_costsGrid.transform.childCount > 0)
			{
				Transform child = _costsGrid.transform.GetChild(0);
				child.parent = null;
				NGUITools.Destroy(child.gameObject);
			}
			
			//grab any coin icons from the costs -- we'll show that
			ProtoItemAmount coinsTuple = null;
			// The coins entry is kept out of the grid and shown on the start button instead. If
			// more than one coins entry exists, the last one is used.
			for (int i = 0; i < orderData.investment.costs.Length; ++i)
			{
				ProtoItemAmount tuple = orderData.investment.costs[i];
				if (tuple.item == InventoryHelper.COINS_ITEM_NAME)
				{
					coinsTuple = tuple;
					continue;
				}
				
				UIGridCellWidget cellWidget = NGUITools.AddChild<UIGridCellWidget>(_costsGrid.gameObject);
				cellWidget.SetBufferSizes(20,20);
				
				GameObject resourceDisplayObject = NGUITools.AddChild(cellWidget.gameObject, UIPrefabHelper.CostDisplayPrefabNoHeader);
				GenericCostDisplay resourceDisplayComponent = resourceDisplayObject.GetComponent<GenericCostDisplay>();
				resourceDisplayComponent.SetContainerWidget(cellWidget);
				// Gives the cost cell a way to reopen this dialog for the same building, for
				// example after a flow that closed it.
				resourceDisplayComponent.reopenAction = delegate () {
					OpenAttractionDialog(productionLootDeckBuilding);
				};
				
				resourceDisplayComponent.InitWithCost(tuple, false, false, false);
			}
			
			// Exactly one of the two call-to-action labels is active. The no-cost label names the
			// attraction, and the with-cost label sits beside the coin icon and amount.
			_startButtonNoCostCTALabel.gameObject.SetActive(coinsTuple == null);
			_startButtonNoCostCTALabel.text = LocHelper.TDialog("AttractionDialog_Start", new Dictionary<string, object>() {{"attraction", attractionData.GetItemName()}});
			
			_startButtonWithCostCTALabel.gameObject.SetActive(coinsTuple != null);
			
			_startButtonCostLabel.gameObject.SetActive(coinsTuple != null);
			_startButtonCostIcon.gameObject.SetActive(coinsTuple != null);
			if(coinsTuple != null)
			{
				_startButtonCostLabel.text = LocaleFormatter.formatNumber(coinsTuple.amount, "number");
			}
			// The timer label is hidden in the idle state; the in-progress branch turns it back
			// on.
			_bottomTimerLabel.gameObject.SetActive(false);
		}
        else if (inProgressOrdersList.Count > 0)
        {
			_inProgressContainer.SetActive(true);
			_costsContainer.SetActive(false);
			_collectButton.SetActive(false);
			_rushButton.SetActive(true);
			_startButtonDelegate.gameObject.SetActive(false);
			_rushButtonDelegate.gameObject.SetActive(true);
			
			// Only the first running order drives the timer, progress bar and rush cost.
			ProductionBuildingOrder runningProductionOrder = inProgressOrdersList[0];
			
			// The rush price depends only on the remaining seconds, truncated to an int.
			int costInHC = HardCurrencyHelper.GetHCCostForTime((int)runningProductionOrder.RemainingTime);
			_rushButtonCostLabel.text = costInHC.ToString();
			_costsGrid.gameObject.SetActive(false);
			
			_bottomTimerLabel.gameObject.SetActive(true);
			_bottomTimerLabel.text = SVTime.SecondsAsFormattedString((int)runningProductionOrder.RemainingTime);
			
			long duration = runningProductionOrder.ProductionTime;
			// The coroutine keeps the progress bar and timer label moving after this method
			// returns; the order's total production time is its denominator.
			StartCoroutine(TimerUpdateCoroutine(duration, runningProductionOrder));
		}
		else if (completedOrders.Count > 0)
		{
			_inProgressContainer.SetActive(true);
			_costsContainer.SetActive(false);
			_collectButton.SetActive(true);
			_rushButton.SetActive(false);
			_startButtonDelegate.gameObject.SetActive(false);
			
			ProductionBuildingOrder completedProductionOrder = completedOrders[0];
			
			// The label text is set and then hidden again, so the completed state shows no timer.
			_bottomTimerLabel.gameObject.SetActive(true);
			_bottomTimerLabel.text = SVTime.SecondsAsFormattedString((int)completedProductionOrder.RemainingTime);
			_bottomTimerLabel.gameObject.SetActive(false);
		}
	}
	
	/// <summary>
	/// Loops while RemainingTime is not negative, about once a second. Progress is the elapsed
	/// share of the duration: duration 600 with 150 remaining gives (600 - 150) / 600 = 0.75. At
	/// zero the label switches to the ready text.
	/// </summary>
	private IEnumerator TimerUpdateCoroutine(long duration, ProductionBuildingOrder order)
	{
		
		while (order.RemainingTime >= 0L)
		{
			float percentage = (float)(duration - order.RemainingTime) / (float)duration;
			_progressBar.value = percentage;
			
			if (order.RemainingTime > 0L)
			{
				_bottomTimerLabel.text = SVTime.SecondsAsFormattedString((int)order.RemainingTime);
			}
			else
			{
				_bottomTimerLabel.text = ZLoc.T("Dialogs", "AttractionDialog_Timer_Ready");
			}
			
			List<ProductionBuildingOrder> orders = productionLootDeckBuilding.GetCompletedOrders();
			// Once the building reports a completed order, collect replaces rush. It waits one
			// frame and then still waits the usual second.
			if (orders.Count > 0)
			{
				_collectButton.SetActive(true);
				_rushButton.SetActive(false);
				yield return null;
			}
			
			
			yield return new WaitForSeconds(1.0f);
		}
	}
	
	/// <summary>
	/// Rebuilds the rewards grid with one cell per drop that has a positive rate and contains a
	/// reward whose item targets the "Specialists" inventory. Drops without such a reward are
	/// skipped.
	/// </summary>
	private void UpdateRewardsPane()
	{
		_rewardsGrid.gameObject.SetActive(true);
		
		while(_rewardsGrid.transform.childCount > 0)
		{
			Transform child = _rewardsGrid.transform.GetChild(0);
			child.parent = null;
			NGUITools.Destroy(child.gameObject);
		}
		
		// Keyed by item id. The dictionary indexer below throws for a specialist id without an
		// entry, so every shown specialist needs a localized string.
		Dictionary<string, string> previewLootDeckStrings = productionLootDeckBuilding.GetDropTable().GetLocalizedDropStrings();
		ProtoDropItem[] drops = productionLootDeckBuilding.GetLootDeckDropItems();
		
		for (int i = 0, j = drops.Length; i < j; i++)
		{
			ProtoDropItem drop = drops[i];
			
			if (drop.dropRate > 0)
			{
				ProtoItemAmount protoItemAmount = null;
				ProtoItem protoItem = null;
				
				// Stops at the first reward targeting specialists, leaving protoItem set to it.
				for(int k = 0, l = drop.rewards.Length; k < l; ++k)
				{
					protoItemAmount = drop.rewards[k];
					protoItem = SVProtoDatabase.GetDataByTypeAndId<ProtoItem>(protoItemAmount.item);
					if(protoItem.targetInventory.Equals("Specialists"))
					{
						break;
					}
					// Cleared after each non-matching reward, so protoItem is null after the loop
					// when nothing matched.
					protoItem = null;
				}
				
				if (protoItem == null)
				{
					continue;
				}
				
				GameObject specialistDisplayObject = NGUITools.AddChild(_rewardsGrid.gameObject, UIPrefabHelper.SpecialistRewardPrefab);
				
				UIGridCellWidget cellWidget = specialistDisplayObject.GetComponent<UIGridCellWidget>();
				cellWidget.SetBufferSizes(20,20);

				NamedItemCell cell = specialistDisplayObject.GetComponent<NamedItemCell>();
				cell.SetItemInfo(protoItem.id, protoItem.icon, previewLootDeckStrings[protoItem.id], null, false, false, false, SimpleTextTooltipSpawner.TooltipType.ATTRACTION_SPECIALIST);
			}
		}
		
		// Asks the grid to lay out the newly added cells.
		_rewardsGrid.repositionNow = true;
	}
		
	//EVENT LISTENERS / TWEE HANDLERS AND ANIMATIONS
	private void OnNextButtonClicked( AttractionDialog dialog, bool next )
	{
		// Moves the selection to the next or previous building of the same kind, with direction
		// given by the flag.
		NextButtonHelper.SelectNextBuilding(next, productionLootDeckBuilding.Data, productionLootDeckBuilding.gameObject );
	}
	
	private void HandleNextButtonClicked(System.Object sender, System.EventArgs e)
	{
		if (NextButtonClicked != null)
		{
			NextButtonClicked(this, true);
		}
	}	
	
	private void HandlePrevButtonClicked(System.Object sender, System.EventArgs e)
	{
		if (NextButtonClicked != null)
		{
			NextButtonClicked(this, false);
		}
	}
	
	/// <summary>
	/// Tries to start the first order option. On CANNOT_AFFORD it opens the out-of-resources flow,
	/// and the callback runs only after a purchase. Only the retry's error reaches HandleError.
	/// UpdateDisplay runs at once either way, so a successful first start switches the pane to the
	/// running state immediately.
	/// </summary>
	private void HandleStartButtonClicked(System.Object sender, System.EventArgs e)
	{
		ProtoAttraction attractionData = productionLootDeckBuilding.Data as ProtoAttraction;
		ProtoProductionOrderOption orderData = SVProtoDatabase.GetDataByTypeAndId<ProtoProductionOrderOption>(attractionData.productionOrderOptionIds[0]);
		
		ProductionOrderErrorType errorType;
		productionLootDeckBuilding.StartProductionOrder(orderData, out errorType);
		StatManager.Instance.TrackCount("dialog", "click", "attraction", "start", productionLootDeckBuilding.Data.id);

        if (errorType == ProductionOrderErrorType.CANNOT_AFFORD)
        {
			InventoryHelper.OutOfResources(orderData.investment.costs, true, "attraction_crafting", delegate(int hcSpent, List<ProtoItemAmount> missingItems) {
				RaiseAttractionResourcesPurchased(hcSpent, missingItems, attractionData);
				productionLootDeckBuilding.StartProductionOrder(orderData, out errorType);
				CloseDialog();
				HandleError(errorType);
			}, delegate() {
			});
		}

		UpdateDisplay();
	}
	
	/// <summary>
	/// A first ordinary start is attempted; if it succeeds, the order simply runs and the pane
	/// refreshes. Only on CANNOT_AFFORD is hard currency charged. The callback then adds the item
	/// costs so the retried start can pay for them, rushes the first running order and closes the
	/// dialog.
	/// </summary>
	private void HandleInstantButtonClicked(System.Object sender, System.EventArgs e)
	{
		ProtoAttraction attractionData = productionLootDeckBuilding.Data as ProtoAttraction;
		ProtoProductionOrderOption orderData = SVProtoDatabase.GetDataByTypeAndId<ProtoProductionOrderOption>(attractionData.productionOrderOptionIds[0]);
		
		ProductionOrderErrorType errorType;
		productionLootDeckBuilding.StartProductionOrder(orderData, out errorType);

		UpdateDisplay();
		StatManager.Instance.TrackCount("dialog", "click", "expansion", "instant", productionLootDeckBuilding.Data.id);

        if (errorType == ProductionOrderErrorType.CANNOT_AFFORD)
        {
			// Matches the amount shown on the instant button in UpdateBottomPane.
			int costInHC = HardCurrencyHelper.GetHCCostForItemsAndTime(orderData.investment.costs, productionLootDeckBuilding.GetBoostedOrderTime(orderData));
			HardCurrencyHelper.TryRemoveHC(costInHC, "AttractionRush", delegate() {
				InventoryHelper.ForceAddItems(orderData.investment.costs, "AttractionRush");
				productionLootDeckBuilding.StartProductionOrder(orderData, out errorType);
				List<ProductionBuildingOrder> inProgressOrdersList = productionLootDeckBuilding.GetInProgressOrders();
                // Reads the in-progress list again because the retried start has just added the
                // order.
                productionLootDeckBuilding.RushProductionOrder(inProgressOrdersList[0], out errorType);
                CloseDialog();
                HandleError(errorType);
            });
        }
	}
	
	/// <summary>
	/// Rushes the first running order and switches the pane straight to the ready state, without
	/// calling UpdateDisplay. The rush error code is not passed to HandleError.
	/// </summary>
	private void HandleRushButtonClicked(System.Object sender, System.EventArgs e)
	{
		ProductionOrderErrorType errorType;
		List<ProductionBuildingOrder> inProgressOrdersList = productionLootDeckBuilding.GetInProgressOrders();
		productionLootDeckBuilding.RushProductionOrder(inProgressOrdersList[0], out errorType);
		
		_progressBar.value = 1f;
		_bottomTimerLabel.text = ZLoc.T("Dialogs", "AttractionDialog_Timer_Ready");
		_rushButton.SetActive(false);
		_collectButton.SetActive(true);
		StatManager.Instance.TrackCount("dialog", "click", "attraction", "rush", productionLootDeckBuilding.Data.id);
	}
	
	/// <summary>
	/// Harvests the first completed order if any and reports its error. The dialog closes whether
	/// or not anything was harvested.
	/// </summary>
	private void HandleCollectButtonClicked(System.Object sender, System.EventArgs e)
	{
		List<ProductionBuildingOrder> completedOrders = productionLootDeckBuilding.GetCompletedOrders();
		
		ProductionOrderErrorType errorType;
		if (completedOrders.Count > 0)
		{
			productionLootDeckBuilding.HarvestCompletedOrder(completedOrders[0], out errorType);
			HandleError(errorType);
		}
		
		CloseDialog();
	}
	
	private void HandleShowInfoButtonClicked(System.Object sender, System.EventArgs e)
	{
		StatManager.Instance.TrackCount("dialog", "click", "attraction", "info", productionLootDeckBuilding.Data.id);
		StatManager.Instance.TrackCount("dialog", "view", "attraction_info", null, productionLootDeckBuilding.Data.id);

        // Plays the close tweeners and swaps to the info pane only when they finish. Hiding the
        // info pane swaps immediately and plays the open tweeners.
        _activeTweener = _onCloseTweeners.DoTween(delegate() {
			_mainContainer.SetActive(false);
			_infoContainer.SetActive(true);
		});
	}
	
	private void HandleHideInfoButtonClicked(System.Object sender, System.EventArgs e)
	{
		//immediately swap
		_mainContainer.SetActive(true);
		_infoContainer.SetActive(false);
		
		_activeTweener = _onOpenTweeners.DoTween(null);

		StatManager.Instance.TrackCount("dialog", "click", "attraction_info", "close");
	}

	/// <summary>
	/// Only OUT_OF_SLOTS and INVENTORY_FULL produce a message, with a key built from the building's
	/// group name and shown at screen center. Every other code shows nothing.
	/// </summary>
	private void HandleError(ProductionOrderErrorType errorType)
    {
        string errorMessage = null;

        switch (errorType)
        {
            case ProductionOrderErrorType.OUT_OF_SLOTS:
                errorMessage = ZLoc.T2("Dialogs", "OutOfSlots_" + productionLootDeckBuilding.Data.groupName);
                break;

            case ProductionOrderErrorType.INVENTORY_FULL:
                errorMessage = ZLoc.T2("Dialogs", "InventoryFull_" + productionLootDeckBuilding.Data.groupName);
                break;

            case ProductionOrderErrorType.ORDER_NOT_READY:
                break;

            case ProductionOrderErrorType.CANNOT_AFFORD:
                break;
        }

        if (!string.IsNullOrEmpty(errorMessage))
        {
			SVFlyOffTextManager.Instance.SpawnTextScreenCenter(errorMessage, 3.5f);
        }
    }
}
