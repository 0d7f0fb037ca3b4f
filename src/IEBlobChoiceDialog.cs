/*
 * A two-button dialog component that lets the user pick the local or the remote save. Assigning
 * LocReplacements localizes its labels. Each button records a choice and closes the dialog, and
 * the static closing event then passes that choice to Choose. Start wires the button handlers and
 * finds the SVDialog, so the buttons have no effect until it has run.
 */
using UnityEngine;
using System;

public class IEBlobChoiceDialog : MonoBehaviour
{
	[SerializeField] protected SVLocLabel titleLabel = null;
	[SerializeField] protected SVLocLabel helpTextLabel = null;
	[SerializeField] protected SVButtonCallDelegate localButton = null;
	[SerializeField] protected SVLocLabel localDetailsLabel = null;
	[SerializeField] protected SVButtonCallDelegate remoteButton = null;
	[SerializeField] protected SVLocLabel remoteDetailsLabel = null;
	[SerializeField] protected SVLocLabel helpButtonLabel = null;

	string[] locReplacements = null;
	/// <summary>
	/// The setter re-localizes every assigned label. A null value is stored but leaves the labels
	/// as they are.
	/// </summary>
	public string[] LocReplacements
	{
		get
		{
			return this.locReplacements;
		}
		set
		{
			this.locReplacements = value;
			this.Localize();
		}
	}
	/// <summary>
	/// Each label gets the whole replacement array and uses the keys it needs. Labels left
	/// unassigned in the inspector are skipped.
	/// </summary>
	private void Localize()
	{
		if ( this.locReplacements == null )
		{
			return;
		}

		if ( null != this.titleLabel )
		{
			this.titleLabel.LocalizeWithReplacements( this.locReplacements );
		}

		if ( null != this.helpTextLabel )
		{
			this.helpTextLabel.LocalizeWithReplacements( this.locReplacements );
		}

		if ( null != this.localDetailsLabel )
		{
			this.localDetailsLabel.LocalizeWithReplacements( this.locReplacements );
		}

		if ( null != this.remoteDetailsLabel )
		{
			this.remoteDetailsLabel.LocalizeWithReplacements( this.locReplacements );
		}

		if ( null != this.helpButtonLabel )
		{
			this.helpButtonLabel.LocalizeWithReplacements( this.locReplacements );	
		}
	}

	/// <summary>
	/// Stays None unless a button is pressed. A close by any other route therefore reports None,
	/// which CityLoginState turns into a null player id.
	/// </summary>
	CityLoginState.BlobChoice userChoice = CityLoginState.BlobChoice.None;
	protected Action<CityLoginState.BlobChoice> choose = null;
	public Action<CityLoginState.BlobChoice> Choose
	{
		get
		{
			return this.choose;
		}
		set
		{
			this.choose = value;
		}
	}

	SVDialog dialog = null;
	
	// Use this for initialization
	protected void Start()
	{
		this.dialog = this.GetComponent<SVDialog>();
		// The closing event is static and shared by every dialog, so the handler filters on its
		// own SVDialog; OnDestroy detaches it.
		SVDialog.DialogClosing += HandleDialogClosing;
		if (null != this.localButton)
		{
			this.localButton.Clicked += this.OnLocalButtonClicked;
		}

		if ( null != this.remoteButton )
		{
			this.remoteButton.Clicked += this.OnRemoteButtonClicked;
		}
	}
	
	protected virtual void OnLocalButtonClicked(object sender, EventArgs e)
	{
		this.userChoice = CityLoginState.BlobChoice.Local;
		// The choice is stored before the close, so HandleDialogClosing reads the new value.
		this.dialog.CloseDialog(isCancel: false, immediately: true);
	}
	
	protected virtual void OnRemoteButtonClicked(object sender, EventArgs e)
	{
		this.userChoice = CityLoginState.BlobChoice.Remote;
		this.dialog.CloseDialog(isCancel: false, immediately: true);
	}

	protected void OnDestroy()
	{
		this.dialog = null;
		SVDialog.DialogClosing -= HandleDialogClosing;
	}

	/// <summary>
	/// Called for any dialog that closes. Only this component's own dialog forwards the choice, and
	/// it does so whether or not the close was cancelled.
	/// </summary>
	void HandleDialogClosing(SVDialog dialog, bool cancelled)
	{
		if ( this.dialog == dialog )
		{
			if ( null != this.choose )
			{
				this.choose( this.userChoice );
			}
		}	
	}
}
