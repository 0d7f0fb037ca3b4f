/*
 * Shows the player's franchises in a tabbed dialog: tab 0 is a homepage summary, tabs 1 to N each
 * show one franchise's details and member cells, and tab N+1 opens the purchase dialog instead of
 * a page. SyncFranchises copies the franchise manager's data into the Franchises list, and
 * SelectTab records the tab and whether it changed before calling Render, which redraws the tab
 * strip and then either the homepage or one franchise's page. The selected tab is static, so it is
 * kept when the dialog is closed and opened again. Cells in the tab, member and week grids are
 * reused by child index, so later renders update existing cells instead of rebuilding them. Work
 * that should happen once per tab change, such as stat tracking, counter animations, scroll resets
 * and rebuilding the bar graph, is gated on _tabChanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// FranchiseHQDialog represents the dialog that shows franchises owned by the player
///     There are a few states for FranchiseHQDialog
///     
/// </summary>
[ExecuteInEditMode]
public class FranchiseHQDialog : CityUIDialog
{
    /// <summary>
    /// Each value is a distinct bit, and it is cast to int as the view id given to Views.SetView.
    /// </summary>
    public enum ViewState
    {
        Homepage = 1,
        FranchiseInfo = 1 << 1,
        NoFranchises = 1 << 2,
    }

    /// <summary>
    /// Tab strip: one tab cell per index, created from tabCellPrefab on demand and reused by child
    /// position.
    /// </summary>
    [SerializeField, HeaderAttribute("Tabs")]
    protected UIScrollView tabScrollView;
    [SerializeField] protected UIGrid tabCellGrid;
    [SerializeField] protected UIWidget tabCellWidget;
    [SerializeField] protected GameObject tabCellPrefab;

    /// <summary>
    /// Member list for the selected franchise; cells are anchored horizontally to memberCellWidget.
    /// </summary>
    [SerializeField, Header("Franchise Members")]
    protected UIScrollView memberScrollView;
    [SerializeField] protected UIGrid memberCellGrid;
    [SerializeField] protected UIWidget memberCellWidget;
    [SerializeField] protected GameObject memberCellPrefab;

    /// <summary>
    /// Header labels on the franchise page, filled through localization replacements.
    /// </summary>
    [SerializeField] protected SVLocLabel franchiseNameLabel;
    [SerializeField] protected SVLocLabel locationsLabel;
    [SerializeField] protected SVLocLabel seasonEarningsLabel;

    /// <summary>
    /// Bulk action buttons; each is shown only when at least two members need that action.
    /// </summary>
    [SerializeField] protected UIGrid buttonGrid;
    [SerializeField] protected SVButtonCallDelegate supplyAllButton;
    [SerializeField] protected UILabel supplyAllButtonLabel;
    [SerializeField] protected SVButtonCallDelegate collectAllButton;
    [SerializeField] protected UILabel collectAllButtonLabel;

    /// <summary>
    /// Switches between the homepage and franchise pages using ViewState values.
    /// </summary>
    [UIViewControllerEnum(typeof(ViewState))]
    [Header("Views")]
    public UIViewController Views;

    /// <summary>
    /// Homepage counters and the weekly earnings bar graph; the graph is built only when all four
    /// of its container references are set.
    /// </summary>
    [Header("Franchise Home Page")]
    [SerializeField] protected UILabel totalFranchisesLabel;
    [SerializeField] protected UILabel totalLocationsLabel;
	[SerializeField] protected UILabel lifetimeEarningsLabel;
	[SerializeField] protected UILabel gridLineAxisLabel;
	[SerializeField] protected UIWidget weekHeaderContainer;
	[SerializeField] protected UIScrollView weeksScrollView;
	[SerializeField] protected UIGrid weeksGrid;
	/// <summary>
	/// Used both for the graph's header row and for every weekly bar.
	/// </summary>
	[SerializeField] protected WeeklyFranchiseEarningsBarWidget weekCellPrefab;

    /// <summary>
    /// Tab index shared by every instance: -1 means none, 0 is the homepage, 1..Count map to
    /// Franchises[index - 1], and Count + 1 is the new-franchise tab. For example, with 3
    /// franchises, tab 2 is Franchises[1] and tab 4 opens the purchase dialog.
    /// </summary>
    private static int currentTab = -1;
    [NonSerialized]
    public List<FranchiseDataModel> Franchises = null;
    /// <summary>
    /// Depends on Franchises having been synced and on currentTab being a franchise tab.
    /// </summary>
    public FranchiseDataModel CurrentFranchise
    {
        get {
            // Past the end of the list, such as the new-franchise tab, this gives null instead of
            // indexing.
            return (currentTab - 1 >= Franchises.Count) ? null : Franchises[currentTab - 1];
        }
    }

    /// <summary>
    /// True only while a SelectTab call whose index differs from the previous tab is rendering;
    /// SelectTab clears it once rendering is done.
    /// </summary>
    private bool _tabChanged = false;

    /// <summary>
    /// Franchises is filled before the update event is subscribed, so a handler never runs against
    /// a null list.
    /// </summary>
    protected override void DialogAwake()
    {
        SyncFranchises();
        FranchiseDataManager.PlayerFranchisesUpdated += OnFranchisesUpdated;

		if (supplyAllButton != null) {
			supplyAllButton.Clicked += HandleSupplyAllButtonClicked;
		}
        if (collectAllButton != null)
        {
            collectAllButton.Clicked += HandleCollectAllButtonClicked;
        }
    }

    /// <summary>
    /// currentTab is reset to -1 so that SelectTab sees a change and does the one-time rendering
    /// work; on the first open it falls back to the homepage.
    /// </summary>
    protected override void DialogStart()
    {
        int i = currentTab;
        currentTab = -1;
        SelectTab((i != -1) ? i : 0);
    }

    /// <summary>
    /// The update event is static, so it must be unsubscribed or it would keep calling this
    /// destroyed dialog.
    /// </summary>
    protected override void DialogDestroyed()
    {
        FranchiseDataManager.PlayerFranchisesUpdated -= OnFranchisesUpdated;
    }

    /// <summary>
    /// In visit mode the dialog closes instead of showing; otherwise data is resynced and the tab
    /// strip is rebuilt, because the franchise count may have changed while hidden.
    /// </summary>
    public override void UnhideDialog()
    {
        if (SVVisitModeManager.VisitMode)
        {
            CloseDialog(true, true);
        }
        else
        {
            base.UnhideDialog();
            SyncFranchises();

            // destroy all the tabs because we are unhiding the dialog
            for (int i = 0; i < tabCellGrid.transform.childCount; i++)
            {
                // Destroy takes effect only at the end of the frame, so the children are still
                // counted here.
                UnityEngine.Object.Destroy(tabCellGrid.GetChild(i).gameObject);
            }
            // Detaching empties the grid at once, so the RenderTabs below creates new tabs through
            // AddOrGetCellAt instead of reusing ones already marked for destruction.
            tabCellGrid.transform.DetachChildren();

            // The same reset as in DialogStart, so the reopened dialog replays its one-time
            // rendering.
            int tab = currentTab;
            currentTab = -1;
            SelectTab((tab != -1) ? tab : 0);
        }
    }

    /// <summary>
    /// Ignores updates about other players; reselecting the same tab leaves _tabChanged false, so
    /// values refresh without replaying animations or resetting scroll.
    /// </summary>
    private void OnFranchisesUpdated(object sender, FranchiseUpdateEventArgs e)
    {
        if (e.IsThisPlayer)
        {
            SyncFranchises();
            SelectTab(currentTab);
        }
    }

    /// <summary>
    /// Rebuilds the list in the dictionary's enumeration order, and the franchise tabs follow that
    /// order.
    /// </summary>
    private void SyncFranchises()
    {
		SODictionary<FranchiseDataModel> dictFranchise = FranchiseDataManager.Instance.PlayerFranchises;

		Franchises = new List<FranchiseDataModel>(dictFranchise.Count);
		
		foreach (FranchiseDataModel franchiseModel in dictFranchise.Values)
		{
			Franchises.Add(franchiseModel);
		}
    }

    private void HandleNewFranchisesButtonClicked(System.Object sender, EventArgs e)
    {
        // This dialog closes only if the purchase dialog actually opened.
        if (FranchiseHelper.OpenFranchisePurchaseDialog(true))
        {
            CloseDialog(false, false);
        }
    }
    
    private void HandleViewLeaderboardsButtonClicked(System.Object sender, EventArgs e)
    {
        UIPrefabHelper.ShowInfoToaster("Coming Soon!");
    }
    
    private void HandleSupplyAllButtonClicked(System.Object sender, EventArgs e)
    {
        // Cached so the callback reopens the franchise shown at click time, even if the selected
        // tab changes before the callback runs; the same callback is passed for all three
        // outcomes.
        FranchiseDataModel currentFranchiseCached = CurrentFranchise;
        OORCancelHandler refreshHandler = (() => 
        {
			FranchiseHelper.OpenFranchiseHQDialog(currentFranchiseCached.Id, true);
        });

		// we want to provide an offset to the toaster
        UIWidget button = supplyAllButton.GetComponent<UIWidget>();
		// The toaster is placed one button height above the button's centre, then converted from
		// the button's local space to world space.
		Vector3 localToasterOffset = button.localCenter;
        localToasterOffset.y += button.height;
		Vector3 worldPos = supplyAllButton.gameObject.transform.TransformPoint(localToasterOffset);

        FranchiseHelper.FundAllMembers(currentFranchiseCached.Id, refreshHandler , refreshHandler, refreshHandler, true,  worldPos);
    }

    private void HandleCollectAllButtonClicked(System.Object sender, EventArgs e)
    {
        // we want to provide an offset to the rewardToaster
        UIWidget button = collectAllButton.GetComponent<UIWidget>();
        Vector3 localRewardsToasterOffset = button.localCenter;

		// convert the rewardsToaster turned NGUI offset to a normalized camera offset
		// we use this because the rewards Toaster is a real camera object rather than an NGUI UIFollowTarget
		// this means we work with world objects rather than NGUI object
		Vector3 localPos = collectAllButton.gameObject.transform.TransformPoint(localRewardsToasterOffset);
		// Viewport coordinates run from 0 to 1 across the camera, so the reward toaster gets a
		// screen-relative position of the button centre, taken before the height offset is added.
		Vector3 cameraOffset = UICamera.mainCamera.WorldToViewportPoint(localPos);
		
		// we want to provide an offset to the toaster
        localRewardsToasterOffset.y += button.height;
		Vector3 worldPos = collectAllButton.gameObject.transform.TransformPoint(localRewardsToasterOffset);
		
		FranchiseHelper.CollectAllMembers(CurrentFranchise.Id, cameraOffset, worldPos);
    }

    #region Rendering
    /// <summary>
    /// Always renders the stored tab, so a call refreshes whatever is currently selected.
    /// </summary>
    private void Render()
    {
        RenderTabs(currentTab);
    }

    /// <summary>
    /// Writes tabs by index: home at 0, one tab per franchise at 1..Count, and the new-franchise
    /// tab at Count + 1, reusing existing cells where present. Only tab 0 uses selectedTab;
    /// franchise tabs compare against currentTab, which Render passes in anyway.
    /// </summary>
    private void RenderTabs(int selectedTab = 0)
    {
        int i = 0;
        // The home tab's view ORs the NewFranchiseSelected flag with either the selected or
        // unselected home flag.
        FranchiseHQTabCell.View v = FranchiseHQTabCell.View.NewFranchiseSelected | ((i == selectedTab) ? FranchiseHQTabCell.View.HomepageSelected : FranchiseHQTabCell.View.HomepageUnselected); 

        AddOrUpdateTab(v, i);
        i++;
        if (Franchises != null)
        {
            // The loop leaves i at Count + 1, which is the index given to the new-franchise tab
            // afterwards.
            for(; i < Franchises.Count + 1; i++)
            {
                bool selected = i == currentTab;
                FranchiseHQTabCell v2 = null;
				v2 = AddOrUpdateTab(!selected ? FranchiseHQTabCell.View.FranchiseUnselected : FranchiseHQTabCell.View.FranchiseSelected, i, Franchises[i-1]);
                if( v2 != null ) 
                {
                    // Badges are refreshed on every render, not only when the tab changes.
                    v2.UpdateBadge();
                }
            }
        }
        AddOrUpdateTab(FranchiseHQTabCell.View.NewFranchise, i);
        
        // A tab of -1, or any index outside 0..Count, redraws only the tab strip.
        if (selectedTab == 0)
        {
            RenderHomepage();
        }
        else if (selectedTab >= 1 && selectedTab <= Franchises.Count)
        {
            RenderFranchiseInfo(selectedTab);
        }
    }

    /// <summary>
    /// Everything here runs only on a tab change, so a refresh triggered by the update event leaves
    /// the counters and graph as they were.
    /// </summary>
    private void RenderHomepage()
    {
        // On moving the selected tab index
        if (_tabChanged)
        {
            Views.SetView((int)ViewState.Homepage);
            
            if (StatManager.Instance != null)
            {
                StatManager.Instance.TrackCount("franchise_manager_ui", "view", "home", 1);
            }
            
            // franchise counter
            if (null != totalFranchisesLabel)
            {
                // Multiplying by 0f makes the start value 0, so the counter counts up from 0 to
                // the franchise count over 0.5 seconds. The first delegate supplies that start
                // value, and the second floors each eased value to a whole number for display.
                float totalFranchisesStart = Franchises.Count * 0f;
                totalFranchisesLabel.text = WellezoConvert.ToStringInvariant(Mathf.FloorToInt(totalFranchisesStart));
                ZTween.Custom(totalFranchisesLabel.gameObject,
                            (float)Franchises.Count,
                            0.5f,
                            delegate(GameObject go, object to) {
                                return totalFranchisesStart;
                            },
                            delegate(GameObject go, object from, object to, ZTween.EaseFunction ease, float ratio) {
                                float f = ease((float)from,(float)to, ratio);
                                int i = Mathf.FloorToInt(f);
                                totalFranchisesLabel.text = WellezoConvert.ToStringInvariant(i);
                            },
                            ZTween.Ease.Linear);
            }
            
            // location counter
            if (null != totalLocationsLabel)
            {
                int totalLocations = 0;
				foreach (FranchiseDataModel fd in Franchises)
				{
					// Only members that are not pending count as locations; for example, 4 members
					// with 1 pending count as 3.
					totalLocations += (fd.Members.Count - fd.GetNumPendingMembers());
				}
                float locationsStart = totalLocations * 0f;
                totalLocationsLabel.text = WellezoConvert.ToStringInvariant(Mathf.FloorToInt(locationsStart));
                ZTween.Custom(totalLocationsLabel.gameObject,
                            (float)totalLocations,
                            0.5f,
                            delegate(GameObject go, object to) {
                                return locationsStart;
                            },
                            delegate(GameObject go, object from, object to, ZTween.EaseFunction ease, float ratio) {
                                float f = ease((float)from,(float)to, ratio);
                                int i = Mathf.FloorToInt(f);
                                totalLocationsLabel.text = WellezoConvert.ToStringInvariant(i);
                            },
                            ZTween.Ease.Linear);
            }
            
            // earnings counter
            if (null != lifetimeEarningsLabel)
            {
                int lifetimeEarnings = 0;
				foreach (FranchiseDataModel fd in Franchises)
				{
					// Each franchise's earnings are truncated to int before summing.
					lifetimeEarnings += (int)fd.LifetimeEarnings;
				}

                // The current culture is cloned so that setting zero decimal digits does not
                // change the shared culture. Format "N" then adds group separators with no
                // decimals, giving 12345 as "12,345" under en-US, while the initial text uses the
                // invariant form.
                NumberFormatInfo nfi = (CultureInfo.CurrentCulture.Clone() as CultureInfo).NumberFormat;
                nfi.NumberDecimalDigits = 0;

                float earningsStart = lifetimeEarnings * 0f;
                lifetimeEarningsLabel.text = WellezoConvert.ToStringInvariant(Mathf.FloorToInt(earningsStart));
                ZTween.Custom(lifetimeEarningsLabel.gameObject,
                            (float)lifetimeEarnings,
                            1.2f,
                            delegate(GameObject go, object to) {
                                return earningsStart;
                            },
                            delegate(GameObject go, object from, object to, ZTween.EaseFunction ease, float ratio) {
                                float f = ease((float)from,(float)to, ratio);
                                int i = Mathf.FloorToInt(f);
                                lifetimeEarningsLabel.text = i.ToString("N", nfi);
                            },
                            ZTween.Ease.EaseOutCirc);
            }

            if (null != weekHeaderContainer
                && null != weeksScrollView
                && null != weeksGrid
                && null != weekCellPrefab)
            {
                // clean up the week bars
                NGUITools.DestroyChildren(weekHeaderContainer.transform);
                // NGUITools.DestroyChildren goes through Unity's deferred Destroy, so the old bars
                // may still exist in this frame.
                NGUITools.DestroyChildren(weeksGrid.transform);

                // once things are disabled, we need to wait before adding new ones
                ZTween.WaitFor(0f, RenderEarningsBarGraph);
            }
        }
    }

	/// <summary>
	/// Called back by the zero-length tween; once the dialog is destroyed, the Unity object
	/// compares equal to null and nothing is built.
	/// </summary>
	private void RenderEarningsBarGraph(object onEndParam)
	{
		// make sure the dialog wasn't destroyed while waiting for tween callback
		if (null != weekHeaderContainer)
		{
			RenderEarningsBarGraph();
		}
	}
	
	/// <summary>
	/// Adds a header cell, sums every franchise's earnings per week going back from the current
	/// week, rounds the largest week up to a tidy axis maximum, and adds one bar per week starting
	/// from the first week with earnings.
	/// </summary>
	private void RenderEarningsBarGraph()
	{
		int maxNumWeeks = FranchiseHelper.GetMaxWeeklyEarningsToSave();
		
		// add the header to the weeks bar and setup
		var weekHeaderGameObj = NGUITools.AddChild(weekHeaderContainer.gameObject, weekCellPrefab.gameObject);
		var weekHeader = weekHeaderGameObj.GetComponent<WeeklyFranchiseEarningsBarWidget>();
		// Anchored to fill the container, and Setup(0, -1, 0) sets up the header variant of the
		// bar widget.
		UIHelper.SetAnchors(weekHeader, weekHeaderContainer);
		weekHeader.Setup(0, -1, 0);
		// NOTE: This is needed since there are child tweens and uiHelper.SetAnchors doesn't handle it.
		UIWidget[] widgets = weekHeader.gameObject.GetComponentsInChildren<UIWidget>();
		foreach (UIWidget widget in widgets)
		{
			// Child widget depths are offset by the container's depth so the header draws above
			// it.
			widget.depth += weekHeaderContainer.depth;
		}

		// get all the relevant weekly earnings, flatten all across franchises
		List<int> weeklyEarnings = new List<int>(maxNumWeeks);
		
		int weeklyEarningsMax = 0;
		// Starts at the current earnings date and steps back 7 days per pass. Inserting at index 0
		// leaves the list oldest first, with the current week at index maxNumWeeks - 1.
		DateTime dateTime = FranchiseHelper.GetCurrentDateTimeForEarnings();
		DateTime minimumDateTime = FranchiseHelper.GetCurrentDateTimeForEarnings();
		for (int week = 0; week < maxNumWeeks; ++week)
		{
            int weekEarnings = 0;
			foreach (FranchiseDataModel franchise in Franchises)
			{
				// NOTE: This will need a bit of a refactor if we need to have multiple weekly entries
				//  So far, we only need to render 1 a week per franchise.
				// Get weekly earnings
				foreach (FranchiseDataModel.WeeklyEarning earning in franchise.WeeklyEarnings)
				{
					// An entry counts toward the week only when it equals the date being examined,
					// and every franchise's matches are summed into one total.
					if (earning.Equals(dateTime))
					{
						weekEarnings += (int)earning.Earnings;
					}
				}

				// save off the franchise with the maximum number of weeks so we can get earnings from them
				// regardless of if the maximum franchise was purchased this week 
				if (week == 0)
				{
					DateTime fdPdt = franchise.PurchaseDate;
					if (fdPdt < minimumDateTime)
					{
						minimumDateTime = fdPdt;
					}
				}
			}
			weeklyEarningsMax = Mathf.Max(weekEarnings, weeklyEarningsMax);
			weeklyEarnings.Insert(0, weekEarnings);

			// move the time back a week
			dateTime = dateTime.Subtract(new TimeSpan(7, 0, 0, 0));
		}

		// round the maximum up since it's not exactly the max
		weeklyEarningsMax = Mathf.CeilToInt(weeklyEarningsMax * 1.1f);

		// Round further to a human number, i.e 3211 -> 3300, 36 -> 50, 5253 -> 5300
		int delta = 0;
		if (weeklyEarningsMax < 1000)
		{
			delta = 50;
		}
		else if (weeklyEarningsMax < 10000)
		{
			delta = 100;
		}
		else if (weeklyEarningsMax < 100000)
		{
			delta = 1000;
		}
		else
		{
			delta = 10000;
		}
		
		weeklyEarningsMax += delta - (weeklyEarningsMax % delta);

		if (null != gridLineAxisLabel)
		{
			gridLineAxisLabel.text = WellezoConvert.ToStringInvariant(weeklyEarningsMax);
		}
		
		// get earnings datetime to scroll to
		dateTime = FranchiseHelper.GetCurrentDateTimeForEarnings();
		// Whole weeks since the earliest purchase, counted by calendar date and floored.
		TimeSpan sinceCreationDateTime = dateTime.Date - minimumDateTime.Date;

		// calculate the number of weeks since the franchise after the minimum time was reset
		int totalCurrentWeeks = Mathf.FloorToInt((float)sinceCreationDateTime.TotalDays / 7);

		// get the first week to display, resets the calculation if we don't have many weeks
		int firstWeekToDisplay = Mathf.Max(totalCurrentWeeks - maxNumWeeks, 0);

		// populate the scroll bar, skipping all the weekly entries where no franchises made money
		int numSkippedWeeks = 0;
		weeksScrollView.ResetPosition();
		// Leading weeks with zero earnings are skipped. From the first week that earned anything,
		// every later week gets a bar, zeros included, because numSkippedWeeks then stays
		// non-zero. If all weeks are zero, no bars are added.
		for (int index = 0; index < maxNumWeeks; ++index )
		{
			if (numSkippedWeeks > 0 || weeklyEarnings[index] > 0)
			{
				if (numSkippedWeeks == 0)
				{
					numSkippedWeeks = maxNumWeeks - index;
				}
				// add the cell
				var gridCell = NGUITools.AddChild<UIGridCellWidget>(weeksGrid.gameObject);
				gridCell.pivot = UIWidget.Pivot.Right;
				// Cells are added in loop order, which keeps the grid chronological from oldest to
				// current.
				gridCell.transform.SetAsLastSibling();
					
				var weekEarningsBarGameObj = NGUITools.AddChild(gridCell.gameObject, weekCellPrefab.gameObject);
				var weekEarningsBar = weekEarningsBarGameObj.GetComponent<WeeklyFranchiseEarningsBarWidget>();
				UIHelper.SetAnchors(weekEarningsBar, gridCell);
				bool isCurrentWeek = (index == maxNumWeeks - 1);
				// The current week gets label -1, and older weeks get larger delays; with 10
				// weeks, the oldest uses (10 - 0) * 0.05 = 0.5 and the current uses 0.05.
				weekEarningsBar.Setup((isCurrentWeek) ? -1 : index + 1 + firstWeekToDisplay, weeklyEarnings[index], weeklyEarningsMax, ((maxNumWeeks - index) * 0.05f));

			}
		}
		// The grid is laid out before the scroll view resets, so the reset measures the new bars.
		weeksGrid.Reposition();
		weeksScrollView.ResetPosition();
	}

    /// <summary>
    /// The view is switched on every call, but the stat is tracked only on a tab change. The
    /// labels, buttons and members refresh every time, so an update event keeps the page current.
    /// </summary>
    private void RenderFranchiseInfo(int selectedTab)
    {
        Views.SetView((int)ViewState.FranchiseInfo);
        if (_tabChanged && CurrentFranchise != null)
        {
            if (StatManager.Instance != null)
            {
                string franchiseId = CurrentFranchise.ProtoId;
                string franchiseName = CurrentFranchise.Name;
                StatManager.Instance.TrackCount("franchise_manager_ui", "view", "existing_franchise", franchiseId, franchiseName, 1);
            }
        }

        if (null != franchiseNameLabel)
        {
            franchiseNameLabel.LocalizeWithReplacements("franchiseName", CurrentFranchise.Name);
        }
        
        if (null != locationsLabel)
        {
            locationsLabel.LocalizeWithReplacements(
                "numLocations", WellezoConvert.ToStringInvariant(CurrentFranchise.Members.Count - CurrentFranchise.GetNumPendingMembers()), 
                "maxLocations", CurrentFranchise.MaxMemberCount);
        }
        
        if (null != seasonEarningsLabel)
        {
            seasonEarningsLabel.LocalizeWithReplacements("earningsAmount", CurrentFranchise.FormattedLifetimeEarnings);
        }

        if(null != supplyAllButton && null != supplyAllButtonLabel)
        {
            int membersRemaining = 0;
            // The goods item count in the cost is shown on the supply button, which is visible
            // only when at least two members remain to fund.
            var goodsRemaining = FranchiseHelper.GetCostToFundAll(CurrentFranchise.Id, out membersRemaining);
            int itemCount = (int)goodsRemaining.GetItemCount(InventoryHelper.GOODS_ITEM_NAME);
            supplyAllButton.gameObject.SetActive (membersRemaining >= 2);
            supplyAllButtonLabel.text = WellezoConvert.ToStringInvariant(itemCount);
        }
        if (null != collectAllButton && null != collectAllButtonLabel)
        {
            int membersToRedeem = 0;
            // The collect button is visible only when at least two members have rewards, and its
            // label shows the total reward amount.
            ProtoItemAmount rewardsRemaining = FranchiseHelper.GetAllRemainingRewards(CurrentFranchise.Id, out membersToRedeem);
            collectAllButton.gameObject.SetActive (membersToRedeem >= 2);
            collectAllButtonLabel.text = WellezoConvert.ToStringInvariant(rewardsRemaining.amount);
        }
        // The grid is re-laid out after the buttons' active states may have changed.
        buttonGrid.Reposition();
        
        RenderMembers(CurrentFranchise);
    }

    /// <summary>
    /// Fills member cells by index in sorted order, adds an add-location cell when the franchise
    /// has room, then destroys leftover cells from a previously larger list.
    /// </summary>
    private void RenderMembers(FranchiseDataModel franchise)
    {
        // reset the scroll bar when changing franchises
        if (_tabChanged)
        {
            memberScrollView.ResetPosition();
        }
        int index = 0; // indexes into the member cells. first cell is the biz, so we can always have an index++ in the second or third cases
        List<FranchiseMemberDataModel> membersList = GetSortedFranchiseMembers(franchise);
        // serve ad requests last
        int numPendingDisplayed = franchise.GetNumPendingMembers() - franchise.NumAdvertisedMembers;
        for (; index < membersList.Count; index++)
        {
            // the pending ad requests are sorted at the end, so serve put them at the end
            if(membersList[index].State != FranchiseMemberState.Pending)
            {
                AddOrUpdateMember(FranchiseHQCell.GetMemberState(membersList[index]), index, membersList[index]);
            }
            else if(numPendingDisplayed > 0) // limit the number of pending requests displayed
            {
                AddOrUpdateMember(FranchiseHQCell.GetMemberState(membersList[index]), index, membersList[index]);
                numPendingDisplayed--;
            }
            else
            {
                AddOrUpdateMember(FranchiseHQCell.ViewState.AdSent, index, membersList[index]);
            }
        }

        if (franchise.Members.Count < franchise.MaxMemberCount)
        {
            // Passes the first member as the cell's model, so this step expects the franchise to
            // have at least one member.
            AddOrUpdateMember(FranchiseHQCell.ViewState.AddLocation, index, franchise.Members[0]);
            index++;
        }
        if (null != memberCellGrid.gameObject)
        {
            // Destroy is deferred, so childCount and the indices stay the same during this loop
            // and each leftover cell is visited once.
            for (; index < memberCellGrid.gameObject.transform.childCount; index++)
            {
                RemoveCellAt(index, memberCellGrid);
            }
        }
        if (_tabChanged)
        {
            memberCellGrid.Reposition();
            memberScrollView.ResetPosition();

            // Coroutines can only start on an active object, so the hide-then-show of all cells
            // happens only when visible; otherwise the grid is just flagged for layout.
            if (gameObject.activeInHierarchy && gameObject.activeSelf)
            {
                // The first coroutine disables all cells at once, and the second re-enables them
                // at the end of the frame.
                StartCoroutine(SetAllMembersEnabled(false, false));
                StartCoroutine(SetAllMembersEnabled(true, true));
            }
            else
            {
                memberCellGrid.repositionNow = true;
            }
        }
        else
        {
            memberCellGrid.repositionNow = true;
        }
    }

   /// <summary>
   /// Walks cells from index 0 until AddOrGetCellAt returns null; with no prefab it never creates a
   /// cell, so the walk stops at the first missing child or a child without the component.
   /// </summary>
   IEnumerator SetAllMembersEnabled(bool enabled, bool delay)
    {
        if(delay)
        {
            yield return new WaitForEndOfFrame();
        }
        int i = 0;
        FranchiseHQCell cell = AddOrGetCellAt<FranchiseHQCell>(i, null, memberCellGrid);
        while(cell != null)
        {
            cell.gameObject.SetActive(enabled);
            i++;
            cell = AddOrGetCellAt<FranchiseHQCell>(i, null, memberCellGrid);
        }
    }

    /// <summary>
    /// Splits members into pending and everything else. Only the non-pending list is sorted, and
    /// pending members are appended afterwards in their original order.
    /// </summary>
    private List<FranchiseMemberDataModel> GetSortedFranchiseMembers(FranchiseDataModel franchise)
    {
        List<FranchiseMemberDataModel> toCollectList = new List<FranchiseMemberDataModel>(franchise.Members.Count);
        List<FranchiseMemberDataModel> pendingList = new List<FranchiseMemberDataModel>(franchise.Members.Count);
        for(int i=0; i<franchise.Members.Count;i++)
        {
            switch(franchise.Members[i].State)
            {
                case FranchiseMemberState.Pending:
                    pendingList.Add(franchise.Members[i]);
                    break;
                case FranchiseMemberState.Accepted:
                case FranchiseMemberState.Funded:
                default:
                    toCollectList.Add(franchise.Members[i]);
                    break;
            }
        }
        toCollectList.Sort(CompareFranchiseMemberDataModels);
        toCollectList.AddRange(pendingList);
        return toCollectList;
    }

    /// <summary>
    /// Ordering rules: members with a remaining reward come first, then Accepted before Funded.
    /// Among Accepted members, a higher RemindCounter comes first, then the more recent
    /// LastUpdateTime. Any other pair compares equal.
    /// </summary>
    private int CompareFranchiseMemberDataModels(FranchiseMemberDataModel x, FranchiseMemberDataModel y)
    {
        int retVal = 0;
        if(x.RemainingReward != null && y.RemainingReward == null)
        {
            retVal = -1;
        }
        else if(x.RemainingReward == null && y.RemainingReward != null)
        {
            retVal = 1;
        }
        else if(x.State == FranchiseMemberState.Accepted && y.State == FranchiseMemberState.Funded)
        {
            retVal = -1;
        }
        else if(x.State == FranchiseMemberState.Funded && y.State == FranchiseMemberState.Accepted)
        {
            retVal = 1;
        }
        else if(x.State == FranchiseMemberState.Accepted && y.State == FranchiseMemberState.Accepted)
        {
            retVal = y.RemindCounter.CompareTo(x.RemindCounter);
            if(retVal == 0)
            {
                retVal = y.LastUpdateTime.CompareTo(x.LastUpdateTime);
            }
        }
        else if(x.State == FranchiseMemberState.Funded && y.State == FranchiseMemberState.Funded)
        {
            // A Funded member whose LastUpdateTime plus the remind delay is still ahead of the
            // current time sorts before one whose delay has passed, because false compares below
            // true and the arguments are compared in reverse.
            long remindDelay = SVProtoDatabase.GetSetting("Franchises_RemindDelay");
            bool isXOldReminder = x.LastUpdateTime + remindDelay > SVTime.CurrentTime;
            retVal = ((y.LastUpdateTime + remindDelay > SVTime.CurrentTime).CompareTo(isXOldReminder));
        }
        return retVal;
    }

    /// <summary>
    /// Passes no prefab, so this only updates an existing tab and never creates one.
    /// </summary>
    private void UpdateTabBadge(int tab)
    {
        FranchiseHQTabCell cell = AddOrGetCellAt<FranchiseHQTabCell>(tab, null, tabCellGrid, tabScrollView);
        cell.UpdateBadge();
    }
    #endregion

    #region Interaction

    public void OnTabClicked(object sender, EventArgs e)
    {
        // The sender is expected to be the tab cell's GameObject, and its Index was assigned in
        // AddOrUpdateTab.
        GameObject cell = sender as GameObject;
        if (null != cell)
        {
            FranchiseHQTabCell comp = cell.GetComponent<FranchiseHQTabCell>();
            if (null != comp)
            {
                SelectTab(comp.Index);
            }
        }
    }

    public void SelectTab(int index)
    {
        _tabChanged = (currentTab != index);
        currentTab = index;
        // The new-franchise tab opens the purchase dialog instead of rendering. If that dialog
        // opens, currentTab becomes -1, so the next start or unhide falls back to the homepage.
        if (index == Franchises.Count + 1)
        {
            if (FranchiseHelper.OpenFranchisePurchaseDialog(false))
            {
                currentTab = -1;
            }
        }
        else
        {
            Render();
        }
        // Cleared so that later refreshes of the same tab do not repeat the one-time work.
        _tabChanged = false;
    }

    /// <summary>
    /// Selecting by model: passing true for tabChanged forces a full re-render. A model not in the
    /// list triggers a resync, and if it is still missing, IndexOf returns -1, which selects tab 0,
    /// the homepage.
    /// </summary>
    public void SelectTab(FranchiseDataModel franchiseModel, bool tabChanged)
    {
        currentTab = (tabChanged) ? -1 : currentTab;
        int index = Franchises.IndexOf(franchiseModel);
        if (index < 0)
        {
            SyncFranchises();
        }
        SelectTab(Franchises.IndexOf(franchiseModel) + 1);
    }
    #endregion

    #region Helpers
    /// <summary>
    /// Configures a tab cell at an index. Clicked is assigned rather than added to, so a reused
    /// cell never has more than one handler.
    /// </summary>
    private FranchiseHQTabCell AddOrUpdateTab(FranchiseHQTabCell.View view, int index, FranchiseDataModel model = null)
    {
        FranchiseHQTabCell tabCell = AddOrGetCellAt<FranchiseHQTabCell>(index, tabCellPrefab, tabCellGrid);
        if (null != tabCell)
        {
            tabCell.Index = index;
            tabCell.Franchise = model;
            tabCell.ScrollView = tabScrollView;
            tabCell.Clicked = OnTabClicked;
            tabCell.Views.SetView((int)view);
        }
        return tabCell;
    }
    /// <summary>
    /// Anchors each member cell horizontally to memberCellWidget so every cell takes its width.
    /// </summary>
    private FranchiseHQCell AddOrUpdateMember(FranchiseHQCell.ViewState state, int index, FranchiseMemberDataModel model = null)
    {
        FranchiseHQCell member = AddOrGetCellAt<FranchiseHQCell>(index, memberCellPrefab, memberCellGrid, memberScrollView);
        if (null != member)
        {
            SetAnchorsTo(memberCellWidget, member.AnchorWidget);
            member.FranchiseMember = model;
            member.ScrollView = memberScrollView;
            member.Views.SetView((int)state);
        }
        return member;
    }   
    
    /// <summary>
    /// Returns the component on the child at the given index. If there is none and a prefab is
    /// given, a new cell is appended at the end of the table; this matches the index only when
    /// callers fill indices in order.
    /// </summary>
    private T AddOrGetCellAt<T>(int index, GameObject prefab, UITable table, UIScrollView scrollView = null) where T : Component
    {
        var ret = default(T);
        if (null != table)
        {
            if (null != table.gameObject && index >= 0 && index < table.gameObject.transform.childCount)
            {
                Transform cellTransform = table.gameObject.transform.GetChild(index);
                if (null != cellTransform && null != cellTransform.gameObject)
                {
                    ret = cellTransform.gameObject.GetComponent<T>();
                }
            }
            if (null != prefab && null == ret)
            {
                var cellGO = NGUITools.AddChild(table.gameObject, prefab);
                table.repositionNow = true;
                if (null != cellGO)
                {
                    ret = cellGO.GetComponent<T>();
                }
            }
        }
        return ret;
    }

    /// <summary>
    /// The UIGrid version of the same lookup, used for the tab, member and week grids.
    /// </summary>
    private T AddOrGetCellAt<T>(int index, GameObject prefab, UIGrid grid, UIScrollView scrollView = null) where T : Component
    {
        var ret = default(T);
        if (null != grid)
        {
            if (null != grid.gameObject && index >= 0 && index < grid.gameObject.transform.childCount)
            {
                Transform cellTransform = grid.gameObject.transform.GetChild(index);
                if (null != cellTransform && null != cellTransform.gameObject)
                {
                    ret = cellTransform.gameObject.GetComponent<T>();
                }
            }
            if (null != prefab && null == ret)
            {
                var cellGO = NGUITools.AddChild(grid.gameObject, prefab);
                grid.repositionNow = true;
                if (null != cellGO)
                {
                    ret = cellGO.GetComponent<T>();
                }
            }
        }
        return ret;
    }

    /// <summary>
    /// Destroys the cell at the index if it exists and flags the grid for layout; out-of-range
    /// indices are ignored.
    /// </summary>
    private void RemoveCellAt(int index, UIGrid grid)
    {
        if (null != grid && null != grid.gameObject)
        {
            Transform transform = grid.gameObject.transform;
            if(index >= 0 && index < transform.childCount)
            {
                Transform cellTransform = transform.GetChild(index);
                if(null != cellTransform && null != cellTransform.gameObject)
                {
                    GameObject.Destroy(cellTransform.gameObject);
                    grid.repositionNow = true;
                }
            }
        }
    }

    /// <summary>
    /// Only the left and right anchors are set, both with zero offset, so the width follows the
    /// anchor while the vertical position stays with the grid; resetting and updating apply the
    /// change immediately.
    /// </summary>
    private void SetAnchorsTo(UIWidget anchor, UIWidget anchoredObj)
    {
        anchoredObj.leftAnchor.target = anchor.transform;
        anchoredObj.leftAnchor.absolute = 0;
        anchoredObj.rightAnchor.target = anchor.transform;
        anchoredObj.rightAnchor.absolute = 0;

        // refresh the anchors
        anchoredObj.ResetAnchors();
        anchoredObj.UpdateAnchors();
    }
    #endregion
}
