// The settings dialog, in the test process: toggled with the host's taps, then quit and started again on the same
// data folder.
using System.Text.RegularExpressions;
using Xunit;

public class SettingsTests
{
	private static string OpenSettings(InProcessGame game)
	{
		SVUIManager.Instance.OpenDialogByProtoId("SettingsDialog");
		game.Run("wait 1");
		return game.Screen();
	}

	[Fact]
	public void SoundAndANotificationSwitchedOffStayOffAfterARestart()
	{
		string data = HostRun.NewDataFolder();
		using (InProcessGame game = new InProcessGame(data))
		{
			string screen = OpenSettings(game);
			Assert.Contains("sprite SoundOn toggle_on", screen);
			Assert.DoesNotContain("sprite SoundOff", screen);
			game.Run("tap SoundToggle", "tap AdvancedNotifsToggle");
			Assert.Equal(2, Regex.Matches(game.Screen(), "sprite NotifOn toggle_on").Count);
			game.Run("tap NotificationToggle");
		}

		using (InProcessGame game = new InProcessGame(data))
		{
			string screen = OpenSettings(game);
			Assert.Contains("sprite SoundOff toggle_off", screen);
			Assert.DoesNotContain("sprite SoundOn", screen);
			Assert.Contains("sprite AdvancedNotifsOn toggle_on", screen);
			Assert.Single(Regex.Matches(screen, "sprite NotifOn toggle_on"));
		}
	}
}
