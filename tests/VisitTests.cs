// Visiting a neighbour: two players' games meet one store of the stand-in servers (ServiceHost.StoreRoot, the
// host's --store). The neighbour's city (two houses) is there; the player finds it in the neighbour bar, visits it
// from the profile, taps a building's visit pick, and goes home, where the queued tap grants the reward.
using System.Collections.Generic;
using System.Text.RegularExpressions;
using ServiceStandIns;
using UnityEngine;
using Xunit;

public class VisitTests
{
	[Fact]
	public void TheNeighbourBarVisitsANeighboursCityWhoseTapRewardIsGrantedAtHome()
	{
		ServiceHost.StoreRoot = HostRun.NewDataFolder();
		try
		{
			// The neighbour: a second house on the starting city, saved to the cloud on quit.
			string neighbourId;
			using (InProcessGame neighbour = new InProcessGame(HostRun.NewDataFolder()))
			{
				neighbourId = SVGameManager.PlayerIDString;
				SVEntity house = SVEntitiesManager.CreateEntity(SVProtoDatabase.GetDataByTypeAndId<IProtoPrefab>("House_L1"), new Vector3(42f, 0f, 50f) * SVObstructionManager.tileSize);
				SVEntitiesManager.Instance.MoveEntity(house.GameObject);
				neighbour.Run("wait 1");
			}
			// The bar lists named players from level 4 (NeighborBarPanel.FilterFriend); the store knows this one so.
			Dictionary<string, object> profile = SocialServer.GetProfiles(new[] { neighbourId })[neighbourId];
			profile["name"] = "Anna Maria Berg";
			profile["lvl"] = 5;
			SocialServer.PutProfile(neighbourId, profile);

			using (InProcessGame game = new InProcessGame(HostRun.NewDataFolder()))
			{
				game.Run("wait 1");
				game.Screen();
				game.Run("tap NeighborBarButton", "wait 1");
				game.Screen();
				// No social-network friends: the neighbour is found by matchmaking under Explore.
				game.Run("tap TabExplore", "wait 1");
				Match cell = Regex.Match(game.Screen(), @"label Name ""Anna B\."" at \((\d+),(\d+)\)");
				Assert.True(cell.Success, "the neighbour is not in the bar");
				game.Run("tap " + cell.Groups[1].Value + " " + cell.Groups[2].Value, "wait 1");
				Assert.Contains(@"label PlayerName ""Anna B.""", game.Screen());
				game.Run("tap VisitButton", "wait 2");

				string visit = game.Screen();
				Assert.True(SVVisitModeManager.VisitMode);
				Assert.Contains("hud HUD_Visit", visit);
				Assert.Equal(2, Regex.Matches(visit, "world House_L1 House_L1 at").Count);
				int hearts = InventoryHelper.GetItemCount("Hearts");
				game.Run("tap Pick_VisitAction", "wait 1");
				Assert.DoesNotContain("Pick_VisitAction", game.Screen());

				game.Run("tap ExitVisitButton", "wait 6");
				string home = game.Screen();
				Assert.False(SVVisitModeManager.VisitMode);
				Assert.Contains("hud HUD_Play", home);
				Assert.Single(Regex.Matches(home, "world House_L1 House_L1 at"));
				// A new neighbour's factory gives twice VisitActionHeartsDrop (1).
				Assert.Equal(hearts + 2, InventoryHelper.GetItemCount("Hearts"));
				Assert.True(NeighborVisitManager.Instance.HasVisitActionOccurred(neighbourId));
				Assert.Equal(1, SocialServer.GetVisitCount(neighbourId));
			}
		}
		finally
		{
			ServiceHost.StoreRoot = null;
		}
	}
}
