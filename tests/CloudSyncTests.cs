using System.IO;
using Xunit;

public class CloudSyncTests
{
	[Fact]
	public void TheSamePlayerOnASecondDeviceGetsTheCityFromTheCloud()
	{
		string first = HostRun.NewDataFolder();
		int coins;
		using (InProcessGame game = new InProcessGame(first))
		{
			coins = InventoryHelper.Currency.GetCount(InventoryHelper.COINS_ITEM_NAME) + 250;
			InventoryHelper.AddItem(InventoryHelper.COINS_ITEM_NAME, 250, "test");
			game.Run("wait 1");
		}

		// The second device signs in as the same player (its key and session) against the same servers,
		// with no save of its own.
		string second = HostRun.NewDataFolder();
		File.Copy(Path.Combine(first, "PlayerPrefs.txt"), Path.Combine(second, "PlayerPrefs.txt"));
		DataFolder.ShareServers(first, second);

		HostRun run = HostRun.Start(second, "wait 1", "quit");
		Assert.Contains("cloud sync Downloaded", run.Log);
		Assert.Contains("loading the saved city", run.Log);
		Assert.Equal(coins, SavedCity.Detail(second, "Coins"));
	}

	[Fact]
	public void WhenBothDevicesPlayedThePlayerChoosesWhichCityToKeep()
	{
		string first = HostRun.NewDataFolder();
		using (InProcessGame game = new InProcessGame(first))
		{
			InventoryHelper.AddItem(InventoryHelper.COINS_ITEM_NAME, 250, "test");
			game.Run("wait 1");
		}
		string second = HostRun.NewDataFolder();
		File.Copy(Path.Combine(first, "PlayerPrefs.txt"), Path.Combine(second, "PlayerPrefs.txt"));
		DataFolder.ShareServers(first, second);
		HostRun.Start(second, "wait 1", "quit");
		int secondCoins = SavedCity.Detail(second, "Coins");

		// Back on the first device, whose save the second device's later one has overtaken.
		DataFolder.ShareServers(second, first);
		HostRun run = HostRun.Start(first, "wait 1", "screen", "tap RemoteButton", "wait 1", "quit");
		Assert.Contains("dialog CloudSyncDialog", run.Output);
		Assert.Contains("cloud sync Downloaded", run.Log);
		Assert.Equal(secondCoins, SavedCity.Detail(first, "Coins"));
	}
}
