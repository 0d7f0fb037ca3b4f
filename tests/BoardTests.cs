// The city board: buying from the market and placing, then moving, rotating and storing (a held finger) and
// unstoring from the market (all from the host), roads stamped by taps on world points (from the host), and land
// (whose obstruction only the test process sees).
using System.Collections.Generic;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class BoardTests
{
	// Opens the market on its decoration tab and drags the park's card up onto the board.
	private static readonly string[] BuyPark =
	{
		"wait 1", "screen", "tap MarketButton", "wait 1", "tap 830 290", "wait 1", "screen",
		"drag 535 140 640 420", "wait 1", "screen"
	};

	[Fact]
	public void ABuildingDraggedFromTheMarketIsPlacedPaidForAndKeptButNotOnABlockedSpot()
	{
		string data = HostRun.NewDataFolder();
		List<string> commands = new List<string>(BuyPark);
		commands.AddRange(new[]
		{
			// Onto the starting house: refused, and a tap on the dimmed confirm stays on the action bar (it does not
			// move the park to the ground under it); cancel takes the bought one away unpaid.
			"drag 692 487 598 455", "wait 1", "screen", "tap ConfirmButton", "wait 1", "screen", "tap CancelButton", "wait 1", "screen",
			// Again, left where it lands (free ground), and confirmed.
			"tap MarketButton", "wait 1", "tap 830 290", "wait 1", "drag 535 140 640 420", "wait 1", "screen", "tap ConfirmButton", "wait 1", "screen",
			"quit"
		});
		HostRun run = HostRun.Start(data, commands.ToArray());
		Assert.DoesNotContain("[Exception]", run.Log);
		List<string> screens = run.Screens();
		Assert.Equal(8, screens.Count);

		Assert.Contains(@"label CoinsAmount ""500""", screens[0]);
		// The market's decoration tab: the park, at its price.
		Assert.Contains("dialog MarketDialog", screens[1]);
		Assert.Contains(@"label Title ""Category_Name_decoration_short""", screens[1]);
		Assert.Contains("sprite Card_Deco_Park ", screens[1]);
		Assert.Contains(@"label Amount ""30""", screens[1]);

		// Placing: the market is gone, the park stands on free ground and can be confirmed; on the house it cannot.
		Assert.DoesNotContain("dialog MarketDialog", screens[2]);
		Assert.Contains("world Deco_Park ", screens[2]);
		Assert.Contains("button ConfirmButton at", screens[2]);
		Assert.Contains("button ConfirmButton (disabled)", screens[3]);
		Assert.Contains("button ConfirmButton (disabled)", screens[4]);
		Assert.DoesNotContain("world Deco_Park ", screens[5]);
		Assert.Contains(@"label CoinsAmount ""500""", screens[5]);

		Assert.Contains("button ConfirmButton at", screens[6]);
		Assert.DoesNotContain("button ConfirmButton", screens[7]);
		Assert.Contains("world Deco_Park ", screens[7]);
		Assert.Contains(@"label CoinsAmount ""470""", screens[7]);

		HostRun again = HostRun.Start(data, "wait 1", "screen", "quit");
		Assert.Contains("world Deco_Park ", again.Output);
		Assert.Contains(@"label CoinsAmount ""470""", again.Output);
	}

	[Fact]
	public void AMoveNotConfirmedIsNotSavedAndAConfirmedOneIs()
	{
		// The factory dragged to a new spot and the game quit mid-move: the save keeps it where it stood.
		string data = HostRun.NewDataFolder();
		string[] move = { "wait 1", "hold 736 326 1.5", "drag 736 326 729 407", "wait 1", "screen" };
		Assert.Contains("world Factory_L1 Factory_L1 at (730,389)", HostRun.Start(data, new List<string>(move) { "quit" }.ToArray()).Output);
		Assert.Equal(new Vector2(50 * 20, 42 * 20), SavedFactory(data));

		// Confirmed, the move is kept (a tile is 20 wide).
		HostRun.Start(data, new List<string>(move) { "tap ConfirmButton", "wait 1", "quit" }.ToArray());
		Assert.NotEqual(new Vector2(50 * 20, 42 * 20), SavedFactory(data));
	}

	private static Vector2 SavedFactory(string data)
	{
		foreach (JsonElement entity in SavedCity.Read(data).GetProperty("Components").GetProperty("SVEntitiesManager").GetProperty("e").EnumerateArray())
		{
			if (entity.GetProperty("p").GetString() == "Factory_L1")
			{
				return new Vector2(entity.GetProperty("x").GetSingle(), entity.GetProperty("z").GetSingle());
			}
		}
		return Vector2.zero;
	}

	[Fact]
	public void AHeldHouseIsMovedRotatedAndStoredAndItsStorageCardPutsItBack()
	{
		// The finger held on the house a second and a half drags it on; it is turned and confirmed off the road.
		string data = HostRun.NewDataFolder();
		HostRun moved = HostRun.Start(data, "wait 1", "screen", "hold 544 326 1.5", "drag 544 326 561 397", "wait 1", "screen",
			"tap RotateButton", "wait 1", "tap ConfirmButton", "wait 1", "screen", "quit");
		List<string> screens = moved.Screens();
		Assert.Contains("world House_L1 House_L1 at (544,326)", screens[0]);
		Assert.Contains("button RotateButton at", screens[1]);
		Assert.Contains("button StorageButton at", screens[1]);
		Assert.DoesNotContain("House_L1 at (544,326)", screens[1]);
		Assert.Contains("pick Pick_RoadNeeded over House_L1", screens[2]);

		// The next session restores where it stands and how it is turned, and saves them again.
		HostRun.Start(data, "wait 1", "quit");
		JsonElement saved = SavedCity.Read(data).GetProperty("Components");
		JsonElement house = saved.GetProperty("SVEntitiesManager").GetProperty("e")[0];
		Assert.Equal("House_L1", house.GetProperty("p").GetString());
		Assert.Equal(42 * SVObstructionManager.tileSize, house.GetProperty("x").GetSingle());
		Assert.Equal(46 * SVObstructionManager.tileSize, house.GetProperty("z").GetSingle());
		Assert.Equal((int)BuildingRotation.OrientationState.Mirrored, saved.GetProperty("entity/1/BuildingRotation").GetProperty("s").GetInt32());

		// Held again and stored: off the board, its pick with it, into building storage.
		HostRun stored = HostRun.Start(data, "wait 1", "screen", "hold 550 392 1.5", "tap StorageButton", "wait 1", "screen", "quit");
		Assert.Contains("world House_L1 House_L1 at (550,392)", stored.Screens()[0]);
		Assert.DoesNotContain("House_L1", stored.Screens()[1]);
		Assert.Contains(@"label StoredAmount ""1""", stored.Screens()[1]);

		// From the host: the market's storage tab holds its card; dragged onto the board and confirmed, the house stands
		// again, free, and stays after a restart.
		HostRun run = HostRun.Start(data, "wait 1", "screen", "tap MarketButton", "wait 1", "tap 1112 290", "wait 1", "screen",
			"drag 640 140 640 420", "wait 1", "screen", "tap ConfirmButton", "wait 1", "quit");
		Assert.DoesNotContain("[Exception]", run.Log);
		screens = run.Screens();
		Assert.Equal(3, screens.Count);
		Assert.DoesNotContain("world House_L1 ", screens[1]);
		Assert.Contains(@"label Title ""Category_Name_BuildingStorage_short""", screens[1]);
		Assert.Contains("sprite Card_House_L1 market_card_bg at (640,140)", screens[1]);
		Assert.Contains("world House_L1 ", screens[2]);
		Assert.Contains("button ConfirmButton at", screens[2]);
		HostRun again = HostRun.Start(data, "wait 1", "screen", "quit");
		Assert.Contains("world House_L1 ", again.Output);
		Assert.Contains(@"label StoredAmount ""0""", again.Output);
		Assert.Equal(HostRun.Hud(screens[0], "Coins"), HostRun.Hud(again.Output, "Coins"));
	}

	[Fact]
	public void RoadsStampedInOneGoNextToACafeConnectIt()
	{
		// The market opens on its last tab; 596 290 is its business tab, 984 290 its roads tab.
		string data = HostRun.NewDataFolder();
		HostRun run = HostRun.Start(data, "wait 1", "tap MarketButton", "wait 1", "tap 596 290", "wait 1",
			"drag 640 140 620 445", "wait 1", "tap ConfirmButton", "wait 1", "screen",
			// A road card starts stamping with the new road where it is dragged; each tap on free ground stamps one
			// more (tiles 44.5,44.5 between the cafe and the street, 43.5,44.5 and 43.5,45.5 beside it), a tap on a
			// stamped one takes it up again, and confirm lays them all, each at its price; they stay after a restart.
			"tap MarketButton", "wait 1", "tap 984 290", "wait 1", "screen", "drag 640 140 640 420", "wait 1",
			"tap 612 482", "wait 1", "tap 597 482", "wait 1", "tap 597 485", "wait 1", "tap 597 485", "wait 1",
			"tap ConfirmButton", "wait 1", "screen", "quit");
		Assert.DoesNotContain("[Exception]", run.Log);
		List<string> screens = run.Screens();
		Assert.Contains("pick Pick_RoadNeeded over Cafe_L1", screens[0]);
		Assert.Contains(@"label CoinsAmount ""350""", screens[0]);
		Assert.Contains(@"label Name ""Road_Street_name""", screens[1]);
		Assert.DoesNotContain("pick Pick_RoadNeeded over Cafe_L1", screens[2]);
		Assert.Contains(@"label CoinsAmount ""335""", screens[2]);
		// The cafe stands on tile 45,46; the city's 11 roads and the 3 laid are saved.
		string saved = SavedCity.Read(data).ToString();
		Assert.Contains(@"""p"":""Cafe_L1"",""x"":900,""y"":0,""z"":920", saved);
		Assert.Equal(14, Regex.Matches(saved, @"""p"":""Road_Street""").Count);

		// A held road (the one beside the cafe's) is edited as roads are stamped: sold, it leaves the city.
		HostRun again = HostRun.Start(data, "wait 1", "screen", "hold 582 368 1.5", "wait 1", "screen", "tap SellButton", "wait 1", "quit");
		Assert.DoesNotContain("pick Pick_RoadNeeded over Cafe_L1", again.Screens()[0]);
		Assert.Contains("button SellButton at", again.Screens()[1]);
		Assert.Equal(13, Regex.Matches(SavedCity.Read(data).ToString(), @"""p"":""Road_Street""").Count);
	}

	private static ExpansionEntity Plot(string key)
	{
		foreach (ExpansionEntity plot in Object.FindObjectsOfType<ExpansionEntity>())
		{
			if (plot.Key == key)
			{
				return plot;
			}
		}
		return null;
	}

	private static string ScreenPosition(string key)
	{
		Vector3 at = Camera.main.WorldToScreenPoint(Plot(key).transform.position);
		return string.Format("{0:0} {1:0}", at.x, at.y + 2);
	}

	[Fact]
	public void ALandPlotIsBoughtOnlyWhenItsRequirementsAreMetAndStaysOpen()
	{
		string data = HostRun.NewDataFolder();
		using (InProcessGame game = new InProcessGame(data))
		{
			game.Run("wait 1");
			// Level 2 is asked for the far plot: its dialog names it, and buying does nothing.
			game.Run("tap " + ScreenPosition("6,6"), "wait 1");
			string refused = game.Screen();
			Assert.Contains("dialog ExpansionDialog", refused);
			Assert.Contains(@"label PreReqLabel ""Requires level 2""", refused);
			game.Run("tap PurchaseButton", "wait 1", "screen", "tap CloseButton", "wait 1");
			Assert.Contains(@"label CoinsAmount ""500""", game.Screen());
			Assert.False(Plot("6,6").Complete);

			// The plot next to the city: bought for its 200 coins, then the finished work is tapped.
			game.Run("tap " + ScreenPosition("5,6"), "wait 1");
			Assert.Contains(@"label CostLabel ""200 ", game.Screen());
			game.Run("tap PurchaseButton", "wait 1");
			Assert.Contains(@"label CoinsAmount ""300""", game.Screen());
			Assert.True(SVObstructionManager.Instance.IsObstructed(new Vector3(44, 0, 50) * SVObstructionManager.tileSize));
			game.Run("tap " + ScreenPosition("5,6"), "wait 1");
			Assert.True(Plot("5,6").Complete);
			Assert.False(SVObstructionManager.Instance.IsObstructed(new Vector3(44, 0, 50) * SVObstructionManager.tileSize));
		}
		using (InProcessGame game = new InProcessGame(data))
		{
			game.Run("wait 1");
			Assert.True(Plot("5,6").Complete);
			Assert.False(Plot("6,6").Complete);
		}
	}

	[Fact]
	public void AFewCoinsMissingForALandPlotCostAtLeastOnePremiumCurrency()
	{
		using (InProcessGame game = new InProcessGame(HostRun.NewDataFolder()))
		{
			game.Run("wait 1");
			InventoryHelper.RemoveItem("Coins", 380, "test", HudResourceUpdateActionType.Instant, string.Empty, null);
			int hc = HardCurrencyHelper.GetHCCount();
			// 80 coins short of the plot's 200: the out-of-resources dialog prices them at 1, and buying spends it.
			game.Run("tap " + ScreenPosition("5,6"), "wait 1", "tap PurchaseButton", "wait 1");
			string offer = game.Screen();
			Assert.Matches(@"dialog OutOfResourcesDialog\n(  .*\n)*  label MissingItemsLabel ""80 Coins_name""(.*\n)*  label CostLabel ""1""", offer);
			game.Run("tap BuyButton", "wait 1");
			Assert.Equal(hc - 1, HardCurrencyHelper.GetHCCount());
			Assert.Equal(0, InventoryHelper.GetItemCount("Coins"));
			game.Run("tap " + ScreenPosition("5,6"), "wait 1");
			Assert.True(Plot("5,6").Complete);
		}
	}
}
