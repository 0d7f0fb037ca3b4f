// The store. The game opens it from the HUD's store button and when a premium-currency spend finds too little
// (HardCurrencyHelper -> IAPDialog, reason OOR): here a factory order the player cannot pay for, whose missing coins
// are bought for premium currency twice, the second time with too little. From the host the purchase is answered
// unpaid; in the test process (only a test may make the billing stand-in pay) it is paid.
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class StoreTests
{
	private static readonly string[] OpenStore =
	{
		"tap Factory_L1", "wait 1", "screen",
		"tap ProductionOrderOption_Order_Goods_Crate", "wait 1", "screen", "tap OORToast", "wait 1", "screen", "tap BuyButton", "wait 2",
		"tap ProductionOrderOption_Order_Goods_Crate", "wait 1", "screen", "tap OORToast", "wait 1", "screen", "tap BuyButton", "wait 2",
	};

	[Fact]
	public void TheStoreShowsTheCataloguesPacksAndAnUnpaidPurchaseGrantsNothing()
	{
		string data = HostRun.NewDataFolder();
		List<string> commands = new List<string>(OpenStore);
		commands.AddRange(new[] { "screen", "tap cash_slot_1", "wait 3", "screen", "tap Button0", "wait 1", "screen", "quit" });
		HostRun run = HostRun.Start(data, commands.ToArray());
		Assert.DoesNotContain("[Exception]", run.Log);
		List<string> screens = run.Screens().GetRange(5, 3);

		// The packs and prices of the store's catalogue.
		Assert.Contains("dialog IAPDialog", screens[0]);
		Assert.Contains(@"label GrantedItemAmount ""100""", screens[0]);
		Assert.Contains(@"label NormalPrice ""$0.99""", screens[0]);
		Assert.Contains(@"label GrantedItemAmount ""550""", screens[0]);
		Assert.Contains(@"label NormalPrice ""$4.99""", screens[0]);
		// 550 for $4.99 gives about 10% more cash a dollar than the base pack's 100 for $0.99.
		Assert.Contains(@"label PercentMoreLabel ""10% more""", screens[0]);
		Assert.Contains(@"label SalePrice ""$49.99""", screens[0]);
		Assert.Contains("button cash_slot_4", screens[0]);

		// Unpaid: the failure is shown and nothing is granted, also in the save.
		Assert.Contains(@"label Body ""IAPDialog_PurchaseFailed""", screens[1]);
		int hc = HostRun.Hud(screens[0], "HC");
		Assert.Equal(hc, HostRun.Hud(screens[2], "HC"));
		Assert.Contains("dialog IAPDialog", screens[2]);
		Assert.Equal(hc, SavedCity.Detail(data, "HC"));
	}

	[Fact]
	public void APaidPackGrantsItsCashOnce()
	{
		using (InProcessGame game = new InProcessGame(HostRun.NewDataFolder()))
		{
			for (int i = 0; i < 600 && !InAppPurchaseInitializer.Initialized; i++) EngineLoop.Frame();
			game.Run("wait 1", "tap StoreButton", "wait 1");
			IInventory cash = SVInventoryManager.Instance.GetInventory("Currency");
			int before = cash.GetCount("HC");

			// Paid: the 550 of cash_pack_2, once, also after the store is asked again on resume.
			GooglePlayBillingStandIn.PayNextPurchase();
			game.Screen();
			game.Run("tap cash_slot_1", "wait 3");
			game.Screen();
			game.Run("tap Button0", "wait 2");
			Assert.Equal(before + 550, cash.GetCount("HC"));
			EngineLoop.SendApplicationPause(true);
			EngineLoop.SendApplicationPause(false);
			game.Run("wait 5");
			Assert.Equal(before + 550, cash.GetCount("HC"));
		}
	}
}
