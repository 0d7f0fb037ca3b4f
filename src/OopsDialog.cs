using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Controls the display of the Oops! dialog UI elements.
/// </summary>
public class OopsDialog : MonoBehaviour
{
	/// <summary>
	/// Da title label.
	/// </summary>
	public UILabel titleLabel = null;

	/// <summary>
	/// Da body label.
	/// </summary>
	public UILabel bodyLabel = null;

	/// <summary>
	/// Da button label.
	/// </summary>
	public UILabel buttonLabel= null;

	/// <summary>
	/// Da currency amount label to grant the user.
	/// </summary>
	public UILabel rewardAmountLabel = null;

	/// <summary>
	/// Da icon representation of the reward for user.
	/// </summary>
	public UISprite rewardIcon = null;

	/// <summary>
	/// Da container for the reward body.
	/// </summary>
	public GameObject rewardContainer = null;

	/// <summary>
	/// Configuration for this dialog.
	/// </summary>
	private SVOopsConfiguration configuration = null;

	/// <summary>
	/// Safety method to return a localized string.
	/// </summary>
	/// <returns>The localized string.</returns>
	/// <param name="locale">Locale for this dialog.</param>
	/// <param name="dict">Dictionary to search against.</param>
	private string GetLocalizedString(string locale, Dictionary<string, string> dict)
	{
		// Looks up the player's locale first, then en_US, and returns an empty string if neither
		// is present, so labels are never set to null.
		string localized = string.Empty;
		if (dict.TryGetValue(locale, out localized))
		{
			// Both a literal backslash-n sequence and a {nl} token become real line breaks, so
			// config text may use either form.
			localized = localized.Replace("\\n", "\n");
			return localized.Replace("{nl}", "\n");
		}

		// Return en_US as default
		if (dict.TryGetValue("en_US", out localized))
		{
			localized = localized.Replace("\\n", "\n");
			return localized.Replace("{nl}", "\n");
		}

		return string.Empty;
	}

	/// <summary>
	/// Setup the dialog based on the supplied configuration
	/// </summary>
	/// <param name="config">The dialog configuration for this dialog.</param>
	public void Setup(SVOopsConfiguration config)
	{
		configuration = config;

		// With no config, the labels keep their prefab text, no view is tracked, and
		// OnDialogClosing later grants nothing.
		if(configuration == null)
		{
			return;
		}

		// Set the localized strings
		string locale = "en_US";
		ZLocManager manager = ZLocManager.Instance;
		if(manager != null)
		{
			locale = manager.Locale;
		}

		// Set the dialog texts
		if(titleLabel != null)
		{
			titleLabel.text = GetLocalizedString(locale, config.Title);
		}

		if(bodyLabel != null)
		{
			bodyLabel.text = GetLocalizedString(locale, config.Body);
		}

		if(buttonLabel != null)
		{
			buttonLabel.text = GetLocalizedString(locale, config.Button);
		}

		// Set the currency graphic if available
		if(!string.IsNullOrEmpty(config.Currency))
		{
			ProtoItem protoItem = SVProtoDatabase.GetDataByTypeAndId<ProtoItem>(config.Currency);
			if(protoItem == null)
			{
				return;
			}

			if(rewardAmountLabel != null)
			{
				rewardAmountLabel.text = WellezoConvert.ToStringInvariant(configuration.Amount);
			}

			if(rewardIcon != null)
			{
				UIAtlas atlas = SVUIManager.Instance.GetAtlasForSpriteName(protoItem.icon);
				if(atlas != null)
				{
					rewardIcon.atlas = atlas;
					rewardIcon.spriteName = protoItem.icon;
					// MakePixelPerfect resets the icon to its native size, so the percentage scale
					// has to be applied after it or it would be overwritten.
					rewardIcon.MakePixelPerfect();

					Vector3 scale = rewardIcon.transform.localScale;
					// Scale is a percentage of native size, e.g. Scale 150 on a 40 px icon gives
					// 60 px.
					scale.x *= config.Scale / 100f;
					scale.y *= config.Scale / 100f;
					rewardIcon.transform.localScale = scale;
				}
			}
		}
		else
		{
			// Without a currency there is no reward, so the whole reward block is hidden.
			if(rewardContainer != null)
			{
				rewardContainer.SetActive(false);
			}
		}

		// Track clickstream
		StatManager.Instance.TrackCount("oops", "oops_dialog", "oops_message_" + configuration.Id,
		                                "view", 1);
	}

	/// <summary>
	/// Called by event handler.
	/// </summary>
	public void OnDialogClosing()
	{
		// If there's a currency reward, add it here
		if(configuration == null)
		{
			return;
		}

		// Currency is granted when the dialog is closing, not at setup, and the economy event is
		// recorded before the item is added.
		if(!string.IsNullOrEmpty(configuration.Currency))
		{
			StatManager.Instance.TrackEconomy(configuration.Amount, configuration.Currency, "inflow",
			                                  "dialog_grant", "oops_" + configuration.Id,
			                                  null, null, null, null);

			InventoryHelper.ForceAddItem(configuration.Currency, configuration.Amount, "oops_grant",
			                             HudResourceUpdateActionType.Doober, string.Empty, null);
		}

		// Track clickstream
		StatManager.Instance.TrackCount("oops", "oops_dialog", "oops_message_" + configuration.Id,
		                                "accept", 1);

		if(SVOopsManager.Instance != null)
		{
			// Completing the flow comes last, after the grant and the accept tracking.
			SVOopsManager.Instance.CompleteOopsFlow();
		}
	}
}
