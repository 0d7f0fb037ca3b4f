/*
 * System-message chat tile: IsGood shows one of two groups and hides the other, and description
 * reads and writes the label's text directly.
 */
using UnityEngine;
using Wellezo.Dravalin.ZLocalization;
using ZMOW;

public class GuildChatSystemTile : GuildChatTile
{
	public GameObject GoodGroup;

	public GameObject BadGroup;

	public UILabel descriptionLabel;

	public bool IsGood
	{
		set
		{
			if (GoodGroup != null)
			{
				GoodGroup.SetActive(value);
			}
			if (BadGroup != null)
			{
				BadGroup.SetActive(!value);
			}
		}
	}

	public string description
	{
		get
		{
			return descriptionLabel.text;
		}
		set
		{
			descriptionLabel.text = value;
		}
	}
}
