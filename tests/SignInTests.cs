using UnityEngine;
using Xunit;

public class SignInTests
{
	[Fact]
	public void SigningInAsAnotherPlayerAsksWhichCityToKeepAndKeepingThisOneTakesTypingDelete()
	{
		// This device plays player A, who has earned 250 coins.
		string device = HostRun.NewDataFolder();
		int coins;
		using (InProcessGame game = new InProcessGame(device))
		{
			coins = InventoryHelper.Currency.GetCount(InventoryHelper.COINS_ITEM_NAME) + 250;
			InventoryHelper.AddItem(InventoryHelper.COINS_ITEM_NAME, 250, "test");
			game.Run("wait 1");
		}
		string playerA = DataFolder.GetPref(device, "SVGameManager.PlayerId");
		Assert.NotNull(playerA);

		// Player B starts a city elsewhere; then this device signs in with B's key.
		string elsewhere = HostRun.NewDataFolder();
		DataFolder.ShareServers(device, elsewhere);
		HostRun.Start(elsewhere, "quit");
		DataFolder.ShareServers(elsewhere, device);
		DataFolder.SetPref(device, "WellezoUserKey", DataFolder.GetPref(elsewhere, "WellezoUserKey"));

		using (InProcessGame game = new InProcessGame(device))
		{
			Assert.Contains("dialog AuthBlobChoiceDialog", game.Screen());
			game.Run("tap LocalButton");
			Assert.Contains("dialog AuthBlobDeleteConfirmDialog", game.Screen());

			// A wrong word leads back to the choice.
			Object.FindObjectOfType<UIInput>().value = "keep";
			game.Run("tap ConfirmButton");
			Assert.Contains("dialog AuthBlobChoiceDialog", game.Screen());
			game.Run("tap LocalButton");
			Assert.Contains("dialog AuthBlobDeleteConfirmDialog", game.Screen());
			Object.FindObjectOfType<UIInput>().value = "delete";
			game.Run("tap ConfirmButton", "wait 2");

			string screen = game.Screen();
			Assert.DoesNotContain("dialog AuthBlob", screen);
			Assert.Contains("label CoinsAmount \"" + coins + "\"", screen);
			Assert.Equal(playerA, SVGameManager.PlayerIDString);
		}

		// B's key now signs this device in as A, without asking.
		HostRun next = HostRun.Start(device, "quit");
		Assert.Contains("signed in as player " + playerA, next.Log);
		Assert.Equal(coins, SavedCity.Detail(device, "Coins"));
	}
}
