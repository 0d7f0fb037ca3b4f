using System;
using UnityEngine;

/// <summary>
/// Celebrates a new franchise: shows its name and business. Share advertises it to everyone
/// (so other players are offered it at their empty lots) and opens the franchise HQ on it; close
/// just closes.
/// </summary>
public class FranchiseShareDialog : CityUIDialog
{
	[SerializeField] protected UILabel _nameLabel;
	[SerializeField] protected UILabel _businessLabel;
	[SerializeField] protected SVButtonCallDelegate _shareButton;
	[SerializeField] protected SVButtonCallDelegate _closeButton;

	private string _franchiseId;

	/// <summary>The franchise shown; setting it fills the dialog.</summary>
	public string FranchiseId
	{
		get { return _franchiseId; }
		set
		{
			_franchiseId = value;
			Render();
		}
	}

	protected override void DialogAwake()
	{
		base.DialogAwake();
		if (_shareButton != null)
		{
			_shareButton.Clicked += OnShareClicked;
		}
		if (_closeButton != null)
		{
			_closeButton.Clicked += OnCloseClicked;
		}
	}

	protected override void DialogDestroyed()
	{
		base.DialogDestroyed();
		if (_shareButton != null)
		{
			_shareButton.Clicked -= OnShareClicked;
		}
		if (_closeButton != null)
		{
			_closeButton.Clicked -= OnCloseClicked;
		}
	}

	private void Render()
	{
		FranchiseDataModel franchise;
		if (string.IsNullOrEmpty(_franchiseId) || !FranchiseDataManager.Instance.TryGetFranchiseById(_franchiseId, out franchise))
		{
			return;
		}
		if (_nameLabel != null)
		{
			_nameLabel.text = franchise.Name ?? string.Empty;
		}
		if (_businessLabel != null)
		{
			ProtoBusiness business = SVProtoDatabase.GetDataByTypeAndId<ProtoBusiness>(franchise.ProtoId);
			_businessLabel.text = business != null ? business.GetItemName() : string.Empty;
		}
	}

	private void OnShareClicked(object sender, EventArgs e)
	{
		string franchiseId = _franchiseId;
		if (!string.IsNullOrEmpty(franchiseId))
		{
			FranchiseDataManager.Instance.AdvertiseFranchise(franchiseId);
		}
		CloseDialog(false, false);
		FranchiseHelper.OpenFranchiseHQDialog(franchiseId);
	}

	private void OnCloseClicked(object sender, EventArgs e)
	{
		CloseDialog(true, false);
	}
}
