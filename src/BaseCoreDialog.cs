using UnityEngine;

/// <summary>
/// The core dialog (a building's upgrade, unlock or info dialog): a set of views that the
/// components of the building fill in when CoreDialogController opens it. Views a dialog does
/// not have are null.
/// </summary>
public class BaseCoreDialog : CityUIDialog
{
	public CoreDialogTitleView TitleView;
	public CoreDialogDescriptionView CoreDescriptionView;
	public CoreDialogPrereqView CorePreReqView;
	public CoreDialogCostView CoreCostView;
	public CoreDialogBuildingVisualView CoreDialogBuildingVisualView;
	public CoreDialogUpgradeRewardsView UpgradeDefaultRewardsView;
	public CoreDialogUpgradeRewardsView UpgradeProductionRewardsView;
	public CoreDialogView CoreBuildingDetailsView;
	public CoreDialogFranchiseeInfoView CoreFranchiseeView;
	public CoreDialogFranchisorInfoView CoreFranchisorView;
}
