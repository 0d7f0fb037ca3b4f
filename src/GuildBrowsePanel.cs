using System;
using System.Collections.Generic;
using UnityEngine;
using Wellezo.Dravalin.GuildsModelV2;
using Wellezo.Dravalin.GuildsV2;

/// <summary>
/// Lists guilds open to players of maxLevel (all names), one row each. A row shows the guild's
/// name, member count and banner (children named "Name", "Members" and "Banner" of the row
/// prefab); its "MoreInfoButton" raises MoreInfoClicked with that guild.
/// </summary>
public class GuildBrowsePanel : GuildBasePanel
{
	public const int RESULT_LIMIT = 50;

	/// <summary>The highest minimum level a listed guild may ask for.</summary>
	public int maxLevel;

	public event Action<GuildInfo> MoreInfoClicked;

	[SerializeField] protected GameObject _guildRowPrefab;
	[SerializeField] protected UIGrid _grid;
	[SerializeField] protected UIScrollView _scrollView;
	[SerializeField] protected GameObject _emptyContent;
	[SerializeField] protected GameObject _waitingContent;

	private readonly List<GameObject> _rows = new List<GameObject>();
	private int _searchId;

	public override void Refresh()
	{
		Search(string.Empty);
	}

	/// <summary>
	/// Asks the service for the guilds whose name contains name and shows them; an answer to an
	/// older search is dropped.
	/// </summary>
	protected void Search(string name)
	{
		int searchId = ++_searchId;
		SetWaiting(true);
		Guilds.Search(name ?? string.Empty, maxLevel, RESULT_LIMIT, delegate(CallbackArgs<FullGuildDataModel> result)
		{
			if (this == null || searchId != _searchId)
			{
				return;
			}
			SetWaiting(false);
			if (IsFatal(result))
			{
				return;
			}
			List<GuildInfo> guilds = new List<GuildInfo>();
			if (result.Result == Result.Success && result.ResponseContainer.Items != null)
			{
				foreach (FullGuildDataModel model in result.ResponseContainer.Items)
				{
					guilds.Add(new GuildInfo(model));
				}
			}
			ShowGuilds(guilds);
		});
	}

	private void SetWaiting(bool waiting)
	{
		if (_waitingContent != null)
		{
			_waitingContent.SetActive(waiting);
		}
	}

	protected void ShowGuilds(List<GuildInfo> guilds)
	{
		foreach (GameObject row in _rows)
		{
			if (row != null)
			{
				NGUITools.Destroy(row);
			}
		}
		_rows.Clear();

		if (_emptyContent != null)
		{
			_emptyContent.SetActive(guilds.Count == 0);
		}
		if (_guildRowPrefab == null)
		{
			return;
		}
		GameObject parent = _grid != null ? _grid.gameObject : gameObject;
		foreach (GuildInfo guild in guilds)
		{
			GameObject row = NGUITools.AddChild(parent, _guildRowPrefab);
			row.name = "Guild_" + guild.Id;
			FillRow(row, guild);
			_rows.Add(row);
		}
		if (_grid != null)
		{
			_grid.Reposition();
		}
		if (_scrollView != null)
		{
			_scrollView.ResetPosition();
		}
	}

	private void FillRow(GameObject row, GuildInfo guild)
	{
		UILabel nameLabel = UIHelper.FindInChildren<UILabel>(row, "Name");
		if (nameLabel != null)
		{
			nameLabel.text = guild.Name;
		}
		UILabel membersLabel = UIHelper.FindInChildren<UILabel>(row, "Members");
		if (membersLabel != null)
		{
			membersLabel.text = (guild.Members != null ? guild.Members.Count : 0).ToString();
		}
		UISprite banner = UIHelper.FindInChildren<UISprite>(row, "Banner");
		if (banner != null && !string.IsNullOrEmpty(guild.BannerIcon))
		{
			UIHelper.SetIcon(banner, guild.BannerIcon);
		}
		SVButtonCallDelegate moreInfo = UIHelper.FindInChildren<SVButtonCallDelegate>(row, "MoreInfoButton");
		if (moreInfo != null)
		{
			moreInfo.Clicked += delegate(object sender, EventArgs e)
			{
				if (MoreInfoClicked != null)
				{
					MoreInfoClicked(guild);
				}
			};
		}
	}
}
