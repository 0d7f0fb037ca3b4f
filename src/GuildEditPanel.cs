/*
 * Lets the guild leader change the guild's settings. Refresh copies description, minimum level,
 * banner and open flag from the guild, taken from the Manager if there is one or else
 * GuildManager.CurrentGuild, and the buttons change only these local copies. Save sends them
 * through Guilds.Edit, then on success calls GuildManager.Refresh and raises ChangesCommitted only
 * after that refresh. The busy flag spans both requests.
 */
using System;
using UnityEngine;
using Wellezo.Dravalin.GuildsModelV2;
using Wellezo.Dravalin.GuildsV2;

/// <summary>
/// The leader edits the player's guild: description, banner, open or closed, minimum level.
/// Save sends the changes; once the service has them and the guild is read again,
/// ChangesCommitted is raised. Back raises BackButtonClicked.
/// </summary>
public class GuildEditPanel : GuildBasePanel
{
	public event Action BackButtonClicked;
	public event Action ChangesCommitted;

	[SerializeField] protected UILabel _nameLabel;
	[SerializeField] protected UIInput _descriptionInput;
	[SerializeField] protected UIInput _minLevelInput;
	[SerializeField] protected UISprite _bannerSprite;
	[SerializeField] protected string[] _bannerIcons;
	[SerializeField] protected SVButtonCallDelegate _bannerButton;
	[SerializeField] protected SVButtonCallDelegate _openToggleButton;
	[SerializeField] protected GameObject _openCheckmark;
	[SerializeField] protected SVButtonCallDelegate _saveButton;
	[SerializeField] protected SVButtonCallDelegate _backButton;

	/// <summary>
	/// Local banner choice; empty until Refresh copies the guild's icon.
	/// </summary>
	private string _banner = string.Empty;
	private bool _open;
	private bool _busy;

	private void Awake()
	{
		HookButtons(true);
	}

	private void OnDestroy()
	{
		HookButtons(false);
	}

	private void HookButtons(bool hook)
	{
		SVButtonCallDelegate.Hook(_bannerButton, OnBannerClicked, hook);
		SVButtonCallDelegate.Hook(_openToggleButton, OnOpenToggleClicked, hook);
		SVButtonCallDelegate.Hook(_saveButton, OnSaveClicked, hook);
		SVButtonCallDelegate.Hook(_backButton, OnBackClicked, hook);
	}

	private GuildInfo Guild
	{
		get { return Manager != null ? Manager.Guild : GuildManager.CurrentGuild; }
	}

	/// <summary>Fills the fields from the guild as it is now.</summary>
	public override void Refresh()
	{
		GuildInfo guild = Guild;
		if (guild == null)
		{
			return;
		}
		if (_nameLabel != null)
		{
			_nameLabel.text = guild.Name;
		}
		if (_descriptionInput != null)
		{
			_descriptionInput.value = guild.Description ?? string.Empty;
		}
		if (_minLevelInput != null)
		{
			_minLevelInput.value = guild.MinLevel.ToString();
		}
		_banner = guild.BannerIcon ?? string.Empty;
		_open = guild.Open;
		ShowState();
	}

	private void ShowState()
	{
		if (_bannerSprite != null && !string.IsNullOrEmpty(_banner))
		{
			UIHelper.SetIcon(_bannerSprite, _banner);
		}
		if (_openCheckmark != null)
		{
			_openCheckmark.SetActive(_open);
		}
	}

	private void OnBannerClicked(object sender, EventArgs e)
	{
		if (_bannerIcons == null || _bannerIcons.Length == 0)
		{
			return;
		}
		// A banner not in the list gives index -1, so the next click picks the first icon; the
		// last icon wraps to the first.
		int index = Array.IndexOf(_bannerIcons, _banner);
		_banner = _bannerIcons[(index + 1) % _bannerIcons.Length];
		ShowState();
	}

	private void OnOpenToggleClicked(object sender, EventArgs e)
	{
		_open = !_open;
		ShowState();
	}

	private void OnBackClicked(object sender, EventArgs e)
	{
		if (BackButtonClicked != null)
		{
			BackButtonClicked();
		}
	}

	private void OnSaveClicked(object sender, EventArgs e)
	{
		GuildInfo guild = Guild;
		// Non-leaders, and repeat clicks while a save is running, do nothing.
		if (_busy || guild == null || !guild.LocalPlayerIsLeader)
		{
			return;
		}
		// Without a description input the guild's current text is sent again.
		string description = _descriptionInput != null ? (_descriptionInput.value ?? string.Empty) : guild.Description;
		int minLevel = guild.MinLevel;
		// TryParse sets minLevel to 0 on failure, so the guild's current value is put back; e.g.
		// "abc" keeps the old minimum.
		if (_minLevelInput != null && !int.TryParse(_minLevelInput.value, out minLevel))
		{
			minLevel = guild.MinLevel;
		}
		_busy = true;
		Guilds.Edit(guild.Id, description, _banner, _open, Mathf.Max(0, minLevel), delegate(CallbackArgs<FullGuildDataModel> result)
		{
			if (this == null || IsFatal(result))
			{
				_busy = false;
				return;
			}
			if (result.Result != Result.Success)
			{
				// Each failure path clears _busy itself, since the flag is held across the
				// follow-up refresh.
				_busy = false;
				GuildManager.ShowErrorResultDialog(result.ResponseCodeAsEnum);
				return;
			}
			// Changes are announced only after the guild data has been fetched again.
			GuildManager.Refresh(delegate(CallbackArgs refreshed)
			{
				_busy = false;
				if (this == null || IsFatal(refreshed))
				{
					return;
				}
				if (ChangesCommitted != null)
				{
					ChangesCommitted();
				}
			});
		});
	}
}
