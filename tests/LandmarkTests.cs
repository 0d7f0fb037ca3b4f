// Landmarks, from the host: a new city's ruined landmark is repaired for its cost by a builder; once repaired its area of
// effect counts (every build takes 20% less time, so a house being built gains 2 of its 10 seconds) and it stays repaired
// after a restart.
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Xunit;

public class LandmarkTests
{
	[Fact]
	public void ANewCitysLandmarkIsRepairedForItsCostThenSpeedsUpBuildsAndStaysRepaired()
	{
		string data = HostRun.NewDataFolder();
		// A house bought first leaves 450 of the 500 coins the repair costs.
		List<string> screens = HostRun.Start(data, "wait 1", "tap MarketButton", "wait 1", "drag 430 140 430 420", "wait 1", "tap ConfirmButton",
			"tap Landmark_Monument", "wait 0.5", "screen", "tap PurchaseButton", "wait 0.5", "screen", "tap BuyButton", "wait 0.5", "screen",
			"back", "wait 0.5", "screen", "wait 3", "screen", "quit").Screens();

		Assert.Contains("dialog CityUnlockPreReqDialog", screens[0]);
		Assert.Contains(@"label TopDescriptionLabel ""A ruined monument. Repaired, it speeds up every build in the city.""", screens[0]);
		Assert.Contains(@"label CostAmount ""500""", screens[0]);
		// Refused for want of coins: nothing is taken and the missing coins are offered for premium currency.
		Assert.Contains(@"label MissingItemsLabel ""50 Coins_name""", screens[1]);
		Assert.Equal(450, HostRun.Hud(screens[1], "Coins"));
		int price = int.Parse(Regex.Match(screens[1], @"label CostLabel ""(\d+)""").Groups[1].Value);
		// Paid: the coins are spent, a builder repairs it and its bar tells so.
		Assert.Equal(0, HostRun.Hud(screens[2], "Coins"));
		Assert.Equal(HostRun.Hud(screens[1], "HC") - price, HostRun.Hud(screens[2], "HC"));
		Assert.Contains(@"label Status ""Repairing""", screens[2]);
		Assert.Contains(@"label BuildersAmount ""0""", screens[2]);
		Assert.Contains("pick Pick_RushableProgress over LandmarkSequence", screens[3]);

		// Repaired 3 seconds later: the house's build lost those 3 seconds and 2 more.
		Assert.DoesNotContain("over LandmarkSequence", screens[4]);
		Assert.Equal(HouseTimeLeft(screens[3]) - 5, HouseTimeLeft(screens[4]));

		string repaired = HostRun.Start(data, "wait 1", "tap Landmark_Monument", "wait 1", "screen", "quit").Screens()[0];
		Assert.DoesNotContain("CityUnlockPreReqDialog", repaired);
		Assert.Contains(@"label Subheader ""Builds take 20% less time""", repaired);
	}

	private static int HouseTimeLeft(string screen)
	{
		Match time = Regex.Match(screen, @"pick Pick_RushableProgress over CivicSequence\n(  .*\n)*?  label Time ""(\d+)s""");
		Assert.True(time.Success, screen);
		return int.Parse(time.Groups[2].Value);
	}
}
