using UnityEngine;
using Wellezo.Dravalin.ZLocalization;

/// <summary>
/// A chat line in the guild chat: the sender's card, name and the text.
/// </summary>
public class GuildChatMessageTile : GuildChatTile
{
	public UILabel nameLabel;

	public UILabel textLabel;

	public void SetMessage(GuildChatMessage message)
	{
		if (textLabel != null)
		{
			textLabel.text = message.Text;
		}
		if (nameLabel != null)
		{
			nameLabel.text = ZLoc.T("Dialogs", "UnknownPlayer");
		}
		base.SetMessage(message, friend =>
		{
			if (nameLabel != null && friend != null)
			{
				nameLabel.text = friend.AnonymousOrCityName;
			}
		});
	}
}
