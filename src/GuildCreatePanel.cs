/*
 * Gathers a new guild's settings and sends them to Guilds.Create. The banner button advances an
 * index that CurrentBanner wraps over the icon list, and the toggle flips the open flag. Create
 * reads the trimmed name, the description and a parsed minimum level. A busy flag stops repeat
 * requests until the callback, which clears the name and raises CreatedGuild on success or shows
 * the error dialog for the response code.
 */
using System;
using UnityEngine;
using Wellezo.Dravalin.GuildsModelV2;
using Wellezo.Dravalin.GuildsV2;

/// <summary>
/// Founds a guild: name, description, banner (the banner button steps through the banner
/// icons), open or closed, and the minimum level to join. The create button asks the guilds
/// service; once the guild exists CreatedGuild is raised, a refusal shows why.
/// </summary>
public class GuildCreatePanel : GuildBasePanel
{
	public event Action CreatedGuild;

	[SerializeField] protected UIInput _nameInput;
	[SerializeField] protected UIInput _descriptionInput;
	[SerializeField] protected UIInput _minLevelInput;
	[SerializeField] protected UISprite _bannerSprite;
	[SerializeField] protected string[] _bannerIcons;
	[SerializeField] protected SVButtonCallDelegate _bannerButton;
	[SerializeField] protected SVButtonCallDelegate _openToggleButton;
	[SerializeField] protected GameObject _openCheckmark;
	[SerializeField] protected SVButtonCallDelegate _createButton;

	private int _bannerIndex;
	/// <summary>
	/// New guilds start open; Refresh shows this on the checkmark.
	/// </summary>
	private bool _open = true;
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
		SVButtonCallDelegate.Hook(_createButton, OnCreateClicked, hook);
	}

	public override void Refresh()
	{
		ShowBanner();
		if (_openCheckmark != null)
		{
			_openCheckmark.SetActive(_open);
		}
	}

	private string CurrentBanner
	{
		// The index grows without bound and is wrapped here: with 3 icons, index 4 picks icon 1.
		// No icons gives an empty banner, which ShowBanner skips.
		get { return (_bannerIcons != null && _bannerIcons.Length > 0) ? _bannerIcons[_bannerIndex % _bannerIcons.Length] : string.Empty; }
	}

	private void ShowBanner()
	{
		if (_bannerSprite != null && !string.IsNullOrEmpty(CurrentBanner))
		{
			UIHelper.SetIcon(_bannerSprite, CurrentBanner);
		}
	}

	private void OnBannerClicked(object sender, EventArgs e)
	{
		_bannerIndex++;
		ShowBanner();
	}

	private void OnOpenToggleClicked(object sender, EventArgs e)
	{
		_open = !_open;
		if (_openCheckmark != null)
		{
			_openCheckmark.SetActive(_open);
		}
	}

	private void OnCreateClicked(object sender, EventArgs e)
	{
		string guildName = _nameInput != null ? (_nameInput.value ?? string.Empty).Trim() : string.Empty;
		if (_busy || guildName.Length == 0)
		{
			return;
		}
		string description = _descriptionInput != null ? (_descriptionInput.value ?? string.Empty) : string.Empty;
		int minLevel = 0;
		if (_minLevelInput != null)
		{
			// Text that does not parse leaves minLevel at 0, and negatives are raised to 0 before
			// sending.
			int.TryParse(_minLevelInput.value, out minLevel);
		}
		_busy = true;
		Guilds.Create(guildName, description, CurrentBanner, _open, Mathf.Max(0, minLevel), delegate(CallbackArgs<FullGuildDataModel> result)
		{
			_busy = false;
			// Stops when the panel was destroyed or IsFatal reports the result.
			if (this == null || IsFatal(result))
			{
				return;
			}
			if (result.Result != Result.Success)
			{
				GuildManager.ShowErrorResultDialog(result.ResponseCodeAsEnum);
				return;
			}
			if (_nameInput != null)
			{
				_nameInput.value = string.Empty;
			}
			if (CreatedGuild != null)
			{
				CreatedGuild();
			}
		});
	}
}
