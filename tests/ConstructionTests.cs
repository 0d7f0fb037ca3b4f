// Construction and upgrades in a saved level-2 city past the tutorial (src/Resources/TestBlobs/UpgradeCity.txt): the
// house upgraded through its core dialog is rebuilt as its next level by a builder, and rushes are paid in premium
// currency. Ruined festival grounds are rebuilt for their cost; short of it, a builder is billed only when none is free.
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class ConstructionTests
{
	[Fact]
	public void AnUpgradeTakesItsCostAndTheNextLevelStandsInItsPlaceAndARushSpendsPremiumCurrency()
	{
		HostRun run = HostRun.Start(SavedCity.FromTestBlob("UpgradeCity.txt"),
			"tap House_L1", "wait 1", "screen",
			"tap UpgradeButton", "wait 1", "screen",
			"tap PurchaseButton", "wait 1", "screen",
			"tap Pick_RushableProgress", "wait 1", "screen",
			"tap RushButton", "wait 1", "screen",
			"quit");
		Assert.DoesNotContain("[Exception]", run.Log);
		List<string> screens = run.Screens();
		Assert.Equal(5, screens.Count);

		Assert.Contains("dialog CoreDialog", screens[1]);
		Assert.Contains(@"label CostLabel ""150 Coins_name""", screens[1]);
		Assert.Contains("world House_L1 House_L1 at (640,360)", screens[1]);

		// The coins are taken and the next level stands where the house stood, under construction.
		Assert.Equal(HostRun.Hud(screens[1], "Coins") - 150, HostRun.Hud(screens[2], "Coins"));
		Assert.DoesNotContain("world House_L1", screens[2]);
		Assert.Contains("world House_L2 House_L2 at (640,360)", screens[2]);
		Assert.Contains("pick Pick_RushableProgress over CivicSequence", screens[2]);

		// Its progress pick opens the bar with the rush and its price; the rush spends it and ends the work.
		Assert.Contains("button RushButton", screens[3]);
		Match price = Regex.Match(screens[3], @"label RushAmount ""(\d+)""");
		Assert.True(price.Success, screens[3]);
		Assert.Equal(HostRun.Hud(screens[3], "HC") - int.Parse(price.Groups[1].Value), HostRun.Hud(screens[4], "HC"));
		Assert.DoesNotContain("Pick_RushableProgress", screens[4]);
		Assert.Contains("world House_L2 House_L2 at (640,360)", screens[4]);
		// The upgrade's reward: 10 XP.
		Assert.Equal(HostRun.Hud(screens[1], "Xp") + 10, HostRun.Hud(screens[4], "Xp"));
	}

	[Fact]
	public void ABuilderWorksThroughTheStagesAndReturnsWhileARushWithoutPremiumCurrencyIsRefused()
	{
		using (InProcessGame game = new InProcessGame(SavedCity.FromTestBlob("UpgradeCity.txt")))
		{
			game.Run("wait 1");
			Assert.Equal(2, BuilderManager.Instance.BuildersAvailable);
			game.Screen();
			game.Run("tap House_L1", "wait 1");
			game.Screen();
			game.Run("tap UpgradeButton", "wait 1");
			game.Screen();
			game.Run("tap PurchaseButton", "wait 1");

			// The builder took the job and the build stage runs.
			ConstructableBuilding house = GameObject.Find("House_L2").GetComponent<ConstructableBuilding>();
			Transform stages = house.ConstructionSequenceInstance.transform;
			Assert.Equal(1, BuilderManager.Instance.BuildersAvailable);
			Assert.True(house.Active);
			Assert.True(stages.Find("Build").GetComponent<BuildConstructionStage>().Active);

			// Without premium currency the rush is refused: the out-of-resources toast names the price.
			HardCurrencyHelper.RemoveHC(HardCurrencyHelper.GetHCCount(), "test");
			game.Screen();
			game.Run("tap Pick_RushableProgress", "wait 1");
			game.Screen();
			game.Run("tap RushButton", "wait 1");
			string refused = game.Screen();
			Match price = Regex.Match(refused, @"label RushAmount ""(\d+)""");
			Assert.True(price.Success, refused);
			Assert.Contains(@"label ToastDescription """ + price.Groups[1].Value + @" HC_name""", refused);
			Assert.Equal(0, HardCurrencyHelper.GetHCCount());
			Assert.True(stages.Find("Build").GetComponent<BuildConstructionStage>().Active);
			Assert.Equal(1, BuilderManager.Instance.BuildersAvailable);

			// The build ends after its 30 seconds, the builder is back and the building stands finished.
			game.Run("wait 31");
			Assert.False(house.Active);
			Assert.Equal(2, BuilderManager.Instance.BuildersAvailable);
			Assert.DoesNotContain("Pick_RushableProgress", game.Screen());
		}
	}

	[Fact]
	public void RuinedFestivalGroundsAreRebuiltForTheirCostByABuilderAndTheRebuildIsAnnounced()
	{
		// A saved city whose festival grounds were never rebuilt (FestivalCity with the rebuild moment cleared).
		using (InProcessGame game = new InProcessGame(SavedCity.FromTestBlob("RuinedFestivalCity.txt")))
		{
			List<string> rebuilt = new List<string>();
			RebuildableBuilding.BuildingRebuiltHandler onRebuilt = (building, costs, time) =>
				rebuilt.Add(building.name + " " + costs[0].amount + " " + costs[0].item + " " + time);
			RebuildableBuilding.BuildingRebuilt += onRebuilt;
			try
			{
				game.Run("wait 3");
				int builders = BuilderManager.Instance.BuildersAvailable;
				game.Screen();
				game.Run("tap Festival_Fair", "wait 1");
				string offer = game.Screen();
				Assert.Matches(@"dialog CityUnlockPreReqDialog\n(  .*\n)*  label TimerLabel ""1h""", offer);
				Assert.Contains(@"label CostAmount ""500""", offer);
				game.Run("tap PurchaseButton", "wait 1");

				// The 500 coins are taken, a builder works on the grounds for their hour, and listeners hear of it.
				string rebuilding = game.Screen();
				Assert.Equal(HostRun.Hud(offer, "Coins") - 500, HostRun.Hud(rebuilding, "Coins"));
				Assert.Contains("pick Pick_RushableProgress over Festival_Fair", rebuilding);
				Assert.Equal(builders - 1, BuilderManager.Instance.BuildersAvailable);
				Assert.Equal(new[] { "Festival_Fair 500 Coins 3600" }, rebuilt);
				Assert.Equal(SimCity.FestivalState.Rebuilding, Object.FindObjectOfType<FestivalBuilding>().festival.State);
			}
			finally
			{
				RebuildableBuilding.BuildingRebuilt -= onRebuilt;
			}
		}
	}

	[Fact]
	public void ARebuildShortOfCoinsAsksForABuilderOnlyWhenNoneIsFree()
	{
		// Both houses' upgrades (150 coins each) take the two builders; rushing one frees a builder.
		string[] upgrade = { "tap House_L1", "wait 1", "tap UpgradeButton", "wait 1", "tap PurchaseButton", "wait 1" };
		string[] rebuild = { "tap Festival_Fair", "wait 1", "tap PurchaseButton", "wait 1", "screen" };
		List<string> commands = new List<string> { "wait 3" };
		commands.AddRange(upgrade);
		commands.AddRange(upgrade);
		commands.AddRange(rebuild);
		commands.AddRange(new[] { "tap CloseButton", "wait 1", "tap Pick_RushableProgress", "wait 1", "tap RushButton", "wait 1" });
		commands.AddRange(rebuild);
		commands.AddRange(new[] { "tap BuyButton", "wait 1", "screen", "quit" });
		List<string> screens = HostRun.Start(SavedCity.FromTestBlob("RuinedFestivalCity.txt"), commands.ToArray()).Screens();

		Assert.Contains(@"label BuildersAmount ""0""", screens[0]);
		Assert.Contains(@"label MissingItemsLabel ""300 Coins_name 1 Builder_name""", screens[0]);
		// With a builder free only the coins are billed; buying them starts the rebuild and rushes no other job.
		Assert.Contains(@"label BuildersAmount ""1""", screens[1]);
		Assert.Contains(@"label MissingItemsLabel ""300 Coins_name""", screens[1]);
		int price = int.Parse(Regex.Match(screens[1], @"label CostLabel ""(\d+)""").Groups[1].Value);
		Assert.Equal(HostRun.Hud(screens[1], "HC") - price, HostRun.Hud(screens[2], "HC"));
		Assert.Equal(0, HostRun.Hud(screens[2], "Coins"));
		Assert.Contains("pick Pick_RushableProgress over Festival_Fair", screens[2]);
		Assert.Contains("pick Pick_RushableProgress over CivicSequence", screens[2]);
		Assert.Contains(@"label BuildersAmount ""0""", screens[2]);
	}
}
