using System.Collections.Generic;
using Xunit;

public class SaveTests
{
	[Fact]
	public void AnOrderStartedInOneRunIsThereAfterQuitAndRestart()
	{
		string data = HostRun.NewDataFolder();
		HostRun first = HostRun.Start(data,
			"tap Factory_L1", "wait 1", "screen",
			"tap ProductionOrderOption_Order_Goods_Small", "wait 1", "screen",
			"quit");
		string ordered = first.Screens()[1];
		Assert.Contains("button ProductionSlotRush_Slot_0", ordered);

		HostRun second = HostRun.Start(data, "screen", "tap Factory_L1", "wait 1", "screen", "quit");
		Assert.Contains("loading the saved city", second.Log);
		List<string> screens = second.Screens();
		// The coins the order took and the order still working in the factory's first slot.
		Assert.Equal(HostRun.Hud(ordered, "Coins"), HostRun.Hud(screens[0], "Coins"));
		Assert.Contains("button ProductionSlotRush_Slot_0", screens[1]);
		Assert.Equal(HostRun.Hud(ordered, "Coins"), SavedCity.Detail(data, "Coins"));
	}

	[Fact]
	public void CoinsAllSpentShowNoneAfterARestart()
	{
		// The festival grounds' rebuild takes all 500 coins; restarted, the HUD shows none, not a new city's 500.
		string data = SavedCity.FromTestBlob("RuinedFestivalCity.txt");
		HostRun.Start(data, "wait 3", "tap Festival_Fair", "wait 1", "tap PurchaseButton", "wait 1", "quit");
		Assert.Equal(0, SavedCity.Detail(data, "Coins"));
		Assert.Equal(0, HostRun.Hud(HostRun.Start(data, "wait 2", "screen", "quit").Screens()[0], "Coins"));
	}
}
