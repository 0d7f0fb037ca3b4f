// Builders: with both at work, a building from the market or an upgrade offers to free one for premium currency (the
// job that ends first is rushed) and goes on once paid; the HUD's builder button buys a third builder.
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Xunit;

public class BuilderTests
{
	// From the market: the cafe (business tab), the warehouse (industry tab), each confirmed where it lands.
	private static readonly string[] TwoBuildersAtWork =
	{
		"wait 1", "tap MarketButton", "wait 1", "tap 596 290", "wait 1", "drag 640 140 640 420", "wait 1", "tap ConfirmButton", "wait 1",
		"tap MarketButton", "wait 1", "tap 726 290", "wait 1", "drag 640 140 640 420", "wait 1", "tap ConfirmButton", "wait 1"
	};

	// The out-of-resources dialog's price, at least 1.
	private static int Price(string screen)
	{
		Match price = Regex.Match(screen, @"label CostLabel ""(\d+)""");
		Assert.True(price.Success, screen);
		Assert.True(int.Parse(price.Groups[1].Value) >= 1, screen);
		return int.Parse(price.Groups[1].Value);
	}

	[Fact]
	public void AMarketBuildingWithBothBuildersAtWorkFreesOneForPremiumCurrencyAndIsPlaced()
	{
		List<string> commands = new List<string>(TwoBuildersAtWork);
		// The guild hall (industry tab), a third job.
		commands.AddRange(new[] { "screen", "tap MarketButton", "wait 1", "tap 726 290", "wait 1", "drag 850 140 640 420", "wait 1", "screen",
			"tap BuyButton", "wait 1", "screen", "tap ConfirmButton", "wait 1", "screen", "quit" });
		HostRun run = HostRun.Start(HostRun.NewDataFolder(), commands.ToArray());
		Assert.DoesNotContain("[Exception]", run.Log);
		Assert.DoesNotContain("no builders are available", run.Log);
		List<string> screens = run.Screens();
		Assert.Equal(4, screens.Count);

		Assert.Contains(@"label BuildersAmount ""0""", screens[0]);
		Assert.Contains("pick Pick_RushableProgress over BusinessSequence", screens[0]);
		// No placement yet: the dialog offers a builder for the price of rushing the cafe.
		Assert.Contains(@"label MissingItemsLabel ""1 Builder_name""", screens[1]);
		int price = Price(screens[1]);
		Assert.DoesNotContain("world GuildHall_L1", screens[1]);
		// Paid: the cafe is finished and the guild hall is being placed, then stands paid for.
		Assert.DoesNotContain("over BusinessSequence", screens[2]);
		Assert.Contains("world GuildHall_L1 ", screens[2]);
		Assert.Contains("button ConfirmButton at", screens[2]);
		Assert.Contains("world GuildHall_L1 ", screens[3]);
		Assert.Equal(HostRun.Hud(screens[0], "HC") - price, HostRun.Hud(screens[3], "HC"));
		Assert.Equal(HostRun.Hud(screens[0], "Coins") - 100, HostRun.Hud(screens[3], "Coins"));
	}

	[Fact]
	public void AnUpgradeWithBothBuildersAtWorkFreesOneForPremiumCurrencyAndStarts()
	{
		List<string> commands = new List<string>(TwoBuildersAtWork);
		commands.AddRange(new[] { "screen", "tap House_L1", "wait 1", "tap UpgradeButton", "wait 1", "tap PurchaseButton", "wait 1", "screen",
			"tap BuyButton", "wait 1", "screen", "quit" });
		HostRun run = HostRun.Start(SavedCity.FromTestBlob("UpgradeCity.txt"), commands.ToArray());
		Assert.DoesNotContain("[Exception]", run.Log);
		List<string> screens = run.Screens();
		Assert.Equal(3, screens.Count);

		Assert.Contains(@"label MissingItemsLabel ""1 Builder_name""", screens[1]);
		Assert.Contains("world House_L1 ", screens[1]);
		// Paid: the cafe is finished and the house is rebuilt as its next level for its coins.
		Assert.Equal(HostRun.Hud(screens[0], "HC") - Price(screens[1]), HostRun.Hud(screens[2], "HC"));
		Assert.Equal(HostRun.Hud(screens[0], "Coins") - 150, HostRun.Hud(screens[2], "Coins"));
		Assert.DoesNotContain("over BusinessSequence", screens[2]);
		Assert.DoesNotContain("world House_L1 ", screens[2]);
		Assert.Contains("world House_L2 ", screens[2]);
	}

	[Fact]
	public void WithoutThePremiumCurrencyToFreeABuilderTheMarketBuildingAndTheUpgradeAreRefused()
	{
		using (InProcessGame game = new InProcessGame(SavedCity.FromTestBlob("UpgradeCity.txt")))
		{
			game.Run(TwoBuildersAtWork);
			HardCurrencyHelper.RemoveHC(HardCurrencyHelper.GetHCCount(), "test");
			game.Run("tap MarketButton", "wait 1", "tap 726 290", "wait 1", "drag 850 140 640 420", "wait 1");
			Assert.Contains(@"label MissingItemsLabel ""1 Builder_name""", game.Screen());
			game.Run("tap BuyButton", "wait 1");
			string refused = game.Screen();
			Assert.Contains("dialog IAPDialog", refused);
			Assert.DoesNotContain("world GuildHall_L1", refused);
			Assert.Equal(0, HardCurrencyHelper.GetHCCount());
			Assert.Equal(0, BuilderManager.Instance.BuildersAvailable);

			game.Run("tap CloseButton", "wait 1");
			game.Screen();
			game.Run("tap House_L1", "wait 1");
			game.Screen();
			game.Run("tap UpgradeButton", "wait 1");
			game.Screen();
			game.Run("tap PurchaseButton", "wait 1");
			Assert.Contains(@"label MissingItemsLabel ""1 Builder_name""", game.Screen());
			game.Run("tap BuyButton", "wait 1");
			refused = game.Screen();
			Assert.Contains("dialog IAPDialog", refused);
			Assert.Contains("world House_L1 ", refused);
			Assert.Equal(0, HardCurrencyHelper.GetHCCount());
			Assert.Equal(0, BuilderManager.Instance.BuildersAvailable);
		}
	}

	[Fact]
	public void TheHudsBuilderButtonBuysAThirdBuilderForTheUpgradesPrice()
	{
		string data = HostRun.NewDataFolder();
		HostRun run = HostRun.Start(data, "wait 1", "screen", "tap BuilderButton", "wait 1", "screen", "tap BuyButton", "wait 1", "screen", "quit");
		Assert.DoesNotContain("[Exception]", run.Log);
		List<string> screens = run.Screens();
		Assert.Equal(3, screens.Count);

		Assert.Contains(@"label BuildersAmount ""2""", screens[0]);
		Assert.Contains(@"label BuildersCap ""2""", screens[0]);
		Assert.Contains("dialog BuyBuilderDialog", screens[1]);
		Assert.Contains(@"label CostLabel ""20 HC_name""", screens[1]);
		Assert.Equal(HostRun.Hud(screens[0], "HC") - 20, HostRun.Hud(screens[2], "HC"));
		Assert.Contains(@"label BuildersAmount ""3""", screens[2]);
		Assert.Contains(@"label BuildersCap ""3""", screens[2]);

		string again = HostRun.Start(data, "wait 1", "screen", "quit").Output;
		Assert.Contains(@"label BuildersAmount ""3""", again);
		Assert.Contains(@"label BuildersCap ""3""", again);
	}
}
