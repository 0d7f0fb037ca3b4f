using UnityEngine;
using Wellezo.Dravalin.ZLocalization;

/// <summary>
/// An achievement building has no action bar: a tap opens its core dialog instead, showing its
/// name and description. It comes last among the building's touch behaviours, so it only gets
/// taps the others left.
/// </summary>
public class AchievementBuilding : SVTouchBehavior
{
	private CoreDialogController _coreDialogController;
	private SVDataScript _dataScript;

	void Start()
	{
		_dataScript = GetComponent<SVDataScript>();
		_coreDialogController = GetComponent<CoreDialogController>();
		if (_coreDialogController != null)
		{
			_coreDialogController.CoreDialogOpened += OnCoreDialogOpened;
		}
	}

	void OnDestroy()
	{
		if (_coreDialogController != null)
		{
			_coreDialogController.CoreDialogOpened -= OnCoreDialogOpened;
		}
	}

	public override bool OnTouch(SVGestureEvent gesture)
	{
		if (!(gesture is SVTapEvent) || _coreDialogController == null)
		{
			return false;
		}
		_coreDialogController.OpenCoreDialog();
		return true;
	}

	private void OnCoreDialogOpened(CoreDialogController source, BaseCoreDialog coreDialog)
	{
		ProtoBuilding data = _dataScript != null ? _dataScript.Data as ProtoBuilding : null;
		if (data == null)
		{
			return;
		}
		coreDialog.TitleView.InitWithBuildingData(data);
		coreDialog.CoreDescriptionView.InitWithDescriptionAndIcon(ZLoc.T("BuildingDetails", data.detailsKey));
	}
}
