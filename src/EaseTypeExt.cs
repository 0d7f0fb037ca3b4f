/// <summary>
/// Maps a dialog's EaseType setting to the tween helper's curve.
/// </summary>
public static class EaseTypeExt
{
	public static ZTween.Ease Convert(this EaseType easeType)
	{
		switch (easeType)
		{
			case EaseType.EaseOutBack:
				return ZTween.Ease.EaseOutBack;
			default:
				return ZTween.Ease.Linear;
		}
	}
}
