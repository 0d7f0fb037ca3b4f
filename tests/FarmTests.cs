// A farm from the host: bought and placed from the market's industry tab, its two plots grow at once, a third order
// is refused, the goods are collected by the order's amount and half again with the FARM_GOODS decoration beside the
// farm, and a neighbour who visits the farm's city gets its goods reward.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Xunit;

public class FarmTests
{
	[Fact]
	public void AFarmsPlotsGrowAtOnceTheDecorationAddsGoodsAndAVisitorGetsGoods()
	{
		string data = HostRun.NewDataFolder();
		HostRun run = HostRun.Start(data,
			"wait 1", "tap MarketButton", "wait 1", "tap 726 290", "wait 1", "drag 430 140 640 450", "wait 1",
			"drag 668 469 668 462", "wait 1", "tap ConfirmButton", "wait 25",
			"tap Farm_L1", "wait 1", "tap ProductionOrderOption_Order_Farm_Crops", "wait 1", "tap ProductionOrderOption_Order_Farm_Crops", "wait 1", "screen",
			"tap ProductionOrderOption_Order_Farm_Crops", "wait 1", "screen",
			"wait 60", "tap ProductionSlot_Slot_0", "wait 2", "screen",
			// The FARM_GOODS decoration from the decoration tab (its card shows its boost), moved beside the farm.
			"tap CloseButton", "wait 1", "tap MarketButton", "wait 1", "tap 854 290", "wait 1", "tap 745 140", "wait 1", "drag 745 140 720 460", "wait 1",
			"drag 659 484 704 508", "wait 1", "tap ConfirmButton", "wait 1", "screen",
			"tap Farm_L1", "wait 2", "screen", "quit");
		Assert.DoesNotContain("[Exception]", run.Log);
		List<string> screens = run.Screens();

		// Both orders work at once (the factory queues its second), each in its own slot.
		Assert.Matches(@"sprite ProductionSlot_Slot_0 [^\n]*\n  label Name ""Order_Farm_Crops""[^\n]*\n  label TimeLabel ""5\ds""", screens[0]);
		Assert.Matches(@"sprite ProductionSlot_Slot_1 [^\n]*\n  label Name ""Order_Farm_Crops""[^\n]*\n  label TimeLabel ""5\ds""", screens[0]);
		// Its two slots are full: the third order takes no coins.
		Assert.Contains(@"label FlyOffText ""OutOfSlots_industry""", screens[1]);
		Assert.Equal(HostRun.Hud(screens[0], "Coins"), HostRun.Hud(screens[1], "Coins"));
		// The first collect gives the order's 4 goods and empties its slot; the second, with the decoration's 50% beside
		// the farm, 6.
		Assert.Equal(HostRun.Hud(screens[0], "Goods") + 4, HostRun.Hud(screens[2], "Goods"));
		Assert.Matches(@"sprite ProductionSlot_Slot_0 [^\n]*\n  sprite Empty", screens[2]);
		Assert.Contains("world Deco_Scarecrow", screens[3]);
		Assert.Contains("pick Pick_CollectGoods over Farm_L1", screens[3]);
		Assert.Equal(HostRun.Hud(screens[2], "Goods") + 6, HostRun.Hud(screens[4], "Goods"));

		// The visitor taps the farm's and the factory's picks: a new neighbour's farm gives twice VisitActionGoodsDrop (2),
		// granted at the visitor's home.
		string store = HostRun.NewPlayerFolder();
		VisitTests.NeighbourPlaying(store, data);
		string visitorData = HostRun.NewDataFolder();
		int goods = Goods(visitorData);
		HostRun visitor = HostRun.StartWithStore(visitorData, store, VisitTests.OpenNeighboursProfile.Concat(new[]
		{
			"tap VisitButton", "wait 2", "screen", "tap Pick_VisitAction", "wait 1", "tap Pick_VisitAction", "wait 1", "tap ExitVisitButton", "wait 6", "quit",
		}).ToArray());
		Assert.Contains("pick Pick_VisitAction over Farm_L1", visitor.Screens()[2]);
		Assert.Equal(goods + 4, Goods(visitorData));
	}

	private static int Goods(string data)
	{
		return SavedCity.Read(data).GetProperty("Components").GetProperty("Inventory_Currency").GetProperty("items").GetProperty("Goods").GetInt32();
	}
}
