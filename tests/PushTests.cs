// Push notifications between two players of one store (ServiceHost.StoreRoot): following a player sends them the
// game's "started following" notification, which reaches their inbox at the push service stand-in; once that player
// switches neighbour notifications off in the settings, the next one is held back.
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using ServiceStandIns;
using Xunit;

public class PushTests
{
	private static void Follow(string playerId)
	{
		using (InProcessGame game = new InProcessGame(HostRun.NewDataFolder()))
		{
			SocialManager.Instance.GetGameDataForFriends(new List<string> { playerId });
			game.Run("wait 1");
			NeighborVisitManager.Instance.FollowFriend(playerId);
			game.Run("wait 1");
		}
	}

	[Fact]
	public void AFollowIsPushedToTheFollowedPlayerUnlessTheySwitchedItOff()
	{
		ServiceHost.StoreRoot = HostRun.NewDataFolder();
		try
		{
			string data = HostRun.NewDataFolder();
			string followed;
			using (InProcessGame game = new InProcessGame(data))
			{
				followed = SVGameManager.PlayerIDString;
			}
			Follow(followed);
			string[] inbox = File.ReadAllLines(PushServer.InboxFile(followed));
			Assert.Contains("\"notifId\":1,\"text\":\"started_following\",\"phylum\":\"activesocial_follow\"", Assert.Single(inbox));

			using (InProcessGame game = new InProcessGame(data))
			{
				SVUIManager.Instance.OpenDialogByProtoId("SettingsDialog");
				game.Run("wait 1");
				game.Screen();
				game.Run("tap AdvancedNotifsToggle");
				Match toggle = Regex.Match(game.Screen(), @"label NotifLabel ""Settings_Notif_Neighbors"" at \((\d+),(\d+)\)");
				Assert.True(toggle.Success);
				game.Run("tap " + toggle.Groups[1].Value + " " + toggle.Groups[2].Value, "wait 1");
			}
			Follow(followed);
			Assert.Equal(inbox, File.ReadAllLines(PushServer.InboxFile(followed)));
		}
		finally
		{
			ServiceHost.StoreRoot = null;
		}
	}
}
