// The goal newspaper, from the host. A city saved with its first story goal's task done
// (src/Resources/TestBlobs/GoalCollectCity.txt) collects it in the goals dialog; as the shipped string table has the
// goal's newspaper headline, the newspaper follows with it, holding the city shot by SharePanelScreenCapture (on the
// main camera). Its share button hands the shot and the headline to the device's share (the Java stand-in records
// it in shares.log); its accept button closes it.
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

public class GoalCompleteDialogTests
{
	[Fact]
	public void CollectingAGoalWithANewspaperShowsTheNewspaperWhoseShareSendsTheShotAndHeadline()
	{
		string data = SavedCity.FromTestBlob("GoalCollectCity.txt");
		HostRun run = HostRun.Start(data, "wait 3", "tap GoalsButton", "wait 2", "tap CloseButton", "wait 1", "tap GoalsButton", "wait 1", "screen", "tap CollectButton", "wait 2", "screen",
			"tap ShareButton", "wait 1", "tap AcceptButton", "wait 1", "screen", "quit");
		List<string> screens = run.Screens();
		Assert.Contains("button CollectButton", screens[0]);
		Assert.DoesNotContain("dialog GoalInfoDialog", screens[1]);
		Assert.Contains("dialog GoalCompleteDialog", screens[1]);
		Assert.Contains(@"label TitleLabel ""Second house opens its doors""", screens[1]);
		Assert.Contains(@"label SubtitleLabel ""DefaultCityName welcomes its new neighbours""", screens[1]);
		Assert.Equal(550, HostRun.Hud(screens[1], "Coins"));
		// The shot's camera is back where it was: the factory stands at the same place on screen.
		string factory = Regex.Match(screens[0], "world Factory_L1 .*").Value;
		Assert.StartsWith("world", factory);
		Assert.Contains(factory, screens[1]);

		string[] share = File.ReadAllText(Path.Combine(data, "shares.log")).Split('\t', '\n');
		Assert.Equal(new[] { "Second house opens its doors", "Second house opens its doors", "" }, share[1..]);
		// A PNG of the 1280x720 screen shot at 1024x576 (at most 1024 on the long side).
		byte[] image = File.ReadAllBytes(share[0]);
		Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, image[0..4]);
		Assert.Equal(new byte[] { 0, 0, 4, 0, 0, 0, 2, 64 }, image[16..24]);

		Assert.DoesNotContain("dialog GoalCompleteDialog", screens[2]);
		Assert.Contains("Goal_BuildHouse", SavedCity.Read(data).GetProperty("Components").GetProperty("GoalsManager").GetProperty("f").GetRawText());
	}
}
