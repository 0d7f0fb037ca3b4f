using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Asks the player to confirm spending premium currency: title, text and button come from the
/// localizer's keys (with the amount as "amount"). Confirm closes the dialog and then runs the
/// confirm action; closing it any other way runs the cancel handler.
/// </summary>
public class HCConfirmDialog : CityUIDialog
{
	[SerializeField] protected UILabel _titleLabel;
	[SerializeField] protected UILabel _descriptionLabel;
	[SerializeField] protected UILabel _buttonLabel;
	[SerializeField] protected UILabel _amountLabel;
	[SerializeField] protected SVButtonCallDelegate _confirmButton;
	[SerializeField] protected SVButtonCallDelegate _closeButton;

	private Action _onConfirm;
	private HCRemoveCancelHandler _onCancel;
	private bool _answered;

	public void Init(int amount, HardCurrencyHelper.HCConfirmDialogLocalizer localizer, Action onConfirm, HCRemoveCancelHandler onCancel)
	{
		_onConfirm = onConfirm;
		_onCancel = onCancel;
		_answered = false;
		if (localizer == null)
		{
			localizer = HardCurrencyHelper.DefaultLocalizer;
		}
		Dictionary<string, object> replacements = new Dictionary<string, object>();
		replacements["amount"] = amount;
		if (_titleLabel != null)
		{
			_titleLabel.text = LocHelper.TDialog(localizer.titleKey, replacements);
		}
		if (_descriptionLabel != null)
		{
			_descriptionLabel.text = LocHelper.TDialog(localizer.descripKey, replacements);
		}
		if (_buttonLabel != null)
		{
			_buttonLabel.text = LocHelper.TDialog(localizer.buttonKey, replacements);
		}
		if (_amountLabel != null)
		{
			_amountLabel.text = amount.ToString();
		}
	}

	protected override void DialogAwake()
	{
		base.DialogAwake();
		HookButtons(true);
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

	private void OnConfirmClicked(object sender, EventArgs e)
	{
		if (_answered)
		{
			return;
		}
		_answered = true;
		CloseDialog(false, false);
		if (_onConfirm != null)
		{
			_onConfirm();
		}
	}

	private void OnCloseClicked(object sender, EventArgs e)
	{
		CloseDialog(true, false);
	}

	/// <summary>Sent by SVDialog when closing starts.</summary>
	private void OnDialogClosing()
	{
		if (_answered)
		{
			return;
		}
		_answered = true;
		if (_onCancel != null)
		{
			_onCancel();
		}
	}
}
