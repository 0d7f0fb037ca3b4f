// Profiles, between two players meeting one store of the stand-in servers (the host's --store): a neighbour's profile,
// opened from the neighbour bar in the player's host run, shows their city and stats; from it the player reports the
// neighbour, blocks and unblocks them.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

public class ProfileTests
{
	[Fact]
	public void ANeighboursProfileShowsTheirCityAndFromItThePlayerReportsBlocksAndUnblocksThem()
	{
		string store = HostRun.NewPlayerFolder();
		string neighbourId = VisitTests.Neighbour(store, "QACity.txt");

		HostRun run = HostRun.StartWithStore(HostRun.NewDataFolder(), store, VisitTests.OpenNeighboursProfile.Concat(new[]
		{
			"tap ReportBlockButton", "wait 1", "screen", "tap ReportButton", "wait 1", "screen", "tap ConfirmReportButton", "wait 1", "screen",
			"tap ReportBlockButton", "wait 1", "tap BlockButton", "wait 1", "screen", "tap ConfirmBlockButton", "wait 1",
			"tap ReportBlockButton", "wait 1", "screen", "tap UnblockButton", "wait 1", "screen", "tap ConfirmUnblockButton", "wait 1",
			"tap ReportBlockButton", "wait 1", "screen", "tap 900 450", "wait 1", "screen", "tap 100 660", "wait 1", "screen", "quit",
		}).ToArray());
		List<string> screens = run.Screens();
		Assert.Contains("dialog ProfileDialog", screens[1]);
		Assert.Contains(@"label PlayerName ""Anna B.""", screens[1]);
		// Stats and counts show their numbers through the string table's formats: the neighbour has two houses.
		Assert.Matches(@"label Name ""Profile_StatNumHouses"" at \S+\n  label Amount ""2""", screens[1]);
		Assert.Contains(@"label Population ""Population: 10""", screens[1]);
		Assert.Contains("button VisitButton", screens[1]);

		// Report: the menu, then its confirm dialog, whose button files the report for customer support.
		Assert.Contains(@"label Body ""Report or block Anna B.?""", screens[2]);
		Assert.Contains(@"label Body ""Report Anna B.?""", screens[3]);
		Assert.DoesNotContain("dialog ReportConfirmDialog", screens[4]);
		string reports = File.ReadAllText(Path.Combine(store, "social", "reports_all.json"));
		Assert.Contains(@"""target"":""" + neighbourId + @"""", reports);
		Assert.Contains(@"""category"":""profile""", reports);

		// Block, and the menu then offers to unblock; unblocked, it offers to block again.
		Assert.Contains(@"label Body ""Block Anna B.?""", screens[5]);
		Assert.Contains("button UnblockButton", screens[6]);
		Assert.DoesNotContain("button BlockButton", screens[6]);
		Assert.Contains(@"label Body ""Unblock Anna B.?""", screens[7]);
		Assert.Contains("button BlockButton", screens[8]);
		Assert.DoesNotContain("button UnblockButton", screens[8]);

		// A tap beside the menu, on the profile, closes the menu and leaves the profile; a tap outside the profile closes it.
		Assert.DoesNotContain("dialog ReportBlockDialog", screens[9]);
		Assert.Contains("dialog ProfileDialog", screens[9]);
		Assert.DoesNotContain("dialog ProfileDialog", screens[10]);
	}
}
