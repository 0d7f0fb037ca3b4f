/*
 * Builds the host rewards dialog. Start clears the grid and reads the visit count, then waits for
 * the friend fetch before SetupRewards adds one HostRewardCell per allowed reward. Clicking a cell
 * runs HandleCollect, which checks the inventory cap and connectivity, grants the item, raises the
 * static RewardCollected event, resets the visit train and closes the dialog.
 * OpenHostRewardsDialog loads the prefab and queues it. The static _dialogOpened flag blocks new
 * opens once a queued copy has opened, and the dialog's close delegate clears it.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;
using Wellezo.Dravalin.ZLocalization;


public class HostRewardsDialog : MonoBehaviour 
{
	private const string STAT_PHYLUM = "host_rewards";
	private const float FLY_OFF_TEXT_DURATION = 3.5f;
	
	[SerializeField] protected GameObject _rewardCellPrefab;
	[SerializeField] protected CityUIGrid _rewardsGrid;
	[SerializeField] protected SVLocLabel _numVisitsLabel;
	[SerializeField] protected UIButton _closeButton;
		
	public delegate void RewardCollectedHandler(ProtoItemAmount itemAmount);
	/// <summary>
	/// Static, so subscribers are not tied to one dialog instance; it is raised once per successful
	/// collect.
	/// </summary>
	public static RewardCollectedHandler RewardCollected;
	
	private static bool _dialogOpened;
	
	private int _numVisits;
	
	public static void RaiseRewardCollected(ProtoItemAmount itemAmount)
	{
		if(RewardCollected != null)
		{
			RewardCollected(itemAmount);
		}
	}
	
	private void Awake()
	{
		// The HUD disperse tween started here is reset in OnDestroy.
		HUDTweenManager.RaiseTween(HUDTweenType.DisperseAll);
		StatManager.Instance.TrackCount("dialog", "view", STAT_PHYLUM);
	}
	
	private void OnDestroy()
	{
		HUDTweenManager.RaiseReset(HUDTweenType.DisperseAll);
		
		// Unlike Awake, this guards against StatManager.Instance being null when the dialog is
		// destroyed.
		if(StatManager.Instance != null)
		{
			StatManager.Instance.TrackCount("dialog", "click", STAT_PHYLUM, 
				"close");
		}
	}
	
	private void Start()
	{
		// for initial authoring and testing, lets just clear the fake data out
		while(_rewardsGrid.transform.childCount > 0) {
			Transform cell = _rewardsGrid.transform.GetChild(0);
			cell.parent = null;
			NGUITools.Destroy(cell.gameObject);
		}
		
		if (_numVisitsLabel != null) 
		{
			_numVisitsLabel.gameObject.SetActive(false);
		}
		
		int numVisits = FriendAppendBlobManager.Instance.NumVisits;
		// A count of -1 closes the dialog without building any rewards.
		if (numVisits == -1)
		{
			GetComponent<SVDialog>().CloseDialog(false, false);
			return;
		}
		
		List<string> visitors = NeighborVisitManager.Instance.GetRecentVisitors();
		// Rewards are built only after the friend fetch calls back. The list the callback receives
		// is ignored, and the original visitors list is used.
		SocialManager.Instance.GetMissingFriends(visitors, delegate(List<string> visitors2) {
			SetupRewards(numVisits, visitors);
		});
	}
	
	private void SetupRewards(int numVisits, List<string> visitors)
	{
		//This will invoke if the gameObject this script is attached to is destroyed
		//before this function is called. (Such as by opening and then rapidly closing 
		//this dialog while it is in the downloading phase where assets are loaded.)
		if(this == null) 
			return;
        if((SocialManager.Instance == null) || (NeighborVisitManager.Instance == null))
        {
            return;
        }

		// The count drives the label, the friend panel and the reward lookup. For example,
		// numVisits 1 with 2 recent visitors gives 2, which the floor then raises to 3.
		_numVisits = Mathf.Max(numVisits, visitors.Count);
		
		if (_numVisits < 3)
		{
			_numVisits = 3;
		}
		
		if (_numVisitsLabel != null)
		{
			_numVisitsLabel.gameObject.SetActive(true);
			_numVisitsLabel.LocalizeWithReplacements("numVisits", _numVisits);
		}
		
		FriendScrollingPanel panel = GetComponentInChildren<FriendScrollingPanel>();
		if (panel != null)
		{
			panel.MinFriends = 3;
			panel.Setup(visitors, _numVisits);
		}

		List<ProtoItemAmount> rewards = NeighborVisitManager.Instance.GetHostRewards(_numVisits);
		foreach (ProtoItemAmount reward in rewards)
		{
			if ((reward.item == "Hearts") && (!FlagsHelper.IsFlagSet("HUD_Hearts")))
			{ // DO NOT ADD HEARTS REWARD IF FLAG HUD_HEARTS IS OFF
				continue;
			}
			
			GameObject rewardGO = NGUITools.AddChild(_rewardsGrid.gameObject, _rewardCellPrefab);
			HostRewardCell cell = rewardGO.GetComponent<HostRewardCell>();
			
			// Every cell routes its click to HandleCollect with itself as the argument.
			cell.Init(reward, (HostRewardCell cell2) => {HandleCollect(cell2);});
		}
		
		// Runs once after all cells are added, so the grid lays out the final set.
		_rewardsGrid.Reposition();
	}
	
	public static void OpenHostRewardsDialog()
	{
		if (_dialogOpened)
		{
			return;
		}
		
		SVDialog rewardsDialog = SVAssetManager.Load<GameObject>("Prefabs/UI/Visiting/HostRewardsDialog").GetComponent<SVDialog>();
		
		if (rewardsDialog != null)
		{
			SVUIManager.Instance.QueueDialog(rewardsDialog, (GameObject dialog) => {
				_dialogOpened = true;
				dialog.GetComponent<SVDialog>().CloseDelegate = () => {
					_dialogOpened = false;
				};
			});
		}
	}
	
	private void ShowFlyOffText(string flyOffText, GameObject source)
	{
		Vector3 pos = source.transform.position;
		// Centres the text horizontally at x = 0 and lifts it 0.1 world units above the cell.
		pos.x = 0;
		pos.y += 0.1f;
		
		SVFlyOffTextManager.Instance.SpawnText(flyOffText, pos, FLY_OFF_TEXT_DURATION,
			Color.white, false, true, false, 0.1f);
	}
	
	private void HandleCollect(HostRewardCell cell)
	{
		SVEngineNotifications.RaiseSound("sndUIMove");
		
		// Holding 95 of an item with a cap of 100 and a reward of 10 gives 105 > 100. The reward
		// is refused and the dialog stays open. A total exactly at the cap is allowed.
		if (InventoryHelper.GetItemCount(cell.itemAmount.item) + cell.itemAmount.amount > 
		    InventoryHelper.GetItemCap(cell.itemAmount.item))
		{
			// alert user to item items overflow and do not invoke the collect pane
			ProtoData itemData = SVProtoDatabase.GetDataByTypeAndId<ProtoData>(cell.itemAmount.item);
			if (itemData != null)
			{
				// Goods get a production-specific full-inventory message.
				string locKey = itemData.id == InventoryHelper.GOODS_ITEM_NAME ? 
					"InventoryFull_production" : "ItemInventoryFull";
				string flyOffText = ZLoc.T2("Dialogs", locKey, new object[]{"itemName", itemData.GetItemName()});
				ShowFlyOffText(flyOffText, cell.gameObject);
			}
			return;
		}
		
		// Runs after the cap check, so a full inventory is reported even when offline.
		if (!SocialManager.FastConnectivityCheck()) 
		{
			string flyOffText = ZLoc.T2("Dialogs", "HostRewardsDialog_Offline", new object[0]);
			ShowFlyOffText(flyOffText, cell.gameObject);
			return;
		}
		
		FriendAppendBlobManager manager = FriendAppendBlobManager.Instance;
		if (manager != null)
		{
			manager.CollectVisits();
		}
		
		InventoryHelper.AddItem(cell.itemAmount, "VisitHostCollect", HudResourceUpdateActionType.Doober, "true");
		RaiseRewardCollected(cell.itemAmount);

        ProtoItemAmount itemAmount = cell.itemAmount;
        StatManager.Instance.TrackEconomy(
            itemAmount.amount, itemAmount.item, "inflow", "collect_host_rewards", 
            "visit", null, null, 
            _numVisits.ToString());
		
        // Uses the same _numVisits that was shown, used for the reward lookup and sent to the
        // economy stat.
        NeighborVisitManager.Instance.ResetVisitTrain(_numVisits);
		
		// Unity's overloaded comparison makes this false if the dialog object has already been
		// destroyed.
		if(this != null && this.gameObject != null)
		{
	        SVDialog dialog = GetComponent<SVDialog>();
	        if (dialog != null && dialog.gameObject != null)
	        {
	            dialog.CloseDialog(false, false);
	        }
		}

		StatManager.Instance.TrackCount("dialog", "click", STAT_PHYLUM, 
			"collect", cell.itemAmount.item);
	}
}
