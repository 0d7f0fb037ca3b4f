using Xunit;

public class SaveTests
{
	[Fact]
	public void CoinsEarnedInOneRunAreThereAfterQuitAndRestart()
	{
		string data = HostRun.NewDataFolder();
		int coins;
		using (InProcessGame game = new InProcessGame(data))
		{
			coins = InventoryHelper.Currency.GetCount(InventoryHelper.COINS_ITEM_NAME) + 250;
			InventoryHelper.AddItem(InventoryHelper.COINS_ITEM_NAME, 250, "test");
			game.Run("wait 1");
		}

		HostRun second = HostRun.Start(data, "wait 1", "quit");
		Assert.Contains("loading the saved city", second.Log);
		// Written at the second quit from the restored inventory.
		Assert.Equal(coins, SavedCity.Detail(data, "Coins"));
	}
}
