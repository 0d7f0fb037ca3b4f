using System;
using UnityEngine;

/// <summary>
/// A name field and a search button; a search with a name raises SearchRequested with it.
/// </summary>
public class GuildSearchPanel : GuildBasePanel
{
	public event Action<string> SearchRequested;

	[SerializeField] protected UIInput _nameInput;
	[SerializeField] protected SVButtonCallDelegate _searchButton;

	private void Awake()
	{
		SVButtonCallDelegate.Hook(_searchButton, OnSearchClicked, true);
	}

	private void OnDestroy()
	{
		SVButtonCallDelegate.Hook(_searchButton, OnSearchClicked, false);
	}

	public override void Refresh()
	{
		if (_nameInput != null)
		{
			_nameInput.defaultText = LocHelper.TDialog("GuildSearch_EnterName");
		}
	}

	private void OnSearchClicked(object sender, EventArgs e)
	{
		string guildName = _nameInput != null ? (_nameInput.value ?? string.Empty).Trim() : string.Empty;
		if (guildName.Length == 0)
		{
			return;
		}
		if (SearchRequested != null)
		{
			SearchRequested(guildName);
		}
	}
}
