using UnityEngine;

/// <summary>
/// An action bar button with an amount, the time the action takes, the item it uses, what it
/// does, and (when a partner pays) the player who pays.
/// </summary>
public class ActionBarAmountTimeButton : ActionBarAmountButton
{
	public UILabel timeLabel;
	public UISprite fictionItemIcon;
	public UILabel actionLabel;
	public GameObject playerInfoContainer;
	public UILabel playerInfoLabel;

	/// <summary>
	/// The player shown as paying, or null.
	/// </summary>
	public string PlayerId { get; private set; }

	/// <summary>
	/// Shows the duration, in seconds.
	/// </summary>
	public void SetTime(int seconds)
	{
		if (timeLabel != null)
		{
			timeLabel.text = SVTime.SecondsAsFormattedString(seconds);
		}
	}

	public void SetFictionItem(string iconName)
	{
		UIHelper.SetIcon(fictionItemIcon, iconName);
	}

	public void SetActionText(string text)
	{
		if (actionLabel != null)
		{
			actionLabel.text = text;
		}
	}

	/// <summary>
	/// Shows the player with that id as the one paying.
	/// </summary>
	public void SetPlayerInfo(string playerId)
	{
		PlayerId = playerId;
		if (playerInfoContainer != null)
		{
			playerInfoContainer.SetActive(!string.IsNullOrEmpty(playerId));
		}
		if (playerInfoLabel != null)
		{
			playerInfoLabel.text = playerId;
		}
	}
}
