// Customer support, from the host: the settings dialog's troubleshooting button hands the player to the Helpshift
// stand-in (this device has more memory than HelpshiftSdkMinMemory), not to the support web page.
using System.IO;
using Xunit;

public class SupportTests
{
	[Fact]
	public void TroubleshootingOpensHelpshiftsFaqsForThePlayer()
	{
		string data = HostRun.NewDataFolder();
		HostRun run = HostRun.Start(data, "wait 1", "tap SettingsButton", "wait 1", "tap TroubleshootingButton", "wait 1", "quit");
		Assert.DoesNotContain("[Exception]", run.Log);

		string record = File.ReadAllText(Path.Combine(data, "helpshift.log"));
		string player = DataFolder.GetPref(data, "SVGameManager.PlayerId");
		Assert.Contains("setUserIdentifier\t" + player + "\n", record);
		Assert.Contains("updateMetaData\t{hs-tags=[cityville_mobile, android], uid=" + player + ",", record);
		Assert.EndsWith("showFAQs\t{requireEmail=yes}\n", record);
	}
}
