/*
 * Sets a UILabel's text by localizing a package and key, once at Start and again whenever
 * CustomizeFromData supplies a new pair. If the package or key is empty, the label is blanked.
 */
using UnityEngine;

public class SVDialogLabelCustomizer : SVDialogComponentCustomizer<SVCustomizableComponentLocData>
{
	[SerializeField] protected string _locKey;
	[SerializeField] protected UILabel _labelReference;

	//package name is required for localization
	[SerializeField] protected string _locPackageName = "Dialogs";

	public void Start()
	{
		RefreshText();
	}

	public void RefreshText()
	{
		if (!string.IsNullOrEmpty(_locPackageName) && !string.IsNullOrEmpty(_locKey) && _labelReference != null)
		{
			_labelReference.text = Wellezo.Dravalin.ZLocalization.ZLoc.T(_locPackageName, _locKey, null);
		}
		else if (_labelReference != null)
		{
			_labelReference.text = string.Empty;
		}
	}

	public override void CustomizeFromData(SVCustomizableComponentLocData data)
	{
		if (data != null && _labelReference != null)
		{
			_locPackageName = data.labelPackage;
			// Null values in the data are accepted and make RefreshText blank the label.
			_locKey = data.labelKey;

			RefreshText();
		}
	}
}

[System.Serializable]
public class SVCustomizableComponentLocData : SVCustomizableComponentData
{
	public string labelPackage;
	public string labelKey;
	public string LocalizedText { get; set; }

	public SVCustomizableComponentLocData() : base()
	{
		this.labelPackage = null;
		this.labelKey = null;
		this.LocalizedText = null;
	}

	public SVCustomizableComponentLocData(SVCustomizableComponentLocData source) : base(source)
	{
		if (source != null)
		{
			// The copy constructor turns empty strings into null, so copies never hold empty
			// strings. A null source leaves all three values null.
			this.labelKey = !string.IsNullOrEmpty(source.labelKey) ? source.labelKey : null;
			this.labelPackage = !string.IsNullOrEmpty(source.labelPackage) ? source.labelPackage : null;
			this.LocalizedText = !string.IsNullOrEmpty(source.LocalizedText) ? source.LocalizedText : null;
		}
	}
}
