/*
 * When the core dialog opens on this object, fills its production upgrade rewards view with the
 * object's upgradeable data and shows it. The controller and the data are both fetched in Awake.
 */
using UnityEngine;

public class ProductionUpgradeRewardViewActivator : MonoBehaviour
{
	private IProtoUpgradeable _upgradeableData;
	private CoreDialogController _coreDialogController;

	private void Awake()
	{
		_coreDialogController = this.gameObject.GetComponent<CoreDialogController>();
		_coreDialogController.CoreDialogOpened += OnUpgradeDialogOpened;

		SVDataScript dataScript = this.gameObject.GetComponent<SVDataScript>();
		// Data is read once here, so the handler keeps using this reference; the as cast gives
		// null for other data types.
		_upgradeableData = dataScript.Data as IProtoUpgradeable;
	}

	private void OnDestroy()
	{
		_coreDialogController.CoreDialogOpened -= OnUpgradeDialogOpened;
	}

	private void OnUpgradeDialogOpened (CoreDialogController source, BaseCoreDialog coreDialog)
	{
		coreDialog.UpgradeProductionRewardsView.InitWithUpgradeData(_upgradeableData);
		coreDialog.UpgradeProductionRewardsView.SetViewVisible(true);
	}
}
