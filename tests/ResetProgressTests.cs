using UnityEngine;
using Wellezo.Dravalin.ZLocalization;
using Xunit;

public class ResetProgressTests
{
	[Fact]
	public void TypingTheResetWordStartsANewCityAndAWrongWordDoesNot()
	{
		string data = HostRun.NewDataFolder();
		int newCity;
		using (InProcessGame game = new InProcessGame(data))
		{
			newCity = InventoryHelper.Currency.GetCount(InventoryHelper.COINS_ITEM_NAME);
			string earned = "label CoinsAmount \"" + (newCity + 250) + "\"";
			InventoryHelper.AddItem(InventoryHelper.COINS_ITEM_NAME, 250, "test");
			// The player leaves the app for a moment: the city is saved and uploaded.
			EngineLoop.SendApplicationPause(true);
			EngineLoop.SendApplicationPause(false);
			game.Run("wait 1");
			Assert.Contains(earned, game.Screen());

			SVUIManager.Instance.OpenDialogByProtoId("ResetProgressDialog");
			game.Run("wait 1");
			Assert.Contains("dialog ResetProgressDialog", game.Screen());

			Object.FindObjectOfType<ResetProgressDialog>().Input.value = "reset";
			game.Run("wait 1");
			Assert.Contains("button OkButton (disabled)", game.Screen());
			game.Run("tap OkButton", "wait 2");
			Assert.Contains(earned, game.Screen());

			// The word the dialog asks for, in the player's language.
			Object.FindObjectOfType<ResetProgressDialog>().Input.value = ZLoc.T2("Dialogs", "ResetProgress_Reset");
			game.Run("wait 1", "tap OkButton", "wait 3");
			string screen = game.Screen();
			Assert.DoesNotContain("dialog ResetProgressDialog", screen);
			Assert.Contains("label CoinsAmount \"" + newCity + "\"", screen);
		}
		Assert.Equal(newCity, SavedCity.Detail(data, "Coins"));
	}
}
