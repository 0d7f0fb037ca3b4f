using UnityEngine;

/// <summary>
/// A toast saying which items the player lacks. Tapping it opens the out-of-resources dialog with
/// the same offer and callbacks; letting it go away (or dismissing it) counts as a cancel.
/// </summary>
public class OutOfResourcesToast : SVToaster
{
	private ProtoItemAmount[] _requirements;
	private OORSuccessHandler _onPurchased;
	private OORCancelHandler _onReset;
	private OORCancelHandler _onCancel;
	private string _statClass;
	private string _statFamily;
	private string _statGenus;
	private bool _opened;

	public void Init(ProtoItemAmount[] requirements, OORSuccessHandler onPurchased, OORCancelHandler onReset, OORCancelHandler onCancel, string statClass, string statFamily, string statGenus)
	{
		_requirements = requirements;
		_onPurchased = onPurchased;
		_onReset = onReset;
		_onCancel = onCancel;
		_statClass = statClass;
		_statFamily = statFamily;
		_statGenus = statGenus;
		if (descriptionLabel != null)
		{
			descriptionLabel.text = OutOfResourcesDialog.DescribeItems(requirements ?? new ProtoItemAmount[0]);
		}
	}

	private void OnClick()
	{
		if (_opened || SVUIManager.Instance == null)
		{
			return;
		}
		_opened = true;
		OutOfResourcesDialog dialog = SVUIManager.Instance.OpenDialogByProtoIdAndGetComponent<OutOfResourcesDialog>("OutOfResourcesDialog");
		if (dialog != null)
		{
			dialog.Init(_requirements, false, _onPurchased, _onReset, _onCancel, _statClass, _statFamily, _statGenus);
		}
		Dismiss();
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		if (!_opened && _onCancel != null)
		{
			_onCancel();
		}
	}
}
