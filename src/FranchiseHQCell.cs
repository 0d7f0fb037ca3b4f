/*
 * A Unity UI cell that shows one franchise member and the actions the player can take on it.
 * GetMemberState turns the member's state and timers into a ViewState value, and Views shows the
 * view with that value as its int id. Each view change runs OnViewChanged, which fills only the
 * labels and buttons active in the current view from FranchiseMember. The button handlers call
 * FranchiseHelper or FranchiseDataManager, and most of them reopen the HQ dialog through
 * ReopenDialog rather than updating the cell in place. The UpdateNextAdLabel coroutine counts down
 * to the next free ad and switches the view once that time is reached.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using ProtoBuf;

[ExecuteInEditMode]
public class FranchiseHQCell : MonoBehaviour
{
	/// <summary>
	/// Amount subtracted from every child widget's depth before the advertise spring animation and
	/// added back when it finishes; both steps use this one constant, so the depths end where they
	/// started.
	/// </summary>
	private const int WIDGET_DEPTH = 20;
	
	/// <summary>
	/// Most handlers read this without a null check, so it must be set before any button in the
	/// cell can be clicked.
	/// </summary>
	public FranchiseMemberDataModel FranchiseMember { get; set; }
	
	[SerializeField] public UIWidget AnchorWidget;
	[SerializeField] protected UIDragScrollView cellScrollView;
	
	[SerializeField] protected SVButtonCallDelegate 	supplyButton;
	[SerializeField] protected SVButtonCallDelegate 	collectButton;
	[SerializeField] protected SVButtonCallDelegate 	remindButton;
	[SerializeField] protected SVButtonCallDelegate 	removeButton;
	
	[SerializeField] protected SVButtonCallDelegate 	freeAdButton;
	[SerializeField] protected SVButtonCallDelegate 	purchaseAdButton;
	[SerializeField] protected SVLocLabel 				adCooldownLabel;
	[SerializeField] protected SVLocLabel 				canAdvertiseLabel;
	[SerializeField] protected SVLocLabel 				adSentLabel;
	
	[SerializeField] protected SVLocLabel 				nextAdLabel;
	[SerializeField] protected UILabel 					nextAdRushCostLabel;
	
	[SerializeField] protected UILabel					supplyCostLabel;
	[SerializeField] protected UILabel					collectAmountLabel;
	[SerializeField] protected SVLocLabel 				cityNameLabel;
	[SerializeField] protected SVLocLabel 				remindCallLabel;
	
	[SerializeField] protected SVLocLabel 				loadingCityNameLabel;
	
	[SerializeField] protected GameObject 				masteryStarsContainer;
	
	[SerializeField] protected UIWidget 				profilePicContainer;
	
	[SerializeField] protected UILabel					addLocationCostLabel;
	[SerializeField] protected SVButtonCallDelegate		addLocationClickedDelegate;
	
	[SerializeField] protected CityUI3DModelContainer 	buildingIconContainer;
	
	/// <summary>
	/// Forwards to the drag component's scroll view. The getter returns null when cellScrollView is
	/// unassigned, and the setter then does nothing.
	/// </summary>
	public UIScrollView ScrollView
	{
		get
		{
			return null != cellScrollView ? cellScrollView.scrollView : null;
		}
		
		set
		{
			if (null != cellScrollView)
			{
				cellScrollView.scrollView = value;
			}
		}
	}
	
	/// <summary>
	/// Its views are keyed by ViewState values cast to int, as the SetView calls below show.
	/// </summary>
	[UIViewControllerEnumAttribute(typeof(FranchiseHQCell.ViewState))]
	public UIViewController Views;
	
	/// <summary>
	/// Created on the first OnViewChanged that finds the profile container active, then reused on
	/// later view changes.
	/// </summary>
	private MiniProfile miniProfile;
	
	[Flags]
	public enum ViewState
	{
		Invalid					= 0,
		CanAdvertise			= (1 << 0),
		CooldownToAdvertise		= (1 << 1),
		AdSent					= (1 << 2),
		CanSupply				= (1 << 3),
		CanCollect				= (1 << 4),
		CooldownToSupply		= (1 << 5),
		CanRemind				= (1 << 6),
		CanRemove				= (1 << 7),
		CanRemindAndRemove		= (1 << 8),
		CooldownToRemind		= (1 << 9),
		AddLocation				= (1 << 10)
	}
	
	/// <summary>
	/// Returns Invalid for a null model, and also for an unhandled state, which is logged as an
	/// error. Only one flag is ever returned, never a combination.
	/// </summary>
	public static ViewState GetMemberState(FranchiseMemberDataModel model)    
	{
		ViewState ret = ViewState.Invalid;
			
		if (null != model)
		{
			switch (model.State)
			{
			case FranchiseMemberState.Pending:
				
				// The cooldown comes from the parent franchise's listing time, so every pending
				// member of a franchise shows the same advertise state.
				bool pendingHasCooldown = (model.ParentFranchise.NextFreeGlobalListingAvailable > SVTime.CurrentTime);
				
				if(pendingHasCooldown)
				{
					ret = ViewState.CooldownToAdvertise;
				}
				else
				{
					ret = ViewState.CanAdvertise;
				}
				break;
				
			case FranchiseMemberState.Accepted:

				// Member rewards are seen ONLY while in this state (i.e. not funded), so this is the earliest we can start offering collecting
				// Note: If you are collecting rewards and supply chain is still intact, the member's model in DB will be updated to Accepted regardless of RemainingReward being populated
				if (null != model.RemainingReward)
				{
					ret = ViewState.CanCollect;
				}
				else
				{
					ret = ViewState.CanSupply;
				}
				break;
			
			case FranchiseMemberState.Funded:
				
				// Reminders are timed from LastUpdateTime and removal from OwnerPurchaseTime.
				// Example with RemindCounter 1, LastUpdateTime 1000, remind delay 3600,
				// OwnerPurchaseTime 0 and remove delay 7200: at 2000 the result is
				// CooldownToRemind, at 5000 it is CanRemind, and at 8000 it is CanRemindAndRemove.
				long remindDelay = (long)SVProtoDatabase.GetSetting("Franchises_RemindDelay");
				long removeDelay = (long)SVProtoDatabase.GetSetting("Franchises_RemoveDelay");
				long remindTime = model.LastUpdateTime + remindDelay;
				long removeTime = model.OwnerPurchaseTime + removeDelay;
				// A waiting reward takes priority over every remind or remove state.
				if (null != model.RemainingReward)
				{
					ret = ViewState.CanCollect;
				}
				else if (model.RemindCounter == 0)
				{
					if (SVTime.CurrentTime < removeTime && SVTime.CurrentTime < (model.LastUpdateTime + 5)) //So there's two update times, one creation and one state change (i.e. supply chain is intact or not), we don't care for the creation one here, therefore 5 second assumption. 
					{
						ret = ViewState.CooldownToSupply;
					}
					else if (SVTime.CurrentTime < removeTime)
					{
						ret = ViewState.CanRemind;
					}
					else
					{
						ret = ViewState.CanRemindAndRemove;
					}
				}
				else
				{
					// CanRemove appears only when the remove time has passed but the remind delay
					// has not.
					if (SVTime.CurrentTime < removeTime && SVTime.CurrentTime < remindTime)
					{
						ret = ViewState.CooldownToRemind;
					}
					else if (SVTime.CurrentTime < remindTime)
					{
						ret = ViewState.CanRemove;
					}
					else if (SVTime.CurrentTime < removeTime)
					{
						ret = ViewState.CanRemind;
					}
					else
					{
						ret = ViewState.CanRemindAndRemove;
					}
				}
				break;
				
			default:
				Debug.LogError("State of franchise member has no corresponding visual state in the Franchise HQ Cell! Member data : " + model.ToString());
				break;
			}
		}
				
		return ret;
	}
	
	/// <summary>
	/// Views and all six action buttons must be assigned in the inspector. Only the add-location
	/// delegate is checked for null.
	/// </summary>
	protected virtual void Awake()
	{
		// Setup UI
		Views.ViewChanged += OnViewChanged;
		
		// Setup callback listeners
		supplyButton.Clicked += HandleSupplyButtonClicked;
		collectButton.Clicked += HandleCollectButtonClicked;
		remindButton.Clicked += HandleRemindButtonClicked;
		removeButton.Clicked += HandleRemoveButtonClicked;
		
		freeAdButton.Clicked += HandlePurchaseAdButtonClicked;
		purchaseAdButton.Clicked += HandlePurchaseAdButtonClicked;

		if (null != addLocationClickedDelegate)
		{
			addLocationClickedDelegate.Clicked += HandleAddLocationClicked;	
		}
	}
	
	protected virtual void OnDestroy()
	{
		// Remove the callback listeners
		
		Views.ViewChanged -= OnViewChanged;
		
		supplyButton.Clicked -= HandleSupplyButtonClicked;
		remindButton.Clicked -= HandleRemindButtonClicked;
		removeButton.Clicked -= HandleRemoveButtonClicked;

		freeAdButton.Clicked -= HandlePurchaseAdButtonClicked;
		purchaseAdButton.Clicked -= HandlePurchaseAdButtonClicked;
		
		miniProfile = null;
		
		if (null != addLocationClickedDelegate)
		{
			addLocationClickedDelegate.Clicked -= HandleAddLocationClicked;	
		}
	}
	
	/// <summary>
	/// Unity stops coroutines when a GameObject is deactivated, so the countdown is restarted here
	/// if the next-ad labels are showing.
	/// </summary>
	private void OnEnable()
	{
		if (null != nextAdLabel && nextAdLabel.gameObject.activeSelf && 
		null != nextAdRushCostLabel && nextAdRushCostLabel.gameObject.activeSelf)
		{
			StartCoroutine(UpdateNextAdLabel());
		}
	}

	/// <summary>
	/// Both out-of-resource outcomes reopen the dialog without repositioning it.
	/// </summary>
	private void HandleSupplyButtonClicked(object sender, System.EventArgs e)
	{
		FranchiseDataModel thisDataModel = FranchiseMember.ParentFranchise;
		OORSuccessHandler onOOROK = (hcSpent, missingItems) =>
		{ 
			ReopenDialog(thisDataModel, false);
		};
		OORCancelHandler onOORCancel = 
		() => 
		{ 
			ReopenDialog(thisDataModel, false);	
		};
		
		UIWidget widget =  supplyButton.GetComponent<UIWidget>();
		Vector3 center = widget.localCenter;
		// Moves the point up by one widget height, so the world-space text position sits above the
		// button's center.
		center.y += widget.height;
		Vector3 upperCenterInWorldSpace = supplyButton.gameObject.transform.TransformPoint(center); 
		FranchiseHelper.Fund(FranchiseMember.ParentFranchise.Id, FranchiseMember.Owner, onOOROK, onOORCancel, onOORCancel, textPosition: upperCenterInWorldSpace);

		// Stays disabled until OnViewChanged re-enables it with the supply view active.
		supplyButton.Button.isEnabled = false;
	}
	
	/// <summary>
	/// Passes the button center as a viewport point, plus a world point one widget height above it.
	/// </summary>
	private void HandleCollectButtonClicked(object sender, System.EventArgs e)
	{
		UIWidget widget =  collectButton.GetComponent<UIWidget>();
		Vector3 center = widget.localCenter;
		Vector3 centerInWorldSpace = collectButton.gameObject.transform.TransformPoint(center);
		Vector3 vpCenter = UICamera.mainCamera.WorldToViewportPoint(centerInWorldSpace);
		
		center.y += widget.height;
		Vector3 upperCenterInWorldSpace = collectButton.gameObject.transform.TransformPoint(center);
		
		FranchiseHelper.CollectFromMember(FranchiseMember.ParentFranchise.Id, FranchiseMember.Owner, vpCenter, upperCenterInWorldSpace);

		collectButton.Button.isEnabled = false;
	}
	
	/// <summary>
	/// Only when the data manager accepts the reminder does the cell raise the stat, send the push
	/// notification and switch to the remind cooldown in place, without reopening the dialog.
	/// </summary>
	private void HandleRemindButtonClicked(object sender, System.EventArgs e)
	{
		if (FranchiseDataManager.Instance.RemindFranchiseMember(FranchiseMember.ParentFranchise.Id, FranchiseMember.Owner, SVTime.CurrentTime))
		{
			FranchiseStats.RaiseFranchiseMemberReminded(FranchiseMember.ParentFranchise, FranchiseMember.Owner, this);
			
			// Send reminder to friend
			FranchiseHelper.FranchisorRemindFranchiseePushNotif(FranchiseMember.ParentFranchise, FranchiseMember.Owner);

			Views.SetView((int)ViewState.CooldownToRemind);
		}
	}
	
	/// <summary>
	/// On success the dialog is reopened with repositioning.
	/// </summary>
	private void HandleRemoveButtonClicked(object sender, System.EventArgs e)
	{
		if (FranchiseDataManager.Instance.RemoveFranchiseMember(FranchiseMember.ParentFranchise.Id, FranchiseMember.Owner, SVTime.CurrentTime))
		{
			FranchiseStats.RaiseFranchiseMemberRemoved(FranchiseMember.ParentFranchise, FranchiseMember.Owner, this);
			
			ReopenDialog(FranchiseMember.ParentFranchise, true);
		}
	}
	
	/// <summary>
	/// The free and paid ad buttons both route here, so the remaining cooldown decides the path,
	/// not which button was pressed. A cooldown of zero or less advertises at once. Otherwise hard
	/// currency is charged for the remaining seconds.
	/// </summary>
	private void HandlePurchaseAdButtonClicked(object sender, System.EventArgs e)
	{
		FranchiseDataModel franchiseData = FranchiseMember.ParentFranchise;
		int timeToCooldown = (int)(FranchiseMember.ParentFranchise.NextFreeGlobalListingAvailable - SVTime.CurrentTime);
		
		if (0 >= timeToCooldown)
		{
			if (FranchiseDataManager.Instance.AdvertiseFranchise(FranchiseMember.ParentFranchise.Id))
			{
				FranchiseStats.RaiseFranchiseAdvertised(FranchiseMember.ParentFranchise, this);
			}
			
			// Setup object to animate properly with z-ordering
			SetupToAnimate(gameObject.transform);
		}
		else
		{
			int hcCost = HardCurrencyHelper.GetHCCostForTime(timeToCooldown);
			// The transform is captured here so the success callback can animate it later.
			Transform toSetup = gameObject.transform;
			
			HCRemoveSuccessHandler onHardCurrencySuccess = 
				() => 
				{ 
					if (FranchiseDataManager.Instance.AdvertiseFranchise(franchiseData.Id))
					{
						FranchiseStats.RaiseFranchiseAdvertised(FranchiseMember.ParentFranchise, this);
					}
					
					// Setup object to animate properly with z-ordering
					SetupToAnimate(toSetup);
					
					// On success the dialog is reopened with repositioning; the cancel handler
					// below reopens it without.
					ReopenDialog(franchiseData, true);
				};
			
			HCRemoveCancelHandler onHardCurrencyCancel = 
				() => 
				{ 
					ReopenDialog(franchiseData, false);
				}; 
			
			HardCurrencyHelper.TryRemoveHC (hcCost, 
			                                "FranchiseAdPurchase", 
			                                onHardCurrencySuccess,
			                                onHardCurrencyCancel,
			                                onHardCurrencyCancel);
		}
	}
	
	private void HandleAddLocationClicked(object sender, EventArgs e)
	{
		FranchiseDataModel thisDataModel = FranchiseMember.ParentFranchise;
		OORSuccessHandler onOOROK = (hcSpent, missingItems) =>
		{ 
			// Points this cell at the last entry of Members, on the assumption that the purchase
			// appended the new member there.
			FranchiseMember = thisDataModel.Members[thisDataModel.Members.Count - 1];
			ReopenDialog(thisDataModel, true);
		};
		OORCancelHandler onOORCancel = 
		() => 
		{ 
			ReopenDialog(thisDataModel, false);	
		};
		
		FranchiseHelper.PurchaseMember(FranchiseMember.ParentFranchise.Id, onOOROK, onOORCancel, onOORCancel);
		// The collider is re-enabled by OnViewChanged when the add-location view is shown again.
		addLocationClickedDelegate.ButtonCollider.enabled = false;
	}
	
	private void ReopenDialog(FranchiseDataModel franchiseDataModel, bool reposition)
	{
		FranchiseHelper.OpenFranchiseHQDialog(franchiseDataModel.Id, reposition);
	}
	
	/// <summary>
	/// Collects the widgets, including inactive ones, before any change, then moves the cell to the
	/// second-to-last sibling slot. Example: with 5 children it goes to index 3; with 1 child,
	/// Mathf.Max keeps the index at 0. Depths are lowered only when a SpringPosition exists to
	/// restore them on finish.
	/// </summary>
	private void SetupToAnimate(Transform toSetup)
	{
		UIWidget[] widgets = toSetup.gameObject.GetComponentsInChildren<UIWidget>(true);
		
		toSetup.SetSiblingIndex(Mathf.Max(toSetup.parent.childCount-2, 0));
		
		SpringPosition sp = toSetup.GetComponent<SpringPosition>();
		if (null != sp)
		{
			sp.strength = 10;
			SpringPosition.OnFinished handler = null; // give handler an explicit value (C# compiler doesn't seem to like handler being a var)
			// The handler restores the depths and then unsubscribes itself, so repeated animations
			// do not stack restore calls.
			handler = () => 
			{ 
				FixAfterAnimate(widgets); 
				if (null != sp)
				{
					sp.onFinished -= handler;
				} 
			};
			sp.onFinished += handler;
			
			for (int i=0; i<widgets.Length; i++)
			{
				if (null != widgets[i])
				{
					widgets[i].depth -= WIDGET_DEPTH;
				}
			}
		}
	}
	
	private void FixAfterAnimate(UIWidget[] widgets)
	{
        for (int i = 0; i < widgets.Length; i++)
        {
            if (null != widgets[i])
            {
                widgets[i].depth += WIDGET_DEPTH;
            }
        }
	}
	
	private void OnViewChanged(object sender, EventArgs e)
	{
		// Stops any running countdown so that at most one copy of UpdateNextAdLabel runs at a
		// time.
		StopAllCoroutines();
		
		object[] franchiseNameParam = null;
		if (null != FranchiseMember)
		{
			franchiseNameParam = new object[] { "franchiseName", FranchiseMember.ParentFranchise.Name };
		}
		
		// Every block below first checks that its target is active, so only the elements of the
		// current view are filled in.
		if (null != canAdvertiseLabel && canAdvertiseLabel.gameObject.activeSelf)
		{
			canAdvertiseLabel.LocalizeWithReplacements(franchiseNameParam);	
		}
		
		if (null != adSentLabel && adSentLabel.gameObject.activeSelf)
		{
			adSentLabel.LocalizeWithReplacements(franchiseNameParam);	
		}
		
		if (null != nextAdLabel && nextAdLabel.gameObject.activeSelf && null != nextAdRushCostLabel && nextAdRushCostLabel.gameObject.activeSelf &&
			gameObject.activeInHierarchy && gameObject.activeSelf)
		{
			StartCoroutine(UpdateNextAdLabel());
		}
		
		if (null != supplyCostLabel && supplyCostLabel.gameObject.activeSelf && null != supplyButton && supplyButton.gameObject.activeSelf && null != FranchiseMember)
		{
			ProtoItemAmount[] items = FranchiseHelper.GetCostToFund(FranchiseMember.ParentFranchise.Id);
			// Only the first item's amount is shown as the supply cost.
			supplyCostLabel.text = items[0].amount.ToString();

			supplyButton.Button.isEnabled = true;
		}
		
		if (null != collectAmountLabel && collectAmountLabel.gameObject.activeSelf && null != collectButton && collectButton.gameObject.activeSelf && null != FranchiseMember)
		{
			ProtoItemAmount reward = FranchiseMember.RemainingReward;
			
			if (null != reward)
			{
				collectAmountLabel.text = reward.amount.ToString();
				collectButton.Button.isEnabled = true;
			}
		}
		
		if (null != addLocationClickedDelegate && addLocationClickedDelegate.gameObject.activeSelf)
		{
			addLocationClickedDelegate.ButtonCollider.enabled = true;
		}		
		
		if (null != cityNameLabel && cityNameLabel.gameObject.activeSelf && null != FranchiseMember)
		{
			// Falls back to the player's default city name when the friend is unknown or has no
			// city name.
			string cityName = PlayerManager.Instance.DefaultCityName;
			Friend friend = SocialManager.Instance.GetFriendByPID(FranchiseMember.Owner);
			if (null != friend && !String.IsNullOrEmpty(friend.CityName))
			{
				cityName = friend.CityName;
			}
			cityNameLabel.LocalizeWithReplacements(new object[] { "friendCityName", cityName });
		}
		
		if (null != remindCallLabel && remindCallLabel.gameObject.activeSelf)
		{
			// The label is hidden when the member has never been reminded or when no display name
			// can be found.
			if (null != FranchiseMember && FranchiseMember.RemindCounter > 0)
			{
				string name = null;
				Friend friend = SocialManager.Instance.GetFriendByPID(FranchiseMember.Owner);
				if (null != friend && !String.IsNullOrEmpty(friend.AnonymousOrCityName))
				{
					name = friend.AnonymousOrCityName;
				}
				
				if (!String.IsNullOrEmpty(name))
				{
					remindCallLabel.LocalizeWithReplacements(new object[] { "playerName", name });
				}
				else
				{
					remindCallLabel.gameObject.SetActive(false);
				}
			}
			else
			{
				remindCallLabel.gameObject.SetActive(false);
			}
		}
		
		if (null != profilePicContainer && profilePicContainer.gameObject.activeSelf && 
			profilePicContainer.gameObject.activeInHierarchy && null != FranchiseMember)
		{
			if (null == miniProfile)
			{
				miniProfile = UIPrefabHelper.AddMiniProfile(profilePicContainer);	
			}
			
			// Reads cellScrollView directly, so that field must be assigned whenever the profile
			// container is active.
			miniProfile.SetupWithPlayer(FranchiseMember.Owner, false, true, false, true, cellScrollView.scrollView);
			
			// Dialog will close when the user taps on the avatar and reopen once they return to the HQ
			FranchiseDataModel franchiseModel = FranchiseMember.ParentFranchise;
			// The delegate is replaced on every view change, so the dialog that opens always
			// reflects the current member's franchise.
			miniProfile.OnMiniProfileDialogClosedDelegate = 
			() => 
			{ 
				ReopenDialog(franchiseModel, false);
			};
		}
		
		if (null != addLocationCostLabel && addLocationCostLabel.gameObject.activeSelf && FranchiseMember != null)
		{
			int addLocationCost = FranchiseHelper.GetNextMemberCostForFranchise(FranchiseMember.ParentFranchise.Id);
			addLocationCostLabel.text = WellezoConvert.ToStringInvariant(addLocationCost);
		}
		
		if (null != buildingIconContainer && buildingIconContainer.gameObject.activeSelf && FranchiseMember != null)
		{
			buildingIconContainer.SetUI3DModelIcon(FranchiseMember.ParentFranchise.GetBusinessPrefab());	
		}
	}
	
	#region private
	
	/// <summary>
	/// At the end of each frame it recomputes the seconds left before a free ad. The replacement
	/// array is reused, and index 1 holds the value for the "time" key. Example: with
	/// NextFreeGlobalListingAvailable 1090 and a current time of 1000, the label shows 90 seconds
	/// and the cost for 90 seconds.
	/// </summary>
	private IEnumerator UpdateNextAdLabel()
	{
		object[] locReplacements = new object[] { "time", "0s" };
		
		while(true)
		{
			yield return new WaitForEndOfFrame();
			
			int timeToFreeAd = (int)(FranchiseMember.ParentFranchise.NextFreeGlobalListingAvailable - SVTime.CurrentTime);
			
			if(timeToFreeAd > 0)
			{
				locReplacements[1] = SVTime.SecondsAsFormattedString(timeToFreeAd);
				nextAdLabel.LocalizeWithReplacements(locReplacements);
				
				nextAdRushCostLabel.text = HardCurrencyHelper.GetHCCostForTime(timeToFreeAd).ToString();
			}
			else 
			{
				// Switching the view runs OnViewChanged, which stops coroutines, and break also
				// ends this loop.
				Views.SetView((int)ViewState.CanAdvertise);
				break;
			}
		}
	}
	
	#endregion
}
