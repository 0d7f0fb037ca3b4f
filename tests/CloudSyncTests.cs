using System.IO;
using Xunit;

public class CloudSyncTests
{
	[Fact]
	public void TheSamePlayerOnASecondDeviceGetsTheCityFromTheCloud()
	{
		string first = HostRun.NewDataFolder();
		using (InProcessGame game = new InProcessGame(first))
		{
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
		Assert.Equal(750, SavedCity.Detail(second, "Coins"));
	}

}
