// Push notifications between players of one store (the host's --store): following a player from their profile sends
// them the game's "started following" notification, which reaches their inbox at the push service stand-in; once that
// player switches neighbour notifications off in the settings, the next one is held back.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ServiceStandIns;
using Xunit;

public class PushTests
{
	// The followed player plays; the store then names them from level 5, so the neighbour bar lists them (VisitTests.Neighbour).
	private static string Play(string data, string store, params string[] commands)
	{
		HostRun.StartWithStore(data, store, commands);
		string id = DataFolder.GetPref(data, "SVGameManager.PlayerId");
		Dictionary<string, object> profile = SocialServer.GetProfiles(new[] { id })[id];
		profile["name"] = "Anna Maria Berg";
		profile["lvl"] = 5;
		SocialServer.PutProfile(id, profile);
		return id;
	}

	// A new player follows them from their profile.
	private static void Follow(string store)
	{
		HostRun.StartWithStore(HostRun.NewDataFolder(), store, VisitTests.OpenNeighboursProfile.Concat(new[] { "tap FollowButton", "wait 1", "quit" }).ToArray());
	}

	[Fact]
	public void AFollowIsPushedToTheFollowedPlayerUnlessTheySwitchedItOff()
	{
		string store = HostRun.NewPlayerFolder();
		ServiceHost.StoreRoot = store;
		try
		{
			string data = HostRun.NewDataFolder();
			string followed = Play(data, store, "wait 1", "quit");
			Follow(store);
			string[] inbox = File.ReadAllLines(PushServer.InboxFile(followed));
			Assert.Contains("\"notifId\":1,\"text\":\"started_following\",\"phylum\":\"activesocial_follow\"", Assert.Single(inbox));

			// The settings' neighbour notification toggle (its label at 880 410).
			Play(data, store, "wait 1", "tap SettingsButton", "wait 1", "tap AdvancedNotifsToggle", "wait 1", "tap 880 410", "wait 1", "quit");
			Follow(store);
			Assert.Equal(inbox, File.ReadAllLines(PushServer.InboxFile(followed)));
		}
		finally
		{
			ServiceHost.StoreRoot = null;
		}
	}
}
