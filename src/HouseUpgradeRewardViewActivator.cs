/*
 * When the core dialog opens on this object, fills its default upgrade rewards view from the
 * object's building data and shows it. Both components are looked up in Start.
 */
using UnityEngine;

public class HouseUpgradeRewardViewActivator : MonoBehaviour
{
	private SVDataScript _dataScript;
	private CoreDialogController _coreDialogController;

	private void Start()
	{
		_dataScript = this.gameObject.GetComponent<SVDataScript>();
		_coreDialogController = this.gameObject.GetComponent<CoreDialogController>();

        _coreDialogController.CoreDialogOpened += OnUpgradeDialogOpened;
	}

	private void OnDestroy()
	{
		// OnDestroy can run on an object whose Start never ran, which leaves the controller unset.
		if (_coreDialogController != null)
		{
			_coreDialogController.CoreDialogOpened -= OnUpgradeDialogOpened;
		}
	}

	private void OnUpgradeDialogOpened (CoreDialogController source, BaseCoreDialog coreDialog)
	{
		// The as cast gives null when Data is not a ProtoBuilding.
		coreDialog.UpgradeDefaultRewardsView.InitWithData(_dataScript.Data as ProtoBuilding);
		coreDialog.UpgradeDefaultRewardsView.SetViewVisible(true);
	}
}
