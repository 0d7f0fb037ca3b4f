/*
 * Detects whether the localized patch notes body has changed since it was last shown. Opening the
 * dialog stores the text's content hash in a flag, and the expression check compares the current
 * hash with that flag.
 */
using System.Collections.Generic;
using UnityEngine;
using Wellezo.Core.Util;
using Wellezo.Dravalin.ZLocalization;
using ZUI;

public class PatchNotesDialog : CityUIDialog
{
	public const string kFlagName_Hash = "PatchNotes.Hash";

	public static ProtoExpression.Variant HasTextBeenUpdatedSinceLastView(ProtoExpressionEvalContext evalContext, List<ProtoExpression.Variant> args)
	{
		if (evalContext.IsEditor || SVInventoryManager.Instance == null)
		{
			return false;
		}
		string patchNotesText = PatchNotesDialog.GetPatchNotesText();
		if (string.IsNullOrEmpty(patchNotesText))
		{
			return false;
		}
		int contentHashCode = patchNotesText.GetContentHashCode();
		// True once the current hash differs from the hash stored by the last DialogStart.
		return FlagsHelper.GetFlag("PatchNotes.Hash") != contentHashCode;
	}

	public static string GetPatchNotesText()
	{
		return ZLoc.T("PatchNotes", "Body", null);
	}

	protected override void DialogStart()
	{
		base.DialogStart();
		int contentHashCode = PatchNotesDialog.GetPatchNotesText().GetContentHashCode();
		FlagsHelper.SetFlag("PatchNotes.Hash", contentHashCode);
	}
}
