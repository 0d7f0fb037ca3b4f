// Visiting a neighbour: two players meeting one store of the stand-in servers (the host's --store). The neighbour's
// city (two houses and a factory) is there; the player, a host process, finds it in the neighbour bar, visits it from
// the profile, taps a building's visit pick, and goes home, where the queued tap grants the reward.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using ServiceStandIns;
using Xunit;

public class VisitTests
{
	/// <summary>
	/// A neighbour in the store: the test city's player, who has played it once from the host (which saves the city
	/// and the player's profile there). The neighbour bar lists named players from level 4
	/// (NeighborBarPanel.FilterFriend); the store knows this one so. Returns the neighbour's player id.
	/// </summary>
	public static string Neighbour(string store, string testCity)
	{
		ServiceHost.StoreRoot = store;
		try
		{
			HostRun.StartWithStore(SavedCity.FromTestBlob(testCity), store, "wait 1", "quit");
			string profileFile = Directory.GetFiles(SocialServer.StoreFolder, "profile_*.json").Single();
			string neighbourId = Path.GetFileNameWithoutExtension(profileFile).Substring("profile_".Length);
			Dictionary<string, object> profile = SocialServer.GetProfiles(new[] { neighbourId })[neighbourId];
			profile["name"] = "Anna Maria Berg";
			profile["lvl"] = 5;
			SocialServer.PutProfile(neighbourId, profile);
			return neighbourId;
		}
		finally
		{
			ServiceHost.StoreRoot = null;
		}
	}

	// From the HUD: the neighbour bar's Explore tab (no social-network friends: the neighbour is found by
	// matchmaking there) and the neighbour's cell in it (at 730 215), which opens the neighbour's profile.
	public static readonly string[] OpenNeighboursProfile =
	{
		"wait 1", "tap NeighborBarButton", "wait 1", "tap TabExplore", "wait 1", "screen", "tap 730 215", "wait 1", "screen",
	};

	[Fact]
	public void TheNeighbourBarVisitsANeighboursCityWhoseTapRewardIsGrantedAtHome()
	{
		// The neighbour's city has two houses and a factory.
		string store = HostRun.NewPlayerFolder();
		string neighbourId = Neighbour(store, "QACity.txt");

		string data = HostRun.NewDataFolder();
		HostRun run = HostRun.StartWithStore(data, store, OpenNeighboursProfile.Concat(new[]
		{
			"tap VisitButton", "wait 2", "screen", "tap Pick_VisitAction", "wait 1", "screen",
			"tap ExitVisitButton", "wait 6", "screen", "quit",
		}).ToArray());
		List<string> screens = run.Screens();
		Assert.Contains(@"label Name ""Anna B.""", screens[0]);
		Assert.Contains(@"label PlayerName ""Anna B.""", screens[1]);
		Assert.Contains("hud HUD_Visit", screens[2]);
		Assert.Equal(2, Regex.Matches(screens[2], "world House_L1 House_L1 at").Count);
		Assert.Contains("Pick_VisitAction", screens[2]);
		Assert.DoesNotContain("Pick_VisitAction", screens[3]);
		Assert.Contains("hud HUD_Play", screens[4]);
		Assert.Single(Regex.Matches(screens[4], "world House_L1 House_L1 at"));

		// At home the queued tap grants its reward: a new neighbour's factory gives twice VisitActionHeartsDrop (1)
		// to the player, who had no Hearts.
		JsonElement currency = SavedCity.Read(data).GetProperty("Components").GetProperty("Inventory_Currency").GetProperty("items");
		Assert.Equal(2, currency.GetProperty("Hearts").GetInt32());
		ServiceHost.StoreRoot = store;
		try
		{
			Assert.Equal(1, SocialServer.GetVisitCount(neighbourId));
		}
		finally
		{
			ServiceHost.StoreRoot = null;
		}
	}
}
