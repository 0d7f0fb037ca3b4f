// Features unlock through the game's own sequences as a player reaches them (src/Resources/Sequences): the first
// tutorial shows the goals, level 2 unlocks upgrades and the visitor train, level 3 the hearts.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Xunit;

public class UnlockTests
{
	private static JsonElement Flags(string data)
	{
		return SavedCity.Read(data).GetProperty("Components").GetProperty("Inventory_Flags").GetProperty("items");
	}

	[Fact]
	public void TheSecondHouseLevelsANewCityUpWhichUnlocksUpgradesAndTheHouseIsUpgraded()
	{
		string data = HostRun.NewDataFolder();
		Assert.True(Flags(data).TryGetProperty("HUD_Goals", out _));
		Assert.False(Flags(data).TryGetProperty("HUD_Inventory", out _));

		// A second house from the market completes the first goal; its reward brings level 2. (The goal's peep introduces
		// it first; the level-up comes before the goal's newspaper, whose AcceptButton closes it.)
		// Then the upgrade's XP, the goods goal's and a cafe's bring level 3 while the city has its first job (the level's
		// second job finds none to make), and level 3 shows the hearts.
		HostRun run = HostRun.Start(data, HostRun.ToLevelTwo.Concat(new[] { "tap House_L1", "wait 1", "tap UpgradeButton", "wait 1",
			"tap PurchaseButton", "wait 1", "screen", "tap Factory_L1", "wait 1", "tap ProductionOrderOption_Order_Goods_Small", "wait 1",
			"tap ProductionSlotRush_Slot_0", "wait 1", "tap CloseButton", "wait 1", "tap GoalsButton", "wait 2", "tap CollectButton", "wait 2",
			"tap CloseButton", "wait 1", "tap MarketButton", "wait 1", "tap 596 290", "wait 1", "drag 640 140 750 550", "wait 1",
			"tap ConfirmButton", "wait 35", "screen", "quit" }).ToArray());
		Assert.DoesNotContain("[Exception]", run.Log);
		List<string> screens = run.Screens();
		Assert.Contains("world House_L2 ", screens[0]);
		JsonElement flags = Flags(data);
		Assert.True(flags.TryGetProperty("HUD_Inventory", out _));
		Assert.True(flags.TryGetProperty("HUD_Social", out _));
		Assert.Contains(@"label LevelAmount ""3""", screens[1]);
		Assert.Contains("label HeartsAmount", screens[1]);
		Assert.True(flags.TryGetProperty("HUD_Hearts", out _));

		// A city at level 4 has the hearts too, a moment after it loads.
		data = SavedCity.FromTestBlob("ProjectsCity.txt");
		HostRun.Start(data, "wait 2", "quit");
		Assert.True(Flags(data).TryGetProperty("HUD_Hearts", out _));
	}
}
