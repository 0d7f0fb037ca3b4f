using System;
using System.Collections.Generic;
using UnityEngine;
using Wellezo.Dravalin.ZLocalization;

/// <summary>
/// A plain message dialog: a title, a text and one or more buttons (opened through the UI entry
/// "GenericDialog"). A button runs its callback and closes the dialog; closing it any other way
/// (a tap outside) runs the cancel callback.
/// </summary>
public class SVGenericDialog : CityUIDialog
{
	public const string DIALOG_PROTO_ID = "GenericDialog";
	private const string LOC_PACKAGE = "Dialogs";

	public UILabel titleLabel;
	public UILabel bodyLabel;
	public List<SVButtonCallDelegate> buttons = new List<SVButtonCallDelegate>();

	private Action[] _callbacks = new Action[0];

	public static SVGenericDialog Open(string title, string body, string buttonText, Action onButton = null, Action onCancel = null)
	{
		SVGenericDialog dialog = SVUIManager.Instance.OpenDialogByProtoIdAndGetComponent<SVGenericDialog>(DIALOG_PROTO_ID);
		if (dialog != null)
		{
			dialog.Setup(title, body, new[] { buttonText }, new[] { onButton }, onCancel);
		}
		return dialog;
	}

	public static SVGenericDialog OpenLocalized(string titleKey, string bodyKey, string buttonKey, Action onButton = null, Action onCancel = null)
	{
		return Open(ZLoc.T(LOC_PACKAGE, titleKey), ZLoc.T(LOC_PACKAGE, bodyKey), ZLoc.T(LOC_PACKAGE, buttonKey), onButton, onCancel);
	}

	/// <summary>
	/// One button per key, each with the callback at the same index; replacements fill the title
	/// and text placeholders.
	/// </summary>
	public static SVGenericDialog OpenLocalizedWithReplacements(string titleKey, string bodyKey, string[] buttonKeys, Dictionary<string, object> replacements, Action[] callbacks, Action onCancel)
	{
		SVGenericDialog dialog = SVUIManager.Instance.OpenDialogByProtoIdAndGetComponent<SVGenericDialog>(DIALOG_PROTO_ID);
		if (dialog != null)
		{
			string[] buttonTexts = new string[buttonKeys != null ? buttonKeys.Length : 0];
			for (int i = 0; i < buttonTexts.Length; i++)
			{
				buttonTexts[i] = ZLoc.T(LOC_PACKAGE, buttonKeys[i], replacements);
			}
			dialog.Setup(ZLoc.T(LOC_PACKAGE, titleKey, replacements), ZLoc.T(LOC_PACKAGE, bodyKey, replacements), buttonTexts, callbacks, onCancel);
		}
		return dialog;
	}

	private void Setup(string title, string body, string[] buttonTexts, Action[] callbacks, Action onCancel)
	{
		if (titleLabel != null)
		{
			titleLabel.text = title;
		}
		if (bodyLabel != null)
		{
			bodyLabel.text = body;
		}
		_callbacks = callbacks ?? new Action[0];
		CancelDelegate = onCancel;
		for (int i = 0; i < buttons.Count; i++)
		{
			SVButtonCallDelegate button = buttons[i];
			if (button == null)
			{
				continue;
			}
			bool used = i < buttonTexts.Length;
			button.gameObject.SetActive(used);
			if (!used)
			{
				continue;
			}
			UILabel label = button.GetComponentInChildren<UILabel>(true);
			if (label != null)
			{
				label.text = buttonTexts[i];
			}
			int index = i;
			button.Clicked += (sender, e) => OnButton(index);
		}
	}

	private void OnButton(int index)
	{
		if (IsClosing)
		{
			return;
		}
		Action callback = index < _callbacks.Length ? _callbacks[index] : null;
		CloseDialog(false);
		if (callback != null)
		{
			callback();
		}
	}
}
