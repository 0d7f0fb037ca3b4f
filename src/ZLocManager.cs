using System.Collections.Generic;
using System.Globalization;
using LitJson;
using UnityEngine;
using Wellezo.Dravalin.ZLocalization;

/// <summary>
/// Owns the current locale (such as "en_US"). It remembers the player's choice in PlayerPrefs and
/// installs the localizer of that locale as ZLoc.instance, so every ZLoc lookup answers in it.
/// A locale's string table is the resource named after it under Localization (en_US's is
/// Localization/en_US.json: packages of key and text); a locale without one gets en_US's.
/// </summary>
public class ZLocManager : MonoBehaviour
{
	public const string DefaultLocale = "en_US";
	private const string LocalePrefsKey = "ZLocManager_Locale";
	private const string TableFolder = "Localization/";

	private string _locale;

	/// <summary>
	/// The manager added at startup; null before that and after it is destroyed.
	/// </summary>
	public static ZLocManager Instance { get; private set; }

	/// <summary>
	/// Setting another locale saves it and installs that locale's localizer at once. The global
	/// replacements of the previous localizer carry over.
	/// </summary>
	public string Locale
	{
		get { return _locale; }
		set
		{
			if (string.IsNullOrEmpty(value) || value == _locale)
			{
				return;
			}
			_locale = value;
			PlayerPrefs.SetString(LocalePrefsKey, _locale);
			PlayerPrefs.Save();
			InstallLocalizer();
		}
	}

	void Awake()
	{
		Instance = this;
		_locale = PlayerPrefs.GetString(LocalePrefsKey, DefaultLocale);
		if (string.IsNullOrEmpty(_locale))
		{
			_locale = DefaultLocale;
		}
		InstallLocalizer();
	}

	void OnDestroy()
	{
		if (Instance == this)
		{
			Instance = null;
		}
	}

	/// <summary>
	/// The name of a locale's language written in that language ("fr_FR" gives "Français"); the
	/// locale itself when the platform does not know it.
	/// </summary>
	public string GetLanguageNameInNativeLanguage(string locale)
	{
		CultureInfo culture = LocaleFormatter.CultureForLocale(locale);
		if (culture == CultureInfo.InvariantCulture)
		{
			return locale;
		}
		CultureInfo language = culture.IsNeutralCulture || culture.Parent == CultureInfo.InvariantCulture ? culture : culture.Parent;
		string name = language.NativeName;
		if (string.IsNullOrEmpty(name))
		{
			return locale;
		}
		return language.TextInfo.ToTitleCase(name);
	}

	private void InstallLocalizer()
	{
		FastLocalizer previous = ZLoc.instance;
		FastLocalizer localizer = new FastLocalizer(_locale);
		if (previous != null)
		{
			foreach (KeyValuePair<string, object> replacement in previous.GlobalReplacements)
			{
				localizer.SetGlobalReplacement(replacement.Key, replacement.Value);
			}
		}
		TextAsset table = UnityEngine.Resources.Load<TextAsset>(TableFolder + _locale);
		if (table == null)
		{
			table = UnityEngine.Resources.Load<TextAsset>(TableFolder + DefaultLocale);
		}
		if (table != null)
		{
			JsonData packages = JsonMapper.ToObject(table.text);
			foreach (string package in packages.Keys)
			{
				foreach (string key in packages[package].Keys)
				{
					localizer.SetText(package, key, (string)packages[package][key]);
				}
			}
		}
		ZLoc.instance = localizer;
	}
}
