/// <summary>
/// Confirms dismissing a festival. Open builds the dialog, and Init shows the festival's cooldown
/// length. OnAccept closes it only when Dismiss returns true. Update closes it on any frame the
/// festival is in cooldown, which also covers a dismissal made elsewhere. The HUD disperse tween
/// raised in DialogStart is reset in OnDestroy.
/// </summary>
public class FestivalDismissDialog : CityUIDialog
{
	public SVLocLabel timeLabel;

	ProtoFestival _data;
	Festival _festival;

	public ProtoFestival Data
	{
		get
		{
			return _data;
		}
	}

	public static FestivalDismissDialog Open(Festival festival)
	{
		FestivalDismissDialog result = SVUIManager.Instance.OpenDialogByProtoIdAndGetComponent<FestivalDismissDialog>("FestivalDismiss");
		result.Init(festival);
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

	void Init(Festival festival)
	{
		_festival = festival;
		_data = festival.Data;

		if(timeLabel != null)
		{
			
			timeLabel.LocalizeWithReplacements("time", SVTime.SecondsAsFormattedString(_festival.FestivalCooldown,2));
		}
	}

	void Update()
	{
		if(_festival.State == FestivalState.Cooldown)
		{
			SVDialog d = gameObject.GetComponent<SVDialog>();
			if(d != null)
			{
				d.CloseDialog();
			}
		}
	}

	public void OnAccept()
	{
		if(_festival.Dismiss())
		{
			SVDialog d = gameObject.GetComponent<SVDialog>();
			if(d != null)
			{
				d.CloseDialog();
			}
		}
	}
}
