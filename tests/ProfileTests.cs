// Profiles, in two players' games meeting one store of the stand-in servers: a neighbour's profile, opened from the
// neighbour bar, shows their city and stats; from it the player reports the neighbour, blocks and unblocks them.
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using ServiceStandIns;
using Xunit;

public class ProfileTests
{
	[Fact]
	public void ANeighboursProfileShowsTheirCityAndFromItThePlayerReportsBlocksAndUnblocksThem()
	{
		ServiceHost.StoreRoot = HostRun.NewDataFolder();
		try
		{
			string neighbourId;
			using (InProcessGame neighbour = new InProcessGame(HostRun.NewDataFolder()))
			{
				neighbourId = SVGameManager.PlayerIDString;
				neighbour.Run("wait 1");
			}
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
				game.Run("tap TabExplore", "wait 1");
				Match cell = Regex.Match(game.Screen(), @"label Name ""Anna B\."" at \((\d+),(\d+)\)");
				game.Run("tap " + cell.Groups[1].Value + " " + cell.Groups[2].Value, "wait 1");
				string shown = game.Screen();
				Assert.Contains("dialog ProfileDialog", shown);
				Assert.Contains(@"label PlayerName ""Anna B.""", shown);
				Assert.Contains(@"label Name ""Profile_StatNumHouses""", shown);
				Assert.Contains("button VisitButton", shown);

				// Report: the menu, then its confirm dialog, whose button files the report for customer support.
				game.Run("tap ReportBlockButton", "wait 1");
				Assert.Contains(@"label Body ""Profile_ReportBlockBody""", game.Screen());
				game.Run("tap ReportButton", "wait 1");
				Assert.Contains(@"label Body ""Profile_ReportBody""", game.Screen());
				game.Run("tap ConfirmReportButton", "wait 1");
				Assert.DoesNotContain("dialog ReportConfirmDialog", game.Screen());
				string reports = File.ReadAllText(Path.Combine(SocialServer.StoreFolder, "reports_all.json"));
				Assert.Contains(@"""target"":""" + neighbourId + @"""", reports);
				Assert.Contains(@"""category"":""profile""", reports);

				// Block, and the menu then offers to unblock.
				game.Run("tap ReportBlockButton", "wait 1");
				game.Screen();
				game.Run("tap BlockButton", "wait 1");
				Assert.Contains(@"label Body ""Profile_BlockBody""", game.Screen());
				game.Run("tap ConfirmBlockButton", "wait 1");
				Assert.True(SocialManager.Instance.IsBlocked(neighbourId));
				game.Run("tap ReportBlockButton", "wait 1");
				string menu = game.Screen();
				Assert.Contains("button UnblockButton", menu);
				Assert.DoesNotContain("button BlockButton", menu);
				game.Run("tap UnblockButton", "wait 1");
				Assert.Contains(@"label Body ""Profile_UnblockBody""", game.Screen());
				game.Run("tap ConfirmUnblockButton", "wait 1");
				Assert.False(SocialManager.Instance.IsBlocked(neighbourId));
			}
		}
		finally
		{
			ServiceHost.StoreRoot = null;
		}
	}
}
