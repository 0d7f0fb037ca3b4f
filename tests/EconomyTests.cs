// The business economy from the host on a started city (a saved test city with a cafe beside the road): a
// harvest pays coins, a supplied business pays out after its timer and charges the specialist house beside it, whose
// collected drop pays coins and specialists; decorations raise harvests and population in their range; goods missing
// for a supply are bought with premium currency; XP past a level's requirement levels up. The inventory dialog, the
// caps, the key drop rates and the premium-currency confirmation in the test process.
using System.Collections.Generic;
using System.Text.Json;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class EconomyTests
{
	[Fact]
	public void TappingABusinessWhoseTimerHasRunOutCollectsItsCoins()
	{
		string data = SavedCity.FromTestBlob("EconomyCity.txt");
		HostRun run = HostRun.Start(data, "screen", "tap Cafe_L1", "wait 1", "screen", "quit");
		Assert.DoesNotContain("[Exception]", run.Log);
		List<string> screens = run.Screens();

		Assert.Contains("pick Pick_CollectCoins over Cafe_L1", screens[0]);
		Assert.Contains(@"label CoinsAmount ""500""", screens[0]);
		// The cafe's loot: 40 coins and 2 XP; it then waits to be supplied again.
		Assert.Contains(@"label CoinsAmount ""540""", screens[1]);
		Assert.Contains(@"label XpAmount ""2""", screens[1]);
		Assert.DoesNotContain("Pick_CollectCoins", screens[1]);
		Assert.Contains("pick Pick_FundWithGoods over Cafe_L1", screens[1]);
		Assert.Equal(540, SavedCity.Detail(data, "Coins"));
	}

	[Fact]
	public void ABusinessSuppliedWithGoodsPaysOutWhenItsTimerHasRunAndOneWithoutThemIsRefused()
	{
		// 8 goods: enough for one supply of the cafe (5), not for two.
		string data = SavedCity.FromTestBlob("EconomyCity.txt");
		HostRun run = HostRun.Start(data,
			"screen", "tap Cafe_L1", "wait 1",
			"screen", "tap Pick_FundWithGoods", "wait 1",
			"screen", "tap GoodsSupplyButton", "wait 1",
			"screen", "wait 100", "screen", "wait 21",
			"screen", "tap HarvestButton", "wait 1",
			"screen", "tap GoodsSupplyButton", "wait 1", "screen", "quit");
		Assert.DoesNotContain("[Exception]", run.Log);
		List<string> screens = run.Screens();

		// The supply pick opens the bar with the cafe's price (5 goods) and time (2 minutes).
		Assert.Contains("button GoodsSupplyButton", screens[2]);
		Assert.Contains(@"label SupplyAmount ""5""", screens[2]);
		Assert.Contains(@"label SupplyTime ""2m""", screens[2]);
		// Supplied: the goods are spent and the cafe works; nothing to collect before its 120 s.
		Assert.Contains(@"label GoodsAmount ""3""", screens[3]);
		Assert.Contains(@"label Status ""ActionBar_Working""", screens[3]);
		Assert.DoesNotContain("HarvestButton", screens[4]);
		Assert.Contains(@"label CoinsAmount ""540""", screens[4]);
		// Done: the bar offers the harvest, which pays the 40 coins.
		Assert.Contains("button HarvestButton", screens[5]);
		Assert.Contains(@"label CoinsAmount ""580""", screens[6]);
		Assert.Contains(@"label XpAmount ""4""", screens[6]);
		// 3 goods do not pay for another supply: nothing is spent and the out-of-resources toast names the price.
		Assert.Contains("button GoodsSupplyButton", screens[6]);
		Assert.Contains(@"label GoodsAmount ""3""", screens[7]);
		Assert.Contains(@"label ToastDescription ""5 Goods_name""", screens[7]);
		Assert.DoesNotContain("ActionBar_Working", screens[7]);
	}

	[Fact]
	public void ASupplyChargesTheHouseBesideTheBusinessAndATapOnTheChargedHouseCollectsItsSpecialistsAndCoins()
	{
		// A saved city with a specialist house (charge capacity 1) in the cafe's area; the cafe's supply charges it by 1.
		string data = SavedCity.FromTestBlob("HouseCity.txt");
		HostRun run = HostRun.Start(data,
			"tap Cafe_L1", "wait 1", "screen", "tap Pick_FundWithGoods", "wait 1", "screen",
			"tap GoodsSupplyButton", "wait 10",
			// A tap on open ground closes the bar.
			"tap 1100 300", "wait 1", "screen",
			"tap House_Pro", "wait 3", "screen", "quit");
		Assert.DoesNotContain("[Exception]", run.Log);
		List<string> screens = run.Screens();

		// Full: the house rolled its drop table and shows its collect pick.
		Assert.DoesNotContain("pick Pick_CollectSpecialist", screens[1]);
		Assert.Contains("pick Pick_CollectSpecialist over House_Pro", screens[2]);
		// The tap collects the drop: 20 coins and both specialists of Drops_HousePro.
		Assert.Equal(HostRun.Hud(screens[2], "Coins") + 20, HostRun.Hud(screens[3], "Coins"));
		Assert.DoesNotContain("Pick_CollectSpecialist", screens[3]);
		JsonElement specialists = SavedCity.Read(data).GetProperty("Components").GetProperty("Inventory_Specialists").GetProperty("items");
		Assert.Equal(1, specialists.GetProperty("Pro_Chef").GetInt32());
		Assert.Equal(1, specialists.GetProperty("Pro_Mechanic").GetInt32());
	}

	[Fact]
	public void GoodsMissingForASupplyAreBoughtWithPremiumCurrencyAndTheSupplyGoesAhead()
	{
		// 3 goods; the cafe's supply takes 5.
		HostRun run = HostRun.Start(SavedCity.FromTestBlob("ShortOfGoodsCity.txt"),
			"tap Cafe_L1", "wait 1", "screen", "tap Pick_FundWithGoods", "wait 1", "screen",
			"tap GoodsSupplyButton", "wait 1", "screen", "tap OORToast", "wait 1", "screen",
			"tap BuyButton", "wait 1", "screen", "quit");
		Assert.DoesNotContain("[Exception]", run.Log);
		List<string> screens = run.Screens();

		// The out-of-resources dialog offers the 2 missing goods for 2 premium currency (ConversionData_Goods).
		Assert.Matches(@"dialog OutOfResourcesDialog\n(  .*\n)*  label MissingItemsLabel ""2 Goods_name""(.*\n)*  label CostLabel ""2""", screens[3]);
		// Bought: the supply runs with all 5 goods.
		Assert.Equal(HostRun.Hud(screens[3], "HC") - 2, HostRun.Hud(screens[4], "HC"));
		Assert.Equal(0, HostRun.Hud(screens[4], "Goods"));
		Assert.Contains(@"label Status ""ActionBar_Working""", screens[4]);
		Assert.DoesNotContain("dialog OutOfResourcesDialog", screens[4]);
	}

	[Fact]
	public void ASpendOfFiftyOrMorePremiumCurrencyWaitsForTheConfirmDialog()
	{
		using (InProcessGame game = new InProcessGame(HostRun.NewDataFolder()))
		{
			HardCurrencyHelper.AddHC(100, "test");
			int hc = HardCurrencyHelper.GetHCCount();
			int spent = 0;
			HardCurrencyHelper.TryRemoveHC(49, "test", () => spent++);
			Assert.Equal(hc - 49, HardCurrencyHelper.GetHCCount());
			HardCurrencyHelper.TryRemoveHC(50, "test", () => spent++);
			game.Run("wait 1");
			string screen = game.Screen();
			Assert.Matches(@"dialog HCConfirmDialog\n(  .*\n)*  label AmountLabel ""50""", screen);
			Assert.Equal(1, spent);
			Assert.Equal(hc - 49, HardCurrencyHelper.GetHCCount());
			game.Run("tap ConfirmButton", "wait 1");
			Assert.Equal(2, spent);
			Assert.Equal(hc - 99, HardCurrencyHelper.GetHCCount());
			Assert.DoesNotContain("dialog HCConfirmDialog", game.Screen());
		}
	}

	[Fact]
	public void DecorationsRaiseTheCafesHarvestAndTheHousesPopulationInTheirRange()
	{
		// A park (+10% business coins) beside the cafe and a fountain (+20% population) beside the 5-population house.
		string data = SavedCity.FromTestBlob("ParkCity.txt");
		HostRun run = HostRun.Start(data, "screen", "tap Cafe_L1", "wait 1", "screen", "tap Deco_Park", "wait 1", "screen", "quit");
		Assert.DoesNotContain("[Exception]", run.Log);
		List<string> screens = run.Screens();

		// 40 coins and the park's 4.
		Assert.Equal(HostRun.Hud(screens[0], "Coins") + 44, HostRun.Hud(screens[1], "Coins"));
		// The park's range shows around it when it is selected.
		Assert.Contains(@"label Name ""Deco_Park_name""", screens[2]);
		Assert.DoesNotContain("aoe indicator", run.Log);
		JsonElement currency = SavedCity.Read(data).GetProperty("Components").GetProperty("Inventory_Currency").GetProperty("items");
		Assert.Equal(6, currency.GetProperty("Population").GetInt32());
	}

	[Fact]
	public void AKeyDropsLessOftenTheMoreOfTheNextStorageUpgradesKeysThePlayerHolds()
	{
		using (InProcessGame game = new InProcessGame(HostRun.NewDataFolder()))
		{
			// The specialists' next storage upgrade takes 4 Key_01; the key's drop rate runs from 25% (none held) down.
			IInventory items = SVInventoryManager.Instance.GetInventory("Items");
			Assert.Equal(0.25f, SpecialistSpawnerBuilding.GetDropRateForKey("Key_01"), 4);
			items.Add("Key_01", 2);
			Assert.Equal(0.1875f, SpecialistSpawnerBuilding.GetDropRateForKey("Key_01"), 4);
			items.Add("Key_01", 1);
			Assert.Equal(0.125f, SpecialistSpawnerBuilding.GetDropRateForKey("Key_01"), 4);
			items.Add("Key_01", 1);
			Assert.Equal(0f, SpecialistSpawnerBuilding.GetDropRateForKey("Key_01"));
			// A key the upgrade does not take never drops.
			Assert.Equal(0f, SpecialistSpawnerBuilding.GetDropRateForKey("Key_02"));
		}
	}

	[Fact]
	public void ASupplyRunEndedByItsTruckDoesNotCutTheNextOneShort()
	{
		using (InProcessGame game = new InProcessGame(SavedCity.FromTestBlob("EconomyCity.txt")))
		{
			FundableBuilding cafe = Object.FindObjectOfType<FundableBuilding>();
			HarvestableBuilding harvest = cafe.GetComponent<HarvestableBuilding>();
			game.Screen();
			game.Run("tap Cafe_L1", "wait 0.5");
			cafe.TryFund();
			Assert.True(cafe.IsFundingSequenceInProgress);
			// The supply truck delivers (InteractionSupplyBusiness) before the run's 6 s fallback.
			game.Run("wait 1");
			FundableBuilding.RaiseOnCompleteFundingSequence(cafe);
			Assert.False(cafe.IsFundingSequenceInProgress);

			// Rushed, collected and supplied again: this run lasts its own 6 s, not what was left of the first.
			SVInventoryManager.Instance.GetInventory("Currency").Add("Goods", 5);
			game.Run("wait 2");
			harvest.Rush();
			Assert.True(harvest.TryHarvest(false));
			cafe.TryFund();
			Assert.True(cafe.IsFundingSequenceInProgress);
			game.Run("wait 5");
			Assert.True(cafe.IsFundingSequenceInProgress);
			game.Run("wait 3");
			Assert.False(cafe.IsFundingSequenceInProgress);
		}
	}

	[Fact]
	public void XpPastTheNextLevelsRequirementLevelsUpAndTheDialogGrantsItsRewards()
	{
		// 8 XP; the cafe's harvest gives 2, and level 2 needs 10.
		string data = SavedCity.FromTestBlob("LevelUpCity.txt");
		HostRun run = HostRun.Start(data, "screen", "tap Cafe_L1", "wait 1", "screen", "tap CollectButton", "wait 1", "screen", "quit");
		Assert.DoesNotContain("[Exception]", run.Log);
		// The city's peeps dance while the dialog shows (their prefab maps the dance animation).
		Assert.DoesNotContain("[Error]", run.Log);
		List<string> screens = run.Screens();

		Assert.Contains(@"label LevelAmount ""1""", screens[0]);
		Assert.Contains(@"label LevelAmount ""2""", screens[1]);
		Assert.Matches(@"dialog LevelUpDialog\n(  .*\n)*  label LevelLabel ""2""", screens[1]);
		// Level 2's rewards (100 coins, 1 cash) and what it unlocks: the house's next level, the large order.
		Assert.Contains(@"label RewardAmount ""100""", screens[1]);
		Assert.Contains(@"label NameLabel ""Order_Goods_Large""", screens[1]);
		Assert.Contains(@"label CoinsAmount ""540""", screens[1]);
		Assert.DoesNotContain("dialog LevelUpDialog", screens[2]);
		Assert.Contains(@"label CoinsAmount ""640""", screens[2]);
		Assert.Contains(@"label HCAmount ""26""", screens[2]);
		Assert.Equal(2, SavedCity.Detail(data, "Level"));
	}

	[Fact]
	public void TheInventoryDialogListsTheSpecialistsAndAFullInventoryTakesNoMore()
	{
		using (InProcessGame game = new InProcessGame(HostRun.NewDataFolder()))
		{
			CappedInventory specialists = InventoryHelper.SpecialistInventory;
			int cap = specialists.GetTotalCap();
			List<string> full = new List<string>();
			SVGameNotifications.InventoryFullHandler onFull = (inventory, item) => full.Add(inventory + " " + item);
			SVGameNotifications.InventoryFull += onFull;

			specialists.Add("Pro_Chef", 3);
			Assert.Equal(cap - 3, specialists.CanAdd("Pro_Mechanic", cap));
			specialists.Add("Pro_Mechanic", cap);
			Assert.Equal(cap - 3, specialists.GetCount("Pro_Mechanic"));
			Assert.Equal(new[] { "Specialists Pro_Mechanic" }, full);
			Assert.Equal(0, specialists.CanAdd("Pro_Chef", 1));
			SVGameNotifications.InventoryFull -= onFull;

			SVUIManager.Instance.OpenDialogByProtoId("CityInventoryDialog");
			game.Run("wait 1");
			string screen = game.Screen();
			Assert.Contains("dialog CityInventoryDialog", screen);
			// A card per specialist item of the data (names show their localization keys), with its quantity, and
			// the total of the full inventory, through the string table's formats.
			Assert.Contains(@"label TitleLabel ""Specialists_name""", screen);
			Assert.Matches(@"label NameLabel ""Pro_Chef_name"" at \S+\n  label AmountLabel ""3""", screen);
			Assert.Matches(@"label NameLabel ""Pro_Mechanic_name"" at \S+\n  label AmountLabel """ + (cap - 3) + @"""", screen);
			Assert.Contains(@"label QuantityLabel """ + cap + "/" + cap + @"""", screen);
			Assert.Contains("button UpgradeButton", screen);

			// The storage upgrade: level 2 of the specialists' storage, for its three costs, raises the cap by 10.
			IInventory currency = SVInventoryManager.Instance.GetInventory("Currency");
			currency.Add("Permits", 2);
			IInventory items = SVInventoryManager.Instance.GetInventory("Items");
			items.Add("Key_01", 4);
			int coins = currency.GetCount("Coins");
			game.Run("tap UpgradeButton", "wait 1");
			screen = game.Screen();
			Assert.Matches(@"dialog CityInventoryUpgradeDialog\n(  .*\n)*  label FromAmountLabel """ + cap + @"""", screen);
			Assert.Contains(@"label ToAmountLabel """ + (cap + 10) + @"""", screen);
			game.Run("tap PurchaseButton", "wait 1");
			Assert.Equal(cap + 10, specialists.GetTotalCap());
			Assert.Equal(coins - 100, currency.GetCount("Coins"));
			Assert.Equal(0, currency.GetCount("Permits"));
			Assert.Equal(0, items.GetCount("Key_01"));
			Assert.Equal(10, specialists.CanAdd("Pro_Chef", 100));
			Assert.DoesNotContain("dialog City", game.Screen());
		}
	}

	[Fact]
	public void EachDropRateGetsTheColourOfItsRangeTheFirstIncluded()
	{
		using (InProcessGame game = new InProcessGame(HostRun.NewDataFolder()))
		{
			// Scene/Managers: 0-10 red, 10-20 orange, 20-100 green.
			Assert.Equal(new Color(0.85f, 0.2f, 0.2f, 1f), ColorLibrary.GetColorByDropRate(5f));
			Assert.Equal(new Color(0.95f, 0.6f, 0.1f, 1f), ColorLibrary.GetColorByDropRate(15f));
			Assert.Equal(new Color(0.2f, 0.7f, 0.2f, 1f), ColorLibrary.GetColorByDropRate(50f));
		}
	}


}
