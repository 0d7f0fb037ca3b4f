// Franchises between two players' games meeting one store of the stand-in servers (ServiceHost.StoreRoot, the host's
// --store). Both play a test city with a cafe, a franchise headquarters and an empty franchise lot. The owner buys a
// franchise of the cafe at the headquarters and advertises one of its locations; the other player finds it at the empty
// lot and joins, which builds a cafe of the franchise there, supplies it with the franchise's funding and reminds the
// owner; the owner's next session takes in those requests (appended to the owner's franchise blob), supplies the member
// and collects from it.
using System.Linq;
using System.Text.RegularExpressions;
using ServiceStandIns;
using UnityEngine;
using Xunit;

public class FranchiseTests
{
	// Each session first taps open ground: a touch that the UI was told to keep (GeneralGameEventsUIManager's static
	// swallow, set by a supply or harvest in an earlier game of this process) ends there and not on the next tap.
	private const string GroundTap = "tap 300 200";

	// The franchise as the game holds it now (a blob load replaces the model).
	private static FranchiseDataModel Franchise(string id)
	{
		FranchiseDataModel franchise;
		Assert.True(FranchiseDataManager.Instance.TryGetFranchiseById(id, out franchise));
		return franchise;
	}

	[Fact]
	public void AFranchiseBoughtAtTheHQIsJoinedFromAnEmptyLotAndItsMemberIsSuppliedAndCollectedFrom()
	{
		ServiceHost.StoreRoot = HostRun.NewDataFolder();
		try
		{
			string ownerData = SavedCity.FromTestBlob("FranchiseCity.txt");
			string franchiseId;
			using (InProcessGame owner = new InProcessGame(ownerData))
			{
				owner.Run("wait 3", GroundTap, "wait 1");
				owner.Screen();
				owner.Run("tap FranchiseHQ", "wait 1");
				owner.Screen();
				owner.Run("tap NewFranchiseIcon", "wait 1");
				// The city's business, at the price of its franchise (FranchiseDef_Cafe: 10 Hearts of the city's 20).
				Assert.Contains(@"label Cost ""10""", owner.Screen());
				owner.Run("tap SelectButton", "wait 1");
				owner.Screen();
				owner.Run("type NameInput Sunny Cafes", "tap ConfirmButton", "wait 1");
				Assert.Equal(10, InventoryHelper.GetItemCount("Hearts"));
				FranchiseDataModel franchise = FranchiseDataManager.Instance.PlayerFranchises.Values.Cast<FranchiseDataModel>().Single();
				franchiseId = franchise.Id;
				Assert.Equal("Sunny Cafes", franchise.Name);
				// Franchises_InitialMemberCount open locations.
				Assert.Equal(4, franchise.GetNumPendingMembers());

				// The headquarters dialog closes onto the franchise's celebration dialog; opened again, it has the
				// franchise's tab, whose open locations can be advertised.
				owner.Screen();
				owner.Run("tap CloseButton", "wait 1");
				Assert.Contains(@"label FranchiseNameLabel ""Sunny Cafes""", owner.Screen());
				owner.Run("tap CloseButton", "wait 1", "tap FranchiseHQ", "wait 1");
				Assert.Contains(@"label TabName ""Sunny Cafes""", owner.Screen());
				owner.Run("tap TabName", "wait 1");
				// A fifth location would cost Franchises_CoinCostPerMemberMultiplier (1.5) x (10 + 5 x 4 locations) Hearts.
				Assert.Contains(@"label AddLocationCostLabel ""45""", owner.Screen());
				owner.Run("tap FreeAdButton", "wait 2");
				Assert.Equal(1, Franchise(franchiseId).NumAdvertisedMembers);
				Assert.Contains(@"label AdSentLabel ""FranchiseHQ_AdSent""", owner.Screen());
			}

			string memberData = SavedCity.FromTestBlob("FranchiseCity.txt");
			string memberId;
			using (InProcessGame member = new InProcessGame(memberData))
			{
				memberId = SVGameManager.PlayerIDString;
				// The empty lot offers the franchises advertised in the finder.
				member.Run("wait 3", GroundTap, "wait 1");
				Match lot = Regex.Match(member.Screen(), @"world FranchiseEmptyLot FranchiseEmptyLot at \((\d+),(\d+)\)");
				Assert.True(lot.Success);
				string tapLot = "tap " + lot.Groups[1].Value + " " + lot.Groups[2].Value;
				member.Run(tapLot, "wait 3");
				Assert.Contains(@"label Name ""Sunny Cafes""", member.Screen());
				member.Run("tap AcceptButton", "wait 2");
				string joined = member.Screen();
				Assert.DoesNotContain("world FranchiseEmptyLot", joined);
				Assert.Equal(2, Regex.Matches(joined, "world Cafe_L1 Cafe_L1 at").Count);
				FranchiseMember cafe = Object.FindObjectsOfType<FranchiseMember>().Single(m => m.FranchiseId == franchiseId);
				Assert.Equal(FranchiseMemberState.Funded, cafe.MemberData.State);

				// The franchise's funding pays the new cafe's first supplies.
				int goods = InventoryHelper.GetItemCount("Goods");
				member.Run("tap Pick_FundWithGoods", "wait 1");
				Assert.Contains(@"label SupplyAmount ""Free_Cost""", member.Screen());
				member.Run("tap GoodsSupplyButton", "wait 2");
				Assert.Equal(goods, InventoryHelper.GetItemCount("Goods"));
				Assert.Equal(FranchiseMemberState.Accepted, cafe.MemberData.State);

				// The tap after a supply stays with the UI (FundableBuilding.ForceUISwallowedTouch); the next one
				// closes the action bar. The cafe's action bar then reminds the owner, and can remind again after
				// Franchises_RemindDelay (an hour).
				member.Run(GroundTap, "wait 1", GroundTap, "wait 1", tapLot, "wait 1");
				member.Screen();
				member.Run("tap FranchiseRemindButton");
				Assert.Contains(@"label CooldownTime ""1h""", member.Screen());
			}

			using (InProcessGame owner = new InProcessGame(ownerData))
			{
				owner.Run("wait 3", GroundTap, "wait 1");
				// The member's join, supply and reminder came with the owner's franchise blob.
				Assert.Equal(FranchiseMemberState.Accepted, Franchise(franchiseId).GetMemberByPid(memberId).State);
				Assert.Equal(1, Franchise(franchiseId).GetMemberByPid(memberId).RemindCounter);
				Assert.Equal(0, Franchise(franchiseId).NumAdvertisedMembers);

				owner.Screen();
				owner.Run("tap FranchiseHQ", "wait 1");
				owner.Screen();
				owner.Run("tap TabName", "wait 1");
				// Cafe_L1: 5 Goods a supply.
				Assert.Contains(@"label SupplyCostLabel ""5""", owner.Screen());
				int goods = InventoryHelper.GetItemCount("Goods");
				owner.Run("tap SupplyButton", "wait 2");
				Assert.Equal(goods - 5, InventoryHelper.GetItemCount("Goods"));
				Assert.Equal(FranchiseMemberState.Funded, Franchise(franchiseId).GetMemberByPid(memberId).State);
				// The coins of the cafe's harvest (40) wait on the member.
				Assert.Contains(@"label CollectAmountLabel ""40""", owner.Screen());
				int coins = InventoryHelper.GetItemCount("Coins");
				owner.Run("tap CollectButton", "wait 2");
				Assert.Equal(coins + 40, InventoryHelper.GetItemCount("Coins"));
				Assert.Null(Franchise(franchiseId).GetMemberByPid(memberId).RemainingReward);
				Assert.Equal(40u, Franchise(franchiseId).LifetimeEarnings);
			}
		}
		finally
		{
			ServiceHost.StoreRoot = null;
		}
	}
}
