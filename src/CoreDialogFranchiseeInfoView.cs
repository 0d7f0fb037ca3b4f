using UnityEngine;
using Wellezo.Dravalin.ZLocalization;
using Wellezo.CoreModel;

/// <summary>
/// Shows the franchise owner's mini profile and a name label. The label waits on friend data while
/// the owner is not yet a known friend.
/// </summary>
public class CoreDialogFranchiseeInfoView : CoreDialogView
{

	[SerializeField]
	protected UILabel _descriptionLabel;

	[SerializeField]
	protected UIWidget _miniProfileContainer;

	private string _ownerId;

	public void InitWithFranchiseData( FranchiseMember member, BaseCoreDialog dialog)
	{
		_ownerId = member.FranchiseOwnerPid;

		MiniProfile miniProfile = UIPrefabHelper.AddMiniProfile( _miniProfileContainer );

		miniProfile.SetupWithPlayer( _ownerId );

		Friend friend = SocialManager.Instance.GetFriendByPID( _ownerId );

		if ( null == friend )
		{
			// not a friend we can trust for name data. Need to know about any time this data might be updated.
			_descriptionLabel.text = LocHelper.TDialog( "CoreDialog_FranchisorInfo_Loading" );
			// Subscribed only on this branch. The handler removes itself once the owner is found.
			SVEngineNotifications.FriendsDataUpdated += OnFriendDataUpdated;
		}
		else
		{
			// name can change. always get newest version to populate this label
			_descriptionLabel.text = friend.AnonymousOrCityName;
		}

		// Only this view stays visible. The details and franchisor views are deactivated, so later
		// visibility calls keep them hidden.
		dialog.CoreFranchiseeView.SetViewVisible( true );
		dialog.CoreBuildingDetailsView.SetViewActive( false );
		dialog.CoreFranchisorView.SetViewActive( false );
	}

	// if we did not have the name loaded, we need to display it for the player once it is loaded. Sets up a one-time event listener.
	private void OnFriendDataUpdated(bool error)
	{
		Friend friend = SocialManager.Instance.GetFriendByPID( _ownerId );

		// Updates that still lack this owner leave the listener attached for the next one.
		if ( null != friend )
		{
			// once you know this player you may learn their name does not match their chosen city name.
			_descriptionLabel.text = friend.AnonymousName;
			SVEngineNotifications.FriendsDataUpdated -= OnFriendDataUpdated;
			return;
		}
	}

	// release listeners in case this ever gets destroyed out of order.
	private void OnDestroy()
	{
		SVEngineNotifications.FriendsDataUpdated -= OnFriendDataUpdated;
	}
}
