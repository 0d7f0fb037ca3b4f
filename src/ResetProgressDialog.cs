/*
 * Runs the reset-progress confirmation. The player must type the localized reset word, and the
 * button is enabled only while the input matches that word or the literal LOCALIDRESET. A match on
 * the word sets a flag that Update acts on: it leaves any guild, clears the user blob and reloads.
 * LOCALIDRESET instead leaves the guild and deletes the login session. Both paths queue steps on
 * an SVAsyncChain, each step calling chain.Next() when its callback returns. buttonPressed blocks
 * repeat clicks unless a session delete fails.
 */
using UnityEngine;
using Wellezo.Dravalin;
using Wellezo.Dravalin.Api;
using Wellezo.Dravalin.Services.Social;
using Wellezo.Dravalin.ZLocalization;
using Wellezo.Dravalin.Services.Authentication;
using Wellezo.ZoopLib;
using Wellezo.Dravalin.Services.ClientProperty;
using System.Collections.Generic;
using ZMachine;
using Wellezo.Core.UnityUtil;
using Wellezo.Core.Net;

public class ResetProgressDialog : MonoBehaviour
{
	#region Inspector Properties

	public UILabel TitleLabel;
	public UILabel Desc1Label;
	public UILabel Desc2Label;
	public UILabel Desc3Label;
	public UILabel OkLabel;
	public UIInput Input;
	public SVButtonCallDelegate Button;
	public UIButton UIButton;

	#endregion // Inspector Properties

	#region Member Variables

	private string NormalColor
	{
		get { return (string)SVProtoDatabase.GetSetting("ResetProgressNormalColor"); }
	}

	private string BoldColor
	{
		get { return (string)SVProtoDatabase.GetSetting("ResetProgressBoldColor"); }
	}

	/// <summary>
	/// Set on the first accepted click so later clicks are ignored; only a failed session delete
	/// clears it.
	/// </summary>
	private bool buttonPressed = false;
	/// <summary>
	/// Tells Update to start the blob reset on its next frame.
	/// </summary>
	private bool resetRequested = false;
	/// <summary>
	/// Holds the localized reset word the input must match exactly.
	/// </summary>
	private string test;
	private INetStatus netStatus = null;

	#endregion // Member Variables

	void Awake()
	{
		// Network status is fetched once here and checked on each click.
		netStatus = Locator<INetLocator>.Instance.NetStatus;
	}

	/// <summary>
	/// Start()
	/// </summary>
	void Start()
	{
		string color1 = "normal";
		string color2 = "bold";
		test = ZLoc.T2("Dialogs", "ResetProgress_Reset");
		string ok = ZLoc.T2("Dialogs", "ResetProgress_OK");
		var parameters = new Dictionary<string, object>();
		// The color names and the reset and OK words are passed as parameters into all four
		// localized texts.
		parameters["color1"] = color1;
		parameters["color2"] = color2;
		parameters["reset"] = test;
		parameters["ok"] = ok;
		string title = ZLoc.T("Dialogs", "ResetProgress_Title", parameters);
		string desc1 = ZLoc.T("Dialogs", "ResetProgress_Desc1", parameters);
		string desc2 = ZLoc.T("Dialogs", "ResetProgress_Desc2", parameters);
		string desc3 = ZLoc.T("Dialogs", "ResetProgress_Desc3", parameters);
		if (TitleLabel != null)
		{
			TitleLabel.text = title;
		}
		if (Desc1Label != null)
		{
			Desc1Label.text = desc1;
		}
		if (Desc2Label != null)
		{
			Desc2Label.text = desc2;
		}
		if (Desc3Label != null)
		{
			Desc3Label.text = desc3;
		}
		if (OkLabel != null)
		{
			OkLabel.text = ok;
		}
		if (Button != null)
		{
			Button.Clicked += (object sender, System.EventArgs args) => 
			{
				OnResetPlayerClick();
			};
		}
        // Clears toasts and disperses the HUD while the dialog is open; OnDestroy raises the
        // matching reset.
        SVToaster.DismissAllToasters();
        HUDTweenManager.RaiseTween(HUDTweenType.DisperseAll);
    }

    void OnDestroy()
    {
        HUDTweenManager.RaiseReset(HUDTweenType.DisperseAll);
    }

    /// <summary>
	/// OnResetPlayerClick()
	/// </summary>
	private void OnResetPlayerClick()
	{
		if (buttonPressed)
		{

			return;
		}

		// An offline click only shows a retry notice and leaves buttonPressed false, so the player
		// can try again.
		if (!netStatus.IsOnline)
		{
			var title = ZLoc.T2("Dialogs", "ResetProgress_RetryTitle");
			var body = ZLoc.T2("Dialogs", "ResetProgress_RetryBody");
			var ok = ZLoc.T2("Dialogs", "ResetProgress_RetryOk");
			SVGenericDialog.Open(title, body, ok, () => { return; });
		}
		else if (Input != null)
		{
			if (Input.value == test)
			{

				// The reset itself is deferred to Update through resetRequested.
				buttonPressed = true;
				resetRequested = true;
			}
			else if (Input.value == "LOCALIDRESET")
			{
				SVDebugLog.SplunkLog("ResetProgressDialog.OnResetPlayerClick", "ResetUserBlob");

				buttonPressed = true;
				SVAsyncChain chain = new SVAsyncChain();
				ChainedLeaveAlliance(chain);
				ChainedLocalIDReset(chain);
				chain.Next();
			}
		}
	}

	#region Update

	void Update()
	{
		if (Input != null && UIButton != null)
		{

			UIButton.isEnabled = (Input.value == test || Input.value == "LOCALIDRESET");
		}
		if (resetRequested)
		{
			SVDebugLog.SplunkLog("ResetProgressDialog.Update", "ResetUserBlob");

			resetRequested = false;
			SVAsyncChain chain = new SVAsyncChain();
			ChainedLeaveAlliance(chain);
			ChainedBlobResetAndReload(chain);
			chain.Next();
		}
	}

	#endregion // Update

	private static void ChainedLeaveAlliance(SVAsyncChain chain)
	{
		// Queues a step only when the player is in a guild; otherwise the chain starts with the
		// next queued step.
		if (GuildManager.CurrentGuild != null)
		{
			chain.Enqueue(delegate
			{
				// The chain advances whatever result the leave call reports.
				GuildManager.CurrentGuild.Leave((result) =>
				{
					chain.Next();
				});
			});
		}
	}

	private static void ChainedBlobResetAndReload(SVAsyncChain chain)
	{
		chain.Enqueue(() =>
		{
			SVGameManager.ResetUserBlob();
			SVGameLoadManager.Reload();
			chain.Next();
		});
	}

	private void ChainedLocalIDReset(SVAsyncChain chain)
	{
		chain.Enqueue(delegate
		{
			CityLoginState.Utils.DeleteSession(()=>
			{
				// Nothing is queued after this step, so success ends the chain.
				chain.Next();
			}, (errorMsg) =>
			{
				// Clears the repeat-click guard so the player can retry after the error dialog.
				buttonPressed = false;

				var title = ZLoc.T2("Dialogs", "ResetProgress_ErrorTitle");
				var body = ZLoc.T2("Dialogs", "ResetProgress_ErrorBody");
				var ok = ZLoc.T2("Dialogs", "ResetProgress_ErrorOk");
				SVGenericDialog.Open(title, body, ok, () =>
				{
					chain.Next();
				});
			});
		});
	}
}
