// Visiting a neighbour: two players meeting one store of the stand-in servers (the host's --store). The neighbour's
// city (two houses and a factory) is there; the player, a host process, finds it in the neighbour bar, visits it from
// the profile, opens the profile again from the visit HUD, taps a building's visit pick, and goes home, where the
// queued tap grants the reward. The visited player's train station then brings the visitor train with the host
// rewards, whose dialog shows the visits and the visitors.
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
		return NeighbourPlaying(store, SavedCity.FromTestBlob(testCity));
	}

	/// <summary>The same neighbour, playing the city in the data folder.</summary>
	public static string NeighbourPlaying(string store, string city)
	{
		ServiceHost.StoreRoot = store;
		try
		{
			HostRun.StartWithStore(city, store, "wait 1", "quit");
			return Name(null, "Anna Maria Berg");
		}
		finally
		{
			ServiceHost.StoreRoot = null;
		}
	}

	// Names the one player in the store (ServiceHost.StoreRoot) but the given one, at level 5; their id.
	private static string Name(string otherId, string name)
	{
		string playerId = Directory.GetFiles(SocialServer.StoreFolder, "profile_*.json")
			.Select(file => Path.GetFileNameWithoutExtension(file).Substring("profile_".Length)).Single(id => id != otherId);
		Dictionary<string, object> profile = SocialServer.GetProfiles(new[] { playerId })[playerId];
		profile["name"] = name;
		profile["lvl"] = 5;
		SocialServer.PutProfile(playerId, profile);
		return playerId;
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
			"tap VisitButton", "wait 2", "screen", "tap 80 640", "wait 1", "screen", "back", "wait 1", "tap Pick_VisitAction", "wait 1", "screen",
			"tap ExitVisitButton", "wait 6", "screen", "quit",
		}).ToArray());
		List<string> screens = run.Screens();
		Assert.Contains(@"label Name ""Anna B.""", screens[0]);
		Assert.Contains(@"label PlayerName ""Anna B.""", screens[1]);
		Assert.Contains("hud HUD_Visit", screens[2]);
		Assert.Equal(2, Regex.Matches(screens[2], "world House_L1 House_L1 at").Count);
		Assert.Contains("Pick_VisitAction", screens[2]);
		// The visit HUD's card of the neighbour (at 80 640) opens their profile.
		Assert.Contains(@"label PlayerName ""Anna B.""", screens[3]);
		Assert.DoesNotContain("Pick_VisitAction", screens[4]);
		Assert.Contains("hud HUD_Play", screens[5]);
		Assert.Single(Regex.Matches(screens[5], "world House_L1 House_L1 at"));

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

	// B visits A twice from the neighbour bar. A's next session shows the visitor train in at A's train station (its
	// host rewards pick, with B's face), whose tap opens the host rewards rolled from the drop table; collecting one
	// grants it and sends the train away.
	[Fact]
	public void AVisitedPlayersTrainBringsHostRewardsRolledFromTheDropTableWhoseCollectGrantsOneAndSendsTheTrainAway()
	{
		string store = HostRun.NewPlayerFolder();
		string host = HostRun.LevelTwoDataFolder();
		string hostId = NeighbourPlaying(store, host);

		string[] visit = OpenNeighboursProfile.Concat(new[] { "tap VisitButton", "wait 8", "screen", "tap ExitVisitButton", "wait 6" }).ToArray();
		HostRun visitor = HostRun.StartWithStore(HostRun.NewDataFolder(), store, visit.Concat(visit).Concat(new[] { "wait 6", "screen", "quit" }).ToArray());
		List<string> visitorScreens = visitor.Screens();
		Assert.Contains("hud HUD_Play", visitorScreens.Last());
		// The visitor's goal peep (her first goal's Sam) stands once at home, with one pick, and not in the visited city.
		Assert.DoesNotContain("GoalPick_", visitorScreens[2] + visitorScreens[5]);
		Assert.Single(Regex.Matches(visitorScreens.Last(), "pick GoalPick_Female_Sam over "));
		// Returning home restores the home city once.
		Assert.DoesNotContain("[Error] SVGameManager", visitor.Log);
		ServiceHost.StoreRoot = store;
		try
		{
			// One visit counts per train cycle.
			Assert.Equal(1, SocialServer.GetVisitCount(hostId));
			Name(hostId, "Bo Lind");
		}
		finally
		{
			ServiceHost.StoreRoot = null;
		}

		int coins = Currency(host, "Coins");
		// TrainStation_Visits_3's rewards (fewer than 3 visits count as 3): 30 Coins and 3 Goods; its Hearts wait for
		// HUD_Hearts. The dialog lists the visitor beside two stand-ins for the three. The Coins' cell is tapped where its
		// amount shows.
		HostRun run = HostRun.StartWithStore(host, store, "wait 3", "screen", "tap Pick_HostRewards", "wait 1", "screen",
			"tap RewardAmount", "wait 1", "screen", "quit");
		List<string> screens = run.Screens();
		Assert.Contains("pick Pick_HostRewards over TrainStation_L1", screens[0]);
		Assert.Contains("sprite Face icon_visitor", screens[0]);
		Assert.Contains("dialog HostRewardsDialog", screens[1]);
		Assert.Contains(@"label NumVisits ""3 visits""", screens[1]);
		Assert.Contains(@"label Name ""Bo L.""", screens[1]);
		Assert.Equal(3, Regex.Matches(screens[1], "sprite MiniProfile").Count);
		Assert.Equal(new[] { "30", "3" }, Regex.Matches(screens[1], @"label RewardAmount ""(\d+)""").Select(m => m.Groups[1].Value));
		Assert.DoesNotContain("dialog HostRewardsDialog", screens[2]);
		Assert.DoesNotContain("Pick_HostRewards", screens[2]);
		Assert.Equal(coins + 30, Currency(host, "Coins"));
		ServiceHost.StoreRoot = store;
		try
		{
			Assert.Equal(0, SocialServer.GetVisitCount(hostId));
		}
		finally
		{
			ServiceHost.StoreRoot = null;
		}
	}

	private static int Currency(string data, string item)
	{
		return SavedCity.Read(data).GetProperty("Components").GetProperty("Inventory_Currency").GetProperty("items").GetProperty(item).GetInt32();
	}
}
