/// <summary>
/// Opens from FestivalDialog.OnAsk when RequestCount has reached RequestLimitAnyone and the player
/// has no guild. Init keeps that festival dialog and records a view stat. OnAccept records a click
/// and closes this dialog, then the festival dialog if one was kept. It then sends the player to
/// the guild manager if the guild building is purchased, or else to the market's special category
/// at GuildBuilding_L1. The HUD disperse tween raised in DialogStart is reset in OnDestroy.
/// </summary>
public class FestivalGuildJoinDialog : CityUIDialog
{
	FestivalDialog _dialog;

	public static FestivalGuildJoinDialog Open(FestivalDialog dialog)
	{
		FestivalGuildJoinDialog result = SVUIManager.Instance.OpenDialogByProtoIdAndGetComponent<FestivalGuildJoinDialog>("FestivalJoinGuildDialog");
		result.Init(dialog);
		return result;
	}

	protected override void DialogStart()
	{
		HUDTweenManager.RaiseTween(HUDTweenType.DisperseAll);
	}
	
	protected override void OnDestroy()
	{
		HUDTweenManager.RaiseReset(HUDTweenType.DisperseAll);
	}

	void Init(FestivalDialog dialog)
	{
		_dialog = dialog;
		// Track the display of this easy-to-miss popup
		StatManager.Instance.TrackCount("dialog",
		                                "view", 
		                                "join_guild", 
		                                "festival", 
		                                1);
	}

	public void OnAccept()
	{
		// Track click of this easy-to-miss popup
		StatManager.Instance.TrackCount("dialog",
		                                "click", 
		                                "join_guild", 
		                                "festival", 
		                                1);
		
		SVDialog d = gameObject.GetComponent<SVDialog>();
		if(d != null)
		{
			d.CloseDialog();
		}

		if(_dialog != null)
		{
			SVDialog d2 = _dialog.gameObject.GetComponent<SVDialog>();
			if(d2 != null)
			{
				d2.CloseDialog();
			}
		}
		if(GuildBuildingComponent.IsPurchased())
		{
			GuildManager.OpenManagerOrLockedDialog();
		}
		else
		{
			MarketDialog marketDialog = SVUIManager.Instance.OpenDialogByProtoIdAndGetComponent<MarketDialog>("MarketDialog");
			if(marketDialog != null)
			{
				marketDialog.SetCategoryByCategoryId("special", "GuildBuilding_L1");
			}
		}
	}
}
