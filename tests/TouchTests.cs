/*
 * Drives the host by taps, typed text and the back key, then checks which dialogs each `screen`
 * dump shows. It covers the house action bar and its upgrade dialog, usage lines for commands
 * given too few numbers, and what the back key does to the tutorial and to settings.
 */
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

public class TouchTests
{
	[Fact]
	public void TapOnHouseOpensItsActionBarWhoseUpgradeButtonOpensTheCoreDialog()
	{
		HostRun run = HostRun.Start(HostRun.NewDataFolder(),
			"tap House_L1", "wait 1", "screen",
			"tap UpgradeButton", "wait 1", "screen",
			"tap CloseButton", "wait 1", "screen",
			"tap House_L1", "wait 1", "screen",
			"tap 60 360", "wait 1", "screen",
			"quit");
		Assert.DoesNotContain("[Exception]", run.Log);
		List<string> screens = run.Screens();
		Assert.Equal(5, screens.Count);

		// The bar shows the house's name and level, and the upgrade button its components added.
		Match name = Regex.Match(screens[0], @"dialog ActionBar\n(  .*\n)*?  label Name ""([^""]+)""");
		Assert.True(name.Success, screens[0]);
		Assert.Contains(@"label Level ""1""", screens[0]);
		Assert.Contains("button UpgradeButton", screens[0]);

		// The upgrade dialog replaces the bar, filled from the data of the house's next level.
		Assert.DoesNotContain("dialog ActionBar", screens[1]);
		Assert.Contains("dialog CoreDialog", screens[1]);
		Assert.Contains(@"label TitleLabel """ + name.Groups[2].Value + @"""", screens[1]);
		// Assert.Matches checks only the start of the cost and reward labels, so any text after
		// the number may differ.
		Assert.Matches(@"label CostLabel ""150 ", screens[1]);
		Assert.Contains(@"label TimeLabel ""30s""", screens[1]);
		Assert.Matches(@"label DefaultRewardsLabel ""\+10 ", screens[1]);
		Assert.Contains("button CloseButton", screens[1]);

		Assert.DoesNotContain("dialog ", screens[2]);
		Assert.Contains("dialog ActionBar", screens[3]);
		// A tap on empty ground closes the bar.
		Assert.DoesNotContain("dialog ", screens[4]);
	}

	[Fact]
	public void ACommandWithoutItsNumbersPrintsItsUsageAndTheHostGoesOn()
	{
		HostRun run = HostRun.Start(HostRun.NewDataFolder(), "wait", "hold 544 326", "screen", "quit");
		// The two usage lines must come one right after the other, and the dump that follows shows
		// the host went on.
		Assert.Contains("usage: wait SECONDS\nusage: hold X Y SECONDS\n", run.Output);
		Assert.Contains("world House_L1 ", run.Screens()[0]);
	}

	[Fact]
	public void TheBackButtonLeavesTheFirstTutorialCardOpenAndClosesSettings()
	{
		// The script closes the tutorial card and enters a city name before tapping settings.
		List<string> screens = HostRun.Start(HostRun.NewPlayerFolder(),
			"wait 3", "back", "wait 1", "screen",
			"tap CloseButton", "wait 1", "type Input Springfield", "tap NameOkButton", "wait 1",
			"tap SettingsButton", "wait 1", "screen", "back", "wait 1", "screen", "quit").Screens();
		Assert.Contains(@"label TitleLabel ""FTUE_Welcome_Title""", screens[0]);
		Assert.Contains("dialog SettingsDialog", screens[1]);
		Assert.DoesNotContain("dialog SettingsDialog", screens[2]);
	}
}
