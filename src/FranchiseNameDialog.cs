/*
 * Sets up a franchise purchase. Setting EntityId resolves the business proto id through
 * FranchiseHelper and renders the business name and its first cost. Confirm trims the typed name
 * and, unless a purchase is in flight, passes proto id, entity id and name to
 * FranchiseHelper.PurchaseFranchise. Its success callback closes the dialog and opens the share
 * dialog for the franchise id built from the player and entity; either callback clears the busy
 * flag.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Names and buys the franchise of a business entity: shows the business and the price; confirm
/// with a name pays and founds the franchise (or offers the missing resources first), then
/// shows the franchise's share dialog.
/// </summary>
public class FranchiseNameDialog : CityUIDialog
{
	[SerializeField] protected UIInput _nameInput;
	[SerializeField] protected UILabel _businessLabel;
	[SerializeField] protected GenericCostDisplay _costDisplay;
	[SerializeField] protected SVButtonCallDelegate _confirmButton;
	[SerializeField] protected SVButtonCallDelegate _closeButton;
	/// <summary>
	/// Applied as the input's character limit in DialogAwake; zero or below leaves the limit as it
	/// was.
	/// </summary>
	[SerializeField] protected int _maxNameLength = 24;

	private string _entityId;
	private string _protoId;
	private bool _busy;

	/// <summary>The business entity to franchise; setting it fills the dialog.</summary>
	public string EntityId
	{
		get { return _entityId; }
		set
		{
			_entityId = value;
			// Only the out proto id is used here; an empty one makes Render show a blank name and
			// hide the cost.
			FranchiseHelper.IsEntityIdValidToFranchise(_entityId, out _protoId);
			Render();
		}
	}

	protected override void DialogAwake()
	{
		base.DialogAwake();
		HookButtons(true);
		if (_nameInput != null && _maxNameLength > 0)
		{
			_nameInput.characterLimit = _maxNameLength;
		}
	}

	protected override void DialogDestroyed()
	{
		base.DialogDestroyed();
		HookButtons(false);
	}

	private void HookButtons(bool hook)
	{
		SVButtonCallDelegate.Hook(_confirmButton, OnConfirmClicked, hook);
		SVButtonCallDelegate.Hook(_closeButton, OnCloseClicked, hook);
	}

	private void Render()
	{
		ProtoBusiness business = string.IsNullOrEmpty(_protoId) ? null : SVProtoDatabase.GetDataByTypeAndId<ProtoBusiness>(_protoId);
		if (_businessLabel != null)
		{
			_businessLabel.text = business != null ? business.GetItemName() : string.Empty;
		}
		ProtoItemAmount[] costs = string.IsNullOrEmpty(_protoId) ? null : FranchiseHelper.GetPurchaseCostForFranchise(_protoId);
		if (_costDisplay != null)
		{
			// Only the first cost entry is shown; the display is hidden when there is none.
			bool hasCost = costs != null && costs.Length > 0 && costs[0] != null;
			_costDisplay.gameObject.SetActive(hasCost);
			if (hasCost)
			{
				_costDisplay.InitWithCost(costs[0], true, false, false);
			}
		}
	}

	private void OnCloseClicked(object sender, EventArgs e)
	{
		CloseDialog(true, false);
	}

	private void OnConfirmClicked(object sender, EventArgs e)
	{
		string franchiseName = _nameInput != null ? (_nameInput.value ?? string.Empty).Trim() : string.Empty;
		if (_busy || franchiseName.Length == 0 || string.IsNullOrEmpty(_protoId))
		{
			return;
		}
		_busy = true;
		// Copied so the callback builds the franchise id from the entity that was bought even if
		// EntityId changes meanwhile.
		string entityId = _entityId;
		FranchiseHelper.PurchaseFranchise(_protoId, entityId, franchiseName, delegate(int hcSpent, List<ProtoItemAmount> missingItems)
		{
			_busy = false;
			string franchiseId = FranchiseHelper.GenerateFranchiseId(SVGameManager.PlayerIDString, entityId);
			// The dialog may be destroyed before the callback; Unity's null check skips closing
			// then, but the share dialog still opens.
			if (this != null)
			{
				CloseDialog(false, false);
			}
			FranchiseHelper.OpenFranchiseShareDialog(franchiseId, true);
		}, delegate
		{
			_busy = false;
		});
	}
}
