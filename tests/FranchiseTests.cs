// Franchises between two players, each a host process, meeting one store of the stand-in servers (the host's --store).
// Both play a test city with a cafe, a franchise headquarters and an empty franchise lot. The owner buys a franchise of
// the cafe at the headquarters and advertises one of its locations; the other player finds it at the empty lot and
// joins, which builds a cafe of the franchise there, supplies it with the franchise's funding and reminds the owner;
// the owner's next session takes in those requests (appended to the owner's franchise blob), supplies the member and
// collects from it.
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.RegularExpressions;
using ServiceStandIns;
using Xunit;

public class FranchiseTests
{
	[Fact]
	public void AFranchiseBoughtAtTheHQIsJoinedFromAnEmptyLotAndItsMemberIsSuppliedAndCollectedFrom()
	{
		// The test cities are loaded in this process, signed in to the store that the host runs then share.
		string store = HostRun.NewPlayerFolder();
		string ownerData = SavedCity.FromTestBlob("FranchiseCity.txt", store);
		string memberData = SavedCity.FromTestBlob("FranchiseCity.txt", store);

		HostRun owner = HostRun.StartWithStore(ownerData, store,
			"wait 3", "tap FranchiseHQ", "wait 1", "tap NewFranchiseIcon", "wait 1", "screen",
			"tap SelectButton", "wait 1", "type NameInput Sunny Cafes", "tap ConfirmButton", "wait 1",
			"tap CloseButton", "wait 1", "screen", "tap CloseButton", "wait 1", "tap FranchiseHQ", "wait 1", "tap TabName", "wait 1", "screen",
			"tap FreeAdButton", "wait 2", "screen", "quit");
		List<string> screens = owner.Screens();
		// The city's business, at the price of its franchise (FranchiseDef_Cafe: 10 Hearts of the city's 20).
		Assert.Contains(@"label Cost ""10""", screens[0]);
		// The headquarters dialog closes onto the franchise's celebration dialog.
		Assert.Contains(@"label FranchiseNameLabel ""Sunny Cafes""", screens[1]);
		// Opened again, it has the franchise's tab with Franchises_InitialMemberCount open locations; a fifth would
		// cost Franchises_CoinCostPerMemberMultiplier (1.5) x (10 + 5 x 4 locations) Hearts.
		Assert.Contains(@"label TabName ""Sunny Cafes""", screens[2]);
		Assert.Contains(@"label BadgeLabel ""4""", screens[2]);
		Assert.Contains(@"label AddLocationCostLabel ""45""", screens[2]);
		// Its header shows the franchise's name and its locations (FranchiseHQ_FranchiseName, FranchiseHQ_Locations).
		Assert.Contains(@"label LocationsLabel ""0/10 locations""", screens[2]);
		Assert.Contains(@"label AdSentLabel ""Ad sent for Sunny Cafes""", screens[3]);
		JsonElement currency = SavedCity.Read(ownerData).GetProperty("Components").GetProperty("Inventory_Currency").GetProperty("items");
		Assert.Equal(10, currency.GetProperty("Hearts").GetInt32());

		// The empty lot offers the franchises advertised in the finder; joining builds the franchise's cafe there,
		// whose first supplies the franchise's funding pays.
		HostRun member = HostRun.StartWithStore(memberData, store,
			"wait 3", "screen", "tap FranchiseEmptyLot", "wait 3", "screen", "tap AcceptButton", "wait 2", "screen",
			"tap Pick_FundWithGoods", "wait 1", "screen", "tap GoodsSupplyButton", "wait 2", "screen", "quit");
		screens = member.Screens();
		Assert.Contains("world FranchiseEmptyLot", screens[0]);
		Assert.Contains(@"label Name ""Sunny Cafes""", screens[1]);
		Assert.DoesNotContain("world FranchiseEmptyLot", screens[2]);
		Assert.Equal(2, Regex.Matches(screens[2], "world Cafe_L1 Cafe_L1 at").Count);
		Assert.Contains(@"label SupplyAmount ""Free_Cost""", screens[3]);
		Assert.Contains(@"label Status ""ActionBar_Working""", screens[4]);
		Assert.Equal(HostRun.Hud(screens[0], "Goods"), HostRun.Hud(screens[4], "Goods"));

		// In the member's next session the new cafe's action bar (the last Cafe_L1 listed) reminds the owner, and
		// then counts down Franchises_RemindDelay (an hour) to the next reminder.
		HostRun remind = HostRun.StartWithStore(memberData, store,
			"wait 3", "tap Cafe_L1", "wait 1", "screen", "tap FranchiseRemindButton", "wait 1", "screen", "quit");
		screens = remind.Screens();
		Assert.Contains("button FranchiseRemindButton at", screens[0]);
		Assert.Contains(@"label CooldownTime ""59m", screens[1]);
		Assert.Contains("button FranchiseRemindButton (disabled)", screens[1]);

		// The owner's next session takes in the member's join and supply with the franchise blob: one open location
		// fewer, and the member waits for a supply (Cafe_L1: 5 Goods), after which the coins of the cafe's harvest
		// (40) wait on it.
		owner = HostRun.StartWithStore(ownerData, store,
			"wait 3", "tap FranchiseHQ", "wait 1", "tap TabName", "wait 1", "screen",
			"tap SupplyButton", "wait 2", "screen", "tap CollectButton", "wait 2", "screen", "quit");
		screens = owner.Screens();
		Assert.Contains(@"label BadgeLabel ""3""", screens[0]);
		Assert.Contains(@"label SupplyCostLabel ""5""", screens[0]);
		Assert.Equal(HostRun.Hud(screens[0], "Goods") - 5, HostRun.Hud(screens[1], "Goods"));
		Assert.Contains(@"label CollectAmountLabel ""40""", screens[1]);
		Assert.Equal(HostRun.Hud(screens[1], "Coins") + 40, HostRun.Hud(screens[2], "Coins"));
		Assert.DoesNotContain("CollectButton", screens[2]);
	}

