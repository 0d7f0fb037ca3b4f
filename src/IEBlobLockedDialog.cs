/*
 * A one-button notice dialog component about a locked save. Assigning LocReplacements localizes
 * its three labels, and the confirm button closes the dialog. When its own dialog closes, by the
 * button or any other way, the Confirmed action runs.
 */
using UnityEngine;
using System;

public class IEBlobLockedDialog : MonoBehaviour
{
	[SerializeField] protected SVLocLabel titleLabel = null;
	[SerializeField] protected SVLocLabel detailsLabel = null;
	[SerializeField] protected SVLocLabel confirmButtonLabel = null;
	[SerializeField] protected SVButtonCallDelegate confirmButton = null;

	protected string[] locReplacements = null;
	public string[] LocReplacements
	{
		get
		{
			return locReplacements;
		}
		set
		{
			locReplacements = value;
			Localize();
		}
	}
	protected void Localize()
	{
		if (locReplacements == null)
		{
			return;
		}
		if (null != titleLabel)
		{
			titleLabel.LocalizeWithReplacements(locReplacements);
		}
		if (null != detailsLabel)
		{
			detailsLabel.LocalizeWithReplacements(locReplacements);
		}
		if (null != confirmButtonLabel)
		{
			confirmButtonLabel.LocalizeWithReplacements(locReplacements);
		}
	}

	Action confirmed = null;
	public Action Confirmed
	{
		get
		{
			return confirmed;
		}
		set
		{
			confirmed = value;
		}
	}

	SVDialog dialog = null;

	// Use this for initialization
	protected void Start()
	{
		dialog = GetComponent<SVDialog>();
		// This static event is shared by every dialog. The handler compares against its own
		// SVDialog and is detached in OnDestroy.
		SVDialog.DialogClosing += HandleDialogClosing;
		if (null != confirmButton)
		{
			confirmButton.Clicked += HandleConfirmButtonClicked;
		}
	}
	
	protected void OnDestroy()
	{
		dialog = null;
		SVDialog.DialogClosing -= HandleDialogClosing;
	}

	/// <summary>
	/// cancelled is not read, so Confirmed runs however the dialog closed.
	/// </summary>
	void HandleDialogClosing(SVDialog dialog, bool cancelled)
	{
		if (this.dialog != dialog)
		{
			return;	
		}
		
		if ( null != confirmed )
		{
			confirmed ();
		}
	}
	
	void HandleConfirmButtonClicked(object sender, System.EventArgs e)
	{
		this.dialog.CloseDialog(isCancel: false, immediately: true);
	}
}
