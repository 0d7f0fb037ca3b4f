// The store, in the test process (only a test may make the billing stand-in pay): the store dialog's card tapped
// as a player taps it, first unpaid, then paid.
using UnityEngine;
using Xunit;

public class StoreTests
{
	[Fact]
	public void APaidPackFromTheStoreDialogGrantsItsCashOnce()
	{
		using (InProcessGame game = new InProcessGame(HostRun.NewDataFolder()))
		{
			for (int i = 0; i < 600 && !InAppPurchaseInitializer.Initialized; i++) EngineLoop.Frame();
			Assert.True(InAppPurchaseInitializer.Initialized);
			IInventory cash = SVInventoryManager.Instance.GetInventory("Currency");
			int before = cash.GetCount("HC");
			IAPDialog.TryOpenIAPDialog(IAPDialog.ViewReason.HUD);
			game.Run("wait 1");
			Assert.Contains(@"label NormalPrice ""$4.99""", game.Screen());

			// Unpaid (the stand-in's answer unless a test says otherwise): nothing is granted.
			game.Run("tap cash_slot_1", "wait 2");
			Assert.Equal(before, cash.GetCount("HC"));
			game.Screen();
			game.Run("tap Button0");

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
