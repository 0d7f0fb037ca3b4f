// The settings dialog, from the host: opened with the HUD's settings button, toggled, then the game is quit and
// started again on the same data folder.
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Xunit;

public class SettingsTests
{
	[Fact]
	public void SoundAndANotificationSwitchedOffStayOffAfterARestart()
	{
		string data = HostRun.NewDataFolder();
		HostRun run = HostRun.Start(data, "wait 1", "screen", "tap SettingsButton", "wait 1", "screen",
			"tap SoundToggle", "tap AdvancedNotifsToggle", "wait 1", "screen", "tap NotificationToggle", "wait 1", "quit");
		Assert.DoesNotContain("[Exception]", run.Log);
		List<string> screens = run.Screens();
		Assert.Equal(3, screens.Count);
		Assert.Contains("dialog SettingsDialog", screens[1]);
		Assert.Contains("sprite SoundOn toggle_on", screens[1]);
		Assert.DoesNotContain("sprite SoundOff", screens[1]);
		Assert.Equal(2, Regex.Matches(screens[2], "sprite NotifOn toggle_on").Count);

		HostRun again = HostRun.Start(data, "wait 1", "screen", "tap SettingsButton", "wait 1", "screen", "quit");
		string screen = again.Screens()[1];
		Assert.Contains("sprite SoundOff toggle_off", screen);
		Assert.DoesNotContain("sprite SoundOn", screen);
		Assert.Contains("sprite AdvancedNotifsOn toggle_on", screen);
		Assert.Single(Regex.Matches(screen, "sprite NotifOn toggle_on"));
	}
}
