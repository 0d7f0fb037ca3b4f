using System;
using System.Collections.Generic;
using Wellezo.Dravalin.ZLocalization;

/// <summary>
/// The city's summary of a save, made from the details GameToEngineShim saves with each blob
/// (level, coins, cash, goods and when it was last played), for the player to tell two saves
/// apart: the full summary in the cloud-sync choice, the short one in the sign-in choice.
/// </summary>
public class CityCloudSyncBlobInfo : SVCloudSyncV3BlobInfo
{
	private const string kLocPackage = "Dialogs";
	private const string kLastPlayedKey = "lastPlayed";

	private int _level;
	private int _coins;
	private int _cash;
	private int _goods;
	private long _lastPlayed;

	public override string GetLocalizedSummaryString()
	{
		return ZLoc.T2(kLocPackage, "CloudSyncResolve_BlobSummary",
			"level", _level, "coins", _coins, "cash", _cash, "goods", _goods, "lastPlayed", LastPlayedText());
	}

	public override string GetLocalizedShortSummaryString()
	{
		return ZLoc.T2(kLocPackage, "CloudSyncResolve_BlobShortSummary",
			"level", _level, "lastPlayed", LastPlayedText());
	}

	protected override void LoadDetails()
	{
		Dictionary<string, object> details = Details ?? new Dictionary<string, object>();
		_level = WellezoUtil.GetOrDefaultInt32(details, SVLevelManager.Instance != null ? SVLevelManager.Instance.LevelCurrencyName : "Level", 0);
		_coins = WellezoUtil.GetOrDefaultInt32(details, InventoryHelper.COINS_ITEM_NAME, 0);
		_cash = WellezoUtil.GetOrDefaultInt32(details, InventoryHelper.HC_ITEM_NAME, 0);
		_goods = WellezoUtil.GetOrDefaultInt32(details, InventoryHelper.GOODS_ITEM_NAME, 0);
		_lastPlayed = WellezoUtil.GetOrDefaultInt64(details, kLastPlayedKey, 0);
	}

	private string LastPlayedText()
	{
		if (_lastPlayed <= 0)
		{
			return string.Empty;
		}
		return DateTimeOffset.FromUnixTimeSeconds(_lastPlayed).UtcDateTime.ToString("yyyy-MM-dd HH:mm", System.Globalization.CultureInfo.InvariantCulture) + " UTC";
	}
}
