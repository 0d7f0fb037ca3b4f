// The player market between two players' games meeting one store of the stand-in servers. No game screen reaches
// WellezoMarket, so the test calls it as the library's caller would, in each player's session: one lists goods, the
// other finds the listing by a search and buys it, and the first then fetches it bought. Media upload
// (WellezoMediaManager) sends an image under the player's own session. A tap on a building market card (from the host)
// opens its stats tooltip.
using System.Collections.Generic;
using System.IO;
using ServiceStandIns;
using UnityEngine;
using Wellezo.Dravalin;
using Xunit;

public class MarketTests
{
	[Fact]
	public void AListingMadeByOnePlayerIsFoundBySearchAndBoughtByAnother()
	{
		ServiceHost.StoreRoot = HostRun.NewDataFolder();
		try
		{
			string sellerId;
			string sellerData = HostRun.NewDataFolder();
			using (InProcessGame seller = new InProcessGame(sellerData))
			{
				sellerId = SVGameManager.PlayerIDString;
				WellezoMarketResponse created = null;
				Dictionary<string, object> goods = new Dictionary<string, object> { { "itemId", "Goods" }, { "count", 5 } };
				WellezoMarket.Instance.CreateMarketItem(sellerId, "listing-goods", goods, 20, 3600, "goods", r => created = r);
				WellezoMarket.Instance.CreateMarketItem(sellerId, "listing-wood", goods, 20, 3600, "wood", null);
				seller.Run("wait 0.5");
				WellezoMarketItem listed;
				Assert.True(created.TryParseItem(out listed), created.ErrorMessage);
				Assert.Equal(sellerId, listed.OwnerId);
				Assert.Equal(WellezoMarketItemState.Open, listed.State);

				// Media upload under the player's own session keeps the image in the store.
				string uploadError = "no reply";
				WellezoMediaManager.Upload("aW1hZ2U=", "city.png", "image/png", DapiClientV2.Singleton.Zid.ToString(), ZDKSNID.Anonymous, (data, error) => uploadError = error);
				seller.Run("wait 0.5");
				Assert.Null(uploadError);
				Assert.Contains("aW1hZ2U=", File.ReadAllText(Path.Combine(MediaServer.RootFolder, sellerId, "city.png.json")));
			}

			string buyerId;
			using (InProcessGame buyer = new InProcessGame(HostRun.NewDataFolder()))
			{
				buyerId = SVGameManager.PlayerIDString;
				Assert.NotEqual(sellerId, buyerId);
				WellezoMarketSearchResponse searched = null;
				WellezoMarket.Instance.SearchMarket("q1", new Dictionary<string, object> { { "style", "goods" } }, r => searched = r);
				buyer.Run("wait 0.5");
				List<WellezoMarketItem> found;
				Assert.True(searched.TryParseSearchItems(out found), searched.ErrorMessage);
				WellezoMarketItem listing = Assert.Single(found);
				Assert.Equal("listing-goods", listing.MarketId);
				Assert.Equal(sellerId, listing.OwnerId);
				Assert.Equal("Goods", listing.Entity["itemId"]);

				WellezoMarketResponse bought = null;
				WellezoMarket.Instance.BuyMarketItem(buyerId, listing.MarketId, r => bought = r);
				buyer.Run("wait 0.5");
				Assert.Equal(0, bought.StatusCode);
			}

			using (InProcessGame seller = new InProcessGame(sellerData))
			{
				WellezoMarketResponse fetched = null;
				WellezoMarket.Instance.FetchMarketItem("listing-goods", r => fetched = r);
				seller.Run("wait 0.5");
				WellezoMarketItem item;
				Assert.True(fetched.TryParseItem(out item), fetched.ErrorMessage);
				Assert.Equal(WellezoMarketItemState.Sold, item.State);
				Assert.Equal(buyerId, item.BuyerId);
				Assert.Equal(1, item.Buys);
				Assert.True(item.BuyTime > 0);
			}
		}
		finally
		{
			ServiceHost.StoreRoot = null;
		}
	}

	[Fact]
	public void AMarketCardsTooltipShowsTheStatsOfItsBuildingType()
	{
		// The cafe's card on the business tab, then the park's on the decoration tab.
		HostRun run = HostRun.Start(HostRun.NewDataFolder(), "wait 1", "tap MarketButton", "wait 1", "tap 596 290", "wait 1",
			"tap 640 140", "wait 1", "screen", "tap 830 290", "wait 1", "tap 535 140", "wait 1", "screen", "quit");
		Assert.DoesNotContain("[Exception]", run.Log);
		List<string> screens = run.Screens();
		SVProtoDatabase.instance = SVProtoDatabase.LoadFromBytes(File.ReadAllBytes(Path.Combine(GameDataTests.ResourcesFolder(), "ProtoDatabase.bytes")));

		// The cafe: its supply cost, the time between harvests and the coins of a harvest.
		ProtoBusiness cafe = SVProtoDatabase.GetDataByTypeAndId<ProtoBusiness>("Cafe_L1");
		Assert.Contains("label SupplyCostLabel \"" + cafe.fundingItemAmount + "\"", screens[0]);
		Assert.Contains("label SupplyTimeLabel \"" + SVTime.SecondsAsFormattedString(cafe.timeBetweenHarvests, 2) + "\"", screens[0]);
		Assert.Contains("label SupplyRewardLabel \"" + cafe.harvestLoot.GetItemCount("Coins") + "\"", screens[0]);

		// The park: its boost to businesses in range, and that range.
		ProtoDecoration park = SVProtoDatabase.GetDataByTypeAndId<ProtoDecoration>("Deco_Park");
		Assert.Contains("label BoostLabel \"+" + Mathf.RoundToInt(park.areaOfEffect.effectiveness) + "%\"", screens[1]);
		Assert.Contains("label RangeLabel \"" + park.areaOfEffect.rangeX + "\"", screens[1]);
		Assert.DoesNotContain("SupplyCostLabel", screens[1]);
	}
}
