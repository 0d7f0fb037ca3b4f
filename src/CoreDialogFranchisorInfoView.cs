/*
 * Fills the franchisor panel of a core dialog from a franchise member. It looks up the franchise
 * in FranchiseDataManager and writes the location count and lifetime earnings into two localized
 * labels. It falls back to a loading text when the data is not ready or the lookup fails. It then
 * shows this panel and deactivates the building-details and franchisee panels, so a later
 * SetViewVisible(true) on those two leaves them hidden until they are reactivated.
 */
using Wellezo.CoreModel;
using System.Collections.Generic;
using System;
using UnityEngine;
using Wellezo.Dravalin;

public class CoreDialogFranchisorInfoView : CoreDialogView
{

	[SerializeField]
	protected SVLocLabel _locationsLabel;

	[SerializeField]
	protected SVLocLabel _earningsLabel;

	public void InitWithFranchiseData( FranchiseMember member, BaseCoreDialog dialog)
	{
		if ( false == FranchiseDataManager.Instance.DataReady )
		{
			// not ready
			_locationsLabel.Localize( "Dialogs", "CoreDialog_FranchisorInfo_Loading" );
			_earningsLabel.Localize( "Dialogs", "CoreDialog_FranchisorInfo_Loading" );
		}
		else
		{
			String franchiseId = member.FranchiseId;

			FranchiseDataModel franchiseModel;

			if ( FranchiseDataManager.Instance.TryGetFranchiseById( franchiseId, out franchiseModel ) )
			{
				int totalLocations = franchiseModel.Members.Count;
				// Pending members count toward the total but not toward the owned figure: 5
				// members with 2 pending display 3 of 5.
				int ownedLocations = totalLocations - franchiseModel.GetNumPendingMembers();

				Dictionary<string, object> localizationReplacementContext = new Dictionary<string, object>()
				{
					{"haveOwners", ownedLocations.ToString()},
					{"totalOwned", totalLocations.ToString()},
				};

				_locationsLabel.LocalizeWithReplacements( localizationReplacementContext );

				localizationReplacementContext = new Dictionary<string, object>()
				{
					{"earnings", franchiseModel.FormattedLifetimeEarnings},
				};

				_earningsLabel.LocalizeWithReplacements( localizationReplacementContext );
			}
			else
			{
				Debug.LogError( "Failed to get data for franchise! franchiseId " + franchiseId + " !" );
				_locationsLabel.Localize( "Dialogs", "CoreDialog_FranchisorInfo_Loading" );
				_earningsLabel.Localize( "Dialogs", "CoreDialog_FranchisorInfo_Loading" );
			}
		}

		dialog.CoreFranchisorView.SetViewVisible( true );
		dialog.CoreBuildingDetailsView.SetViewActive( false );
		dialog.CoreFranchiseeView.SetViewActive( false );
	}
}
