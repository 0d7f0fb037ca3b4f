// The settings dialog's reset button (confirmed) resets the city from the host. The typed-word reset dialog has no
// opener in the game's code, so the test opens it by its id in the booted game; the player's steps in it are host
// commands.
using Wellezo.Dravalin.ZLocalization;
using Xunit;

public class ResetProgressTests
{
	[Fact]
	public void TypingTheResetWordStartsANewCityAndAWrongWordDoesNot()
	{
		string data = HostRun.NewDataFolder();
		HostRun first = HostRun.Start(data,
			"screen", "tap Factory_L1", "wait 1", "screen",
			"tap ProductionOrderOption_Order_Goods_Small", "wait 1", "screen",
			"quit");
		int newCity = HostRun.Hud(first.Screens()[0], "Coins");
		string ordered = first.Screens()[2];
		Assert.NotEqual(newCity, HostRun.Hud(ordered, "Coins"));

		using (InProcessGame game = new InProcessGame(data))
		{
			SVUIManager.Instance.OpenDialogByProtoId("ResetProgressDialog");
			game.Run("wait 1");
			Assert.Contains("dialog ResetProgressDialog", game.Screen());

			game.Run("type Input reset", "wait 1");
			Assert.Contains("button OkButton (disabled)", game.Screen());
			game.Run("tap OkButton", "wait 2");
			Assert.Equal(HostRun.Hud(ordered, "Coins"), HostRun.Hud(game.Screen(), "Coins"));

			// The word the dialog asks for, in the player's language.
			game.Run("type Input " + ZLoc.T2("Dialogs", "ResetProgress_Reset"), "wait 1");
			game.Screen();
			game.Run("tap OkButton", "wait 3");
			string screen = game.Screen();
			Assert.DoesNotContain("dialog ResetProgressDialog", screen);
			Assert.Equal(newCity, HostRun.Hud(screen, "Coins"));
		}
		Assert.Equal(newCity, SavedCity.Detail(data, "Coins"));
	}

	[Fact]
	public void TheSettingsResetConfirmedStartsANewCity()
	{
		string data = HostRun.NewDataFolder();
		HostRun run = HostRun.Start(data,
			"screen", "tap Factory_L1", "wait 1", "screen", "tap ProductionOrderOption_Order_Goods_Small", "wait 1", "screen",
			"tap CloseButton", "wait 1", "tap SettingsButton", "wait 1", "screen", "tap ResetButton", "wait 1", "screen", "tap OkButton", "wait 3", "screen",
			"quit");
		var screens = run.Screens();
		Assert.NotEqual(HostRun.Hud(screens[0], "Coins"), HostRun.Hud(screens[2], "Coins"));
		Assert.Contains(@"label OkLabel ""Settings_Reset_Yes""", screens[4]);
		Assert.Equal(HostRun.Hud(screens[0], "Coins"), HostRun.Hud(screens[5], "Coins"));
		Assert.Equal(HostRun.Hud(screens[0], "Coins"), SavedCity.Detail(data, "Coins"));
	}
}
