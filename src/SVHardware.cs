using System;

/// <summary>
/// The device's hardware buttons. BackButtonInvoked is raised when the back button is pressed
/// (GameHardwareManager watches for it); the game may set what dismisses its own UI
/// (DismissUICallback, true when something was dismissed) and what leaves the game when nothing
/// is left to dismiss (BackButtonExitCallback).
/// </summary>
public class SVHardware
{
	public static event Action BackButtonInvoked;

	private static readonly SVHardware s_singleton = new SVHardware();

	public static SVHardware Singleton
	{
		get { return s_singleton; }
	}

	public Func<bool> DismissUICallback { get; set; }

	public Action BackButtonExitCallback { get; set; }

	public static void RaiseBackButtonInvoked()
	{
		Action handler = BackButtonInvoked;
		if (handler != null)
		{
			handler();
		}
	}
}
