// Customer support, in the test process: the settings dialog's troubleshooting button hands the player to the
// Helpshift stand-in (this device has more memory than HelpshiftSdkMinMemory), not to the support web page.
using System.IO;
using UnityEngine;
using Xunit;

public class SupportTests
{
	[Fact]
	public void TroubleshootingOpensHelpshiftsFaqsForThePlayer()
	{
		string data = HostRun.NewDataFolder();
		using (InProcessGame game = new InProcessGame(data))
		{
			SVUIManager.Instance.OpenDialogByProtoId("SettingsDialog");
			game.Run("wait 1");
			game.Screen();
			game.Run("tap TroubleshootingButton", "wait 1");

			string record = File.ReadAllText(Path.Combine(data, "helpshift.log"));
			string player = SVGameManager.PlayerIDString;
			Assert.Contains("setUserIdentifier\t" + player + "\n", record);
			Assert.Contains("updateMetaData\t{hs-tags=[cityville_mobile, android], uid=" + player + ",", record);
			Assert.EndsWith("showFAQs\t{requireEmail=yes}\n", record);
			Assert.Empty(EngineLoop.OpenedUrls);
		}
	}
}
