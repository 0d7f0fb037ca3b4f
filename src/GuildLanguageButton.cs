using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shows the current language; a click opens a menu (under MenuParent) with one button per
/// locale, each named in its own language. Picking one sets locale and calls
/// LanguageChangedDelegate; closing the menu without a pick calls OnLanguageDialogClosed.
/// </summary>
public class GuildLanguageButton : MonoBehaviour
{
	[SerializeField] protected SVButtonCallDelegate _button;
	[SerializeField] protected UILabel _languageLabel;
	[SerializeField] protected string[] _locales = new string[] { ZLocManager.DefaultLocale };
	/// <summary>The menu: holds a grid and a close button.</summary>
	[SerializeField] protected GameObject _menuPrefab;
	/// <summary>One language's button in the menu; its label shows the language.</summary>
	[SerializeField] protected SVButtonCallDelegate _languageEntryPrefab;

	public Action LanguageChangedDelegate;
	public Action OnLanguageDialogClosed;
	public GameObject MenuParent;

	private GameObject _menu;

	/// <summary>The chosen locale (the current one until a pick).</summary>
	public string locale { get; private set; }

	private void Awake()
	{
		locale = ZLocManager.Instance != null ? ZLocManager.Instance.Locale : ZLocManager.DefaultLocale;
		if (_button == null)
		{
			_button = GetComponent<SVButtonCallDelegate>();
		}
		if (_button != null)
		{
			_button.Clicked += OnClicked;
		}
		ShowLanguage();
	}

	private void OnDestroy()
	{
		if (_button != null)
		{
			_button.Clicked -= OnClicked;
		}
	}

	private void ShowLanguage()
	{
		if (_languageLabel != null && ZLocManager.Instance != null)
		{
			_languageLabel.text = ZLocManager.Instance.GetLanguageNameInNativeLanguage(locale);
		}
	}

	private void OnClicked(object sender, EventArgs e)
	{
		if (_menu != null || _menuPrefab == null)
		{
			return;
		}
		GameObject parent = MenuParent != null ? MenuParent : gameObject;
		_menu = NGUITools.AddChild(parent, _menuPrefab);
		UIGrid grid = _menu.GetComponentInChildren<UIGrid>();
		GameObject entryParent = grid != null ? grid.gameObject : _menu;
		if (_languageEntryPrefab != null && _locales != null)
		{
			foreach (string entryLocale in _locales)
			{
				string chosen = entryLocale;
				GameObject entryObject = NGUITools.AddChild(entryParent, _languageEntryPrefab.gameObject);
				entryObject.name = "Language_" + chosen;
				UILabel label = entryObject.GetComponentInChildren<UILabel>();
				if (label != null && ZLocManager.Instance != null)
				{
					label.text = ZLocManager.Instance.GetLanguageNameInNativeLanguage(chosen);
				}
				entryObject.GetComponent<SVButtonCallDelegate>().Clicked += delegate(object s, EventArgs a)
				{
					OnLanguagePicked(chosen);
				};
			}
		}
		if (grid != null)
		{
			grid.Reposition();
		}
		SVButtonCallDelegate close = UIHelper.FindInChildren<SVButtonCallDelegate>(_menu, "CloseButton");
		if (close != null)
		{
			close.Clicked += delegate(object s, EventArgs a)
			{
				CloseMenu();
				if (OnLanguageDialogClosed != null)
				{
					OnLanguageDialogClosed();
				}
			};
		}
	}

	private void OnLanguagePicked(string pickedLocale)
	{
		locale = pickedLocale;
		CloseMenu();
		ShowLanguage();
		if (LanguageChangedDelegate != null)
		{
			LanguageChangedDelegate();
		}
	}

	private void CloseMenu()
	{
		if (_menu != null)
		{
			Destroy(_menu);
			_menu = null;
		}
	}
}
