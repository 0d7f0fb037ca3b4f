/// <summary>
/// What happens when the hardware back button is pressed over a dialog. The dialog's
/// IHardwareBackButtonHandler components may change these. A new set lets the button work, closes
/// the dialog, and reports the press as a dismissal (so it does not also exit the game).
/// </summary>
public class BackButtonFlags
{
	public bool BackButtonEnabled = true;
	public bool CloseDialogInEngine = true;
	public bool ReportDialogDismissed = true;
}