	[Fact]
	public void AnOwnersBlobWhoseFetchFailedOnTheNetworkIsFetchedAgainWhenTheEmptyLotLooksForFranchises()
	{
		string store = HostRun.NewPlayerFolder();
		string ownerData = SavedCity.FromTestBlob("FranchiseCity.txt", store);
		string memberData = SavedCity.FromTestBlob("FranchiseCity.txt", store);
		HostRun.StartWithStore(ownerData, store,
			"wait 3", "tap FranchiseHQ", "wait 1", "tap NewFranchiseIcon", "wait 1", "tap SelectButton", "wait 1",
			"type NameInput Sunny Cafes", "tap ConfirmButton", "wait 1", "tap CloseButton", "wait 1", "tap CloseButton", "wait 1",
			"tap FranchiseHQ", "wait 1", "tap TabName", "wait 1", "tap FreeAdButton", "wait 2", "quit");

		ServiceHost.StoreRoot = store;
		try
		{
			using (InProcessGame member = new InProcessGame(memberData))
			{
				// The owner's blob is looked up (its CAS arrives), then the network drops before the blob itself does.
				List<bool> loaded = new List<bool>();
				EventHandler<FranchiseBlobEventArgs> onLoaded = (sender, e) => loaded.Add(e.Success);
				FranchiseBlobLoadingManager.BlobLoaded += onLoaded;
				FranchiseBlobLoadingManager.Instance.LoadBlobs(new List<string> { DataFolder.GetPref(ownerData, "SVGameManager.PlayerId") }, false);
				ServiceHost.Online = false;
				member.Run("wait 0.5");
				ServiceHost.Online = true;
				FranchiseBlobLoadingManager.BlobLoaded -= onLoaded;
				Assert.Equal(new List<bool> { false }, loaded);

				member.Run("tap FranchiseEmptyLot", "wait 3");
				Assert.Contains(@"label Name ""Sunny Cafes""", member.Screen());
			}
		}
		finally
		{
			ServiceHost.Online = true;
			ServiceHost.StoreRoot = null;
		}
	}
}
