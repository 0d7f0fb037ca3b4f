// Production orders at the starting city's factory, from the host: its dialog, an order that finishes after its time
// and is collected, one the player cannot pay for, a rush that lets the next queued order start, and an extra slot
// bought with premium currency.
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Xunit;

public class ProductionTests
{
	[Fact]
	public void AnOrderFinishesAfterItsTimeAndItsGoodsLandInInventoryWhileOneWithoutTheCoinsIsRefused()
	{
		HostRun run = HostRun.Start(HostRun.NewDataFolder(),
			"tap Factory_L1", "wait 1", "screen",
			"tap ProductionOrderOption_Order_Goods_Small", "wait 1", "screen",
			"wait 31", "screen",
			"tap ProductionSlot_Slot_1", "wait 2", "screen",
			"tap ProductionOrderOption_Order_Goods_Crate", "wait 1", "screen",
			"tap OORToast", "wait 1", "screen",
			"quit");
		Assert.DoesNotContain("[Exception]", run.Log);
		List<string> screens = run.Screens();
		Assert.Equal(6, screens.Count);

		// The factory's dialog lists its orders with their costs and times, and its two empty slots.
		Assert.Contains("dialog ProductionBuildingDialog", screens[0]);
		Assert.Contains("button ProductionOrderOption_Order_Goods_Small", screens[0]);
		Assert.Contains(@"label TimeLabel ""30s""", screens[0]);
		Assert.Contains("button ProductionSlot_Slot_1", screens[0]);

		// The order takes its 5 coins and works in the first slot.
		Assert.Equal(HostRun.Hud(screens[0], "Coins") - 5, HostRun.Hud(screens[1], "Coins"));
		Assert.Matches(@"label TimeLabel ""2\ds"" at \(340,", screens[1]);

		// After its time it is done and moves behind the free slot; a tap on it collects 3 goods into the inventory.
		Assert.Contains("sprite Collect production_slot_collect at (490,", screens[2]);
		Assert.Equal(HostRun.Hud(screens[0], "Goods"), HostRun.Hud(screens[2], "Goods"));
		Assert.Equal(HostRun.Hud(screens[0], "Goods") + 3, HostRun.Hud(screens[3], "Goods"));
		Assert.DoesNotContain("sprite Collect ", screens[3]);
		// The emptied slots show no order's name.
		Assert.DoesNotMatch(@"sprite ProductionSlot_Slot_\d production_slot_bg[^\n]*\n  label Name", screens[3]);

		// 2000 coins are more than the player has: no order starts, the out-of-resources toast names the cost,
		// and a tap on it opens the dialog that offers the missing coins for premium currency.
		Assert.Equal(HostRun.Hud(screens[3], "Coins"), HostRun.Hud(screens[4], "Coins"));
		Assert.DoesNotContain("ProductionSlotRush_Slot_", screens[4]);
		Assert.Contains(@"label ToastDescription ""2000 Coins_name""", screens[4]);
		Assert.Contains("dialog OutOfResourcesDialog", screens[5]);
		Assert.Contains(@"label MissingItemsLabel """ + (2000 - HostRun.Hud(screens[4], "Coins")) + " Coins_name", screens[5]);
		Assert.Contains("button BuyButton", screens[5]);
	}

	[Fact]
	public void RushingTheWorkingOrderStartsTheQueuedOneAtOnce()
	{
		HostRun run = HostRun.Start(HostRun.NewDataFolder(),
			"tap Factory_L1", "wait 1", "screen",
			"tap ProductionOrderOption_Order_Goods_Small", "wait 1",
			"tap ProductionOrderOption_Order_Goods_Small", "wait 1", "screen",
			"tap ProductionSlotRush_Slot_0", "wait 1", "screen",
			"tap ProductionSlot_Slot_1", "wait 2", "screen",
			"quit");
		Assert.DoesNotContain("[Exception]", run.Log);
		List<string> screens = run.Screens();
		Assert.Equal(4, screens.Count);

		// The second order waits behind the first.
		Assert.Contains("sprite Queued production_slot_queued", screens[1]);
		// The rush (free while the tutorial runs) finishes the first and the second starts its full time at once.
		Assert.DoesNotContain("sprite Queued ", screens[2]);
		Assert.Matches(@"label TimeLabel ""2[89]s"" at \(340,", screens[2]);
		Assert.Contains("sprite Collect production_slot_collect at (490,", screens[2]);
		Assert.Equal(HostRun.Hud(screens[0], "HC"), HostRun.Hud(screens[2], "HC"));
		Assert.Equal(HostRun.Hud(screens[0], "Goods") + 3, HostRun.Hud(screens[3], "Goods"));
	}

	[Fact]
	public void AnExtraSlotBoughtWithPremiumCurrencyHoldsAThirdOrderAndTheNextCostsMore()
	{
		string data = HostRun.NewDataFolder();
		HostRun run = HostRun.Start(data,
			"tap Factory_L1", "wait 1", "screen",
			"tap ProductionSlot_Slot_2", "wait 1", "screen",
			"tap ProductionOrderOption_Order_Goods_Small", "wait 1", "tap ProductionOrderOption_Order_Goods_Small", "wait 1",
			"tap ProductionOrderOption_Order_Goods_Small", "wait 1", "screen",
			"quit");
		Assert.DoesNotContain("[Exception]", run.Log);
		List<string> screens = run.Screens();

		// Factory_L1 has two slots and two to buy; the first extra slot costs the factor (10) in premium currency.
		Assert.Matches(@"sprite ProductionSlot_Slot_2 production_slot_bg at \(640,230\)\n  label CostLabel ""10""", screens[0]);
		Assert.Equal(HostRun.Hud(screens[0], "HC") - 10, HostRun.Hud(screens[1], "HC"));
		Assert.Matches(@"sprite ProductionSlot_Slot_2 production_slot_bg at \(640,230\)\n  sprite Empty", screens[1]);
		Assert.Matches(@"sprite ProductionSlot_Slot_3 production_slot_bg at \(790,230\)\n  label CostLabel ""20""", screens[1]);
		// The factory queues its orders: the first works, the second and third wait, the third in the bought slot.
		Assert.Matches(@"sprite ProductionSlot_Slot_0 production_slot_bg at \(340,230\)\n  label Name ""Order_Goods_Small""[^\n]*\n  label TimeLabel", screens[2]);
		Assert.Matches(@"sprite ProductionSlot_Slot_2 production_slot_bg at \(640,230\)\n  label Name ""Order_Goods_Small""[^\n]*\n  sprite Queued", screens[2]);
		Assert.Equal(HostRun.Hud(screens[1], "Coins") - 15, HostRun.Hud(screens[2], "Coins"));
		Assert.Equal(1, SavedCity.Read(data).GetProperty("Components").GetProperty("ProductionBuildingManager").GetProperty("es").GetProperty("Factory_L1").GetInt32());
	}
}
