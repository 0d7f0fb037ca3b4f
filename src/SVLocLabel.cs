using System.Collections.Generic;
using UnityEngine;
using Wellezo.Dravalin.ZLocalization;

/// <summary>
/// Fills the UILabel on its object with the localized text of package/key: on Start (unless a call
/// below has already filled it) and whenever one of the Localize calls comes, which may also change
/// the key and fill "{name}" placeholders.
/// </summary>
public class SVLocLabel : MonoBehaviour
{
	public string package = "Dialogs";
	public string key;

	private bool _localized;

	/// <summary>
	/// The UILabel this fills, or null.
	/// </summary>
	public UILabel Label
	{
		get { return GetComponent<UILabel>(); }
	}

	private void Start()
	{
		if (!_localized && !string.IsNullOrEmpty(key))
		{
			SetText(ZLoc.T(package, key));
		}
	}

	/// <summary>
	/// Shows this label's key with replacements given as alternating name, value pairs.
	/// </summary>
	public void LocalizeWithReplacements(params object[] replacementPairs)
	{
		SetText(ZLoc.T2(package, key, replacementPairs));
	}

	/// <summary>
	/// Shows this label's key with replacements by name.
	/// </summary>
	public void LocalizeWithReplacements(Dictionary<string, object> replacements)
	{
		SetText(ZLoc.T(package, key, replacements));
	}

	/// <summary>
	/// Switches the label to package/key and shows it, with replacements as alternating name,
	/// value pairs.
	/// </summary>
	public void Localize(string newPackage, string newKey, params object[] replacementPairs)
	{
		package = newPackage;
		key = newKey;
		SetText(ZLoc.T2(package, key, replacementPairs));
	}

	private void SetText(string text)
	{
		_localized = true;
		UILabel label = Label;
		if (label != null)
		{
			label.text = text;
		}
	}
}
