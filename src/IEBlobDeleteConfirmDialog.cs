/*
 * A dialog component that confirms deleting a save by making the user type a keyword. The confirm
 * and cancel buttons each set a flag and close the dialog. On close, the typed text is checked and
 * exactly one of Confirmed or Cancelled runs. Start wires the buttons and finds the SVDialog, so
 * it must run before they work.
 */
using UnityEngine;
using System;

public class IEBlobDeleteConfirmDialog : MonoBehaviour
{
	[SerializeField] protected SVLocLabel titleLabel = null;
	[SerializeField] protected SVLocLabel detailsLabel = null;
	[SerializeField] protected UIInput deleteConfirmInput = null;
	[SerializeField] protected SVButtonCallDelegate confirmButton = null;
	[SerializeField] protected SVLocLabel confirmButtonLabel = null;
	[SerializeField] protected SVButtonCallDelegate cancelButton = null;
	[SerializeField] protected SVLocLabel cancelButtonLabel = null;

	/// <summary>
	/// Shown in the dialog text through LocReplacements and compared with the input after the input
	/// is upper-cased.
	/// </summary>
	public static readonly string kDeleteKeyword = "DELETE";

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
	void Localize()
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
		if ( null != cancelButtonLabel )
		{
			cancelButtonLabel.LocalizeWithReplacements( locReplacements );	
		}	
	}

	/// <summary>
	/// Only the buttons set this. If the dialog closes any other way it stays false, and the close
	/// counts as a cancel.
	/// </summary>
	protected bool userConfirmed = false;
	protected Action confirm = null;
	public Action Confirmed
	{
		get
		{
			return confirm;
		}
		set
		{
			confirm = value;
		}
	}
	protected Action cancel = null;
	public Action Cancelled
	{
		get
		{
			return cancel;
		}
		set
		{
			cancel = value;
		}
	}
	
	SVDialog dialog = null;

	// Use this for initialization
	protected void Start()
	{
		dialog = GetComponent<SVDialog>();
		SVDialog.DialogClosing += HandleDialogClosing;
		if (null != confirmButton)
		{
			confirmButton.Clicked += OnConfirmButtonClicked;
		}

		if ( null != cancelButton )
		{
			cancelButton.Clicked += this.OnCancelButtonClicked;
		}
	}
	
	protected virtual void OnConfirmButtonClicked(object sender, EventArgs e)
	{
		this.userConfirmed = true;
		dialog.CloseDialog(isCancel: false, immediately: true);
	}
	
	protected virtual void OnCancelButtonClicked(object sender, EventArgs e)
	{
		this.userConfirmed = false;
		dialog.CloseDialog(isCancel: false, immediately: true);
	}

	protected void OnDestroy()
	{
		dialog = null;
		SVDialog.DialogClosing -= HandleDialogClosing;
	}

	/// <summary>
	/// Ignores closes of other dialogs. For its own close, confirm runs only if the typed keyword
	/// passes; otherwise cancel runs, even after the confirm button was pressed.
	/// </summary>
	void HandleDialogClosing(SVDialog dialog, bool cancelled)
	{
		if (this.dialog != dialog)
		{
			return;	
		}
		
		if(GetUserConfirmationFromCurrentInput())
		{
			if ( null != confirm )
			{
				confirm();
			}
		}
		else
		{
			if ( null != cancel )
			{
				cancel();
			}	
		}
		
	}
	
	/// <summary>
	/// True only when the confirm button was pressed, the input field exists, and its text
	/// upper-cased equals the keyword under ordinal comparison. For example, "delete" becomes
	/// "DELETE" and passes, " DELETE" fails because nothing is trimmed, and empty input fails.
	/// </summary>
	public bool GetUserConfirmationFromCurrentInput ()
	{
		if( !userConfirmed || null == this.deleteConfirmInput )
		{
			return false;	
		}
		string val = deleteConfirmInput.value;
		if( string.IsNullOrEmpty( val ) )
		{
			return false;
		}
		return kDeleteKeyword.Equals ( val.ToUpper (), StringComparison.Ordinal );
	}
}
