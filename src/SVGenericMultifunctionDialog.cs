using System;
using System.Collections.Generic;
using UnityEngine;
using Wellezo.Dravalin.ZLocalization;

/// <summary>
/// A message dialog with any number of buttons, a close button, and a waiting state (buttons
/// hidden, optionally a spinner) for work in progress (opened through the UI entry
/// "GenericMultifunctionDialog"). A button runs its callback, and closes the dialog when
/// DismissOnAnyButton is set. The hardware back button presses the button at
/// HardwareBackButtonIndex, if any.
/// </summary>
public class SVGenericMultifunctionDialog : CityUIDialog, IHardwareBackButtonHandler
{
	public const string DIALOG_PROTO_ID = "GenericMultifunctionDialog";
	private const string LOC_PACKAGE = "Dialogs";

	public UILabel titleLabel;
	public UILabel bodyLabel;
	public GameObject buttonContainer;
	public List<SVButtonCallDelegate> buttons = new List<SVButtonCallDelegate>();
	public SVButtonCallDelegate closeButton;
	public GameObject spinner;

	public bool DismissOnAnyButton = true;
	public int HardwareBackButtonIndex = -1;
	public bool IsAndroidBackConfirmDialog;

	private Action[] _callbacks = new Action[0];
	private string _titleKey;
	private string _bodyKey;
	private string[] _buttonKeys = new string[0];
	private bool _buttonsHooked;

	public bool ShowCloseButton
	{
		get { return closeButton != null && closeButton.gameObject.activeSelf; }
		set
		{
			if (closeButton != null)
			{
				closeButton.gameObject.SetActive(value);
			}
		}
	}

	/// <summary>
	/// Opens the dialog with the texts as given.
	/// </summary>
	public static SVGenericMultifunctionDialog Open(string title, string body, params string[] buttonTexts)
	{
		SVGenericMultifunctionDialog dialog = SVUIManager.Instance.OpenDialogByProtoIdAndGetComponent<SVGenericMultifunctionDialog>(DIALOG_PROTO_ID);
		if (dialog != null)
		{
			dialog.SetTexts(title, body, buttonTexts);
		}
		return dialog;
	}

	/// <summary>
	/// Opens the dialog with the texts of those keys (package "Dialogs").
	/// </summary>
	public static SVGenericMultifunctionDialog OpenLocalized(string titleKey, string bodyKey, params string[] buttonKeys)
	{
		SVGenericMultifunctionDialog dialog = SVUIManager.Instance.OpenDialogByProtoIdAndGetComponent<SVGenericMultifunctionDialog>(DIALOG_PROTO_ID);
		if (dialog != null)
		{
			dialog.SetLocKeys(titleKey, bodyKey, buttonKeys);
		}
		return dialog;
	}

	/// <summary>
	/// Shows the texts of these keys, keeping any replacements set before.
	/// </summary>
	public void SetLocKeys(string titleKey, string bodyKey, params string[] buttonKeys)
	{
		_titleKey = titleKey;
		_bodyKey = bodyKey;
		_buttonKeys = buttonKeys ?? new string[0];
		SetLocReplacements(null);
	}

	/// <summary>
	/// Localizes the current keys again, filling placeholders from replacements.
	/// </summary>
	public void SetLocReplacements(Dictionary<string, object> replacements)
	{
		string[] buttonTexts = new string[_buttonKeys.Length];
		for (int i = 0; i < buttonTexts.Length; i++)
		{
			buttonTexts[i] = ZLoc.T(LOC_PACKAGE, _buttonKeys[i], replacements);
		}
		SetTexts(string.IsNullOrEmpty(_titleKey) ? string.Empty : ZLoc.T(LOC_PACKAGE, _titleKey, replacements),
			string.IsNullOrEmpty(_bodyKey) ? string.Empty : ZLoc.T(LOC_PACKAGE, _bodyKey, replacements),
			buttonTexts);
	}

	private void SetTexts(string title, string body, string[] buttonTexts)
	{
		if (titleLabel != null)
		{
			titleLabel.text = title ?? string.Empty;
		}
		if (bodyLabel != null)
		{
			bodyLabel.text = body ?? string.Empty;
		}
		buttonTexts = buttonTexts ?? new string[0];
		for (int i = 0; i < buttons.Count; i++)
		{
			SVButtonCallDelegate button = buttons[i];
			if (button == null)
			{
				continue;
			}
			bool used = i < buttonTexts.Length;
			button.gameObject.SetActive(used);
			UILabel label = button.GetComponentInChildren<UILabel>(true);
			if (used && label != null)
			{
				label.text = buttonTexts[i];
			}
		}
		HookButtons();
	}

	private void HookButtons()
	{
		if (_buttonsHooked)
		{
			return;
		}
		_buttonsHooked = true;
		for (int i = 0; i < buttons.Count; i++)
		{
			if (buttons[i] != null)
			{
				int index = i;
				buttons[i].Clicked += (sender, e) => PressButton(index);
			}
		}
		if (closeButton != null)
		{
			closeButton.Clicked += (sender, e) => CloseDialog(true);
		}
	}

	/// <summary>
	/// The callback at each index runs when the button at that index is pressed.
	/// </summary>
	public void SetButtonCallbacks(params Action[] callbacks)
	{
		_callbacks = callbacks ?? new Action[0];
	}

	/// <summary>
	/// Runs when the dialog is closed as a cancel (a tap outside, the close button).
	/// </summary>
	public void SetOutOfBoundsCallback(Action callback)
	{
		CancelDelegate = callback;
	}

	public void SwitchToWaiting()
	{
		SetWaiting(true, true);
	}

	public void SwitchToWaitingWithoutSpinner()
	{
		SetWaiting(true, false);
	}

	public void SwitchToReady()
	{
		SetWaiting(false, false);
	}

	private void SetWaiting(bool waiting, bool showSpinner)
	{
		if (buttonContainer != null)
		{
			buttonContainer.SetActive(!waiting);
		}
		else
		{
			foreach (SVButtonCallDelegate button in buttons)
			{
				if (button != null)
				{
					button.enabled = !waiting;
				}
			}
		}
		if (spinner != null)
		{
			spinner.SetActive(waiting && showSpinner);
		}
	}

	public void Close()
	{
		CloseDialog(false);
	}

	private void PressButton(int index)
	{
		if (IsClosing)
		{
			return;
		}
		Action callback = index < _callbacks.Length ? _callbacks[index] : null;
		if (DismissOnAnyButton)
		{
			CloseDialog(false);
		}
		if (callback != null)
		{
			callback();
		}
	}

	public void OnHardwareBackButtonPressed(ref BackButtonFlags flags)
	{
		if (HardwareBackButtonIndex >= 0 && HardwareBackButtonIndex < buttons.Count)
		{
			flags.CloseDialogInEngine = false;
			PressButton(HardwareBackButtonIndex);
		}
	}
}
