// Cloud sync from the host: one player on two devices (data folders), each meeting the servers the other left.
// The rule that decided a conflict is what the next upload reports (its BLOB_CONFLICT_RESULT_CODE header).
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Xunit;
using Code = SVCloudSyncV3ConflictResolutionResults.eDebugResultCode;

public class CloudSyncTests
{
	private static readonly string[] kStartAnOrder = { "tap Factory_L1", "wait 1", "screen", "tap ProductionOrderOption_Order_Goods_Small", "wait 1", "screen", "quit" };

	// The first device's player started on a new second device: its key and session, and the same servers.
	private static string SecondDevice(string first)
	{
		string second = HostRun.NewPlayerFolder();
		File.Copy(Path.Combine(first, "PlayerPrefs.txt"), Path.Combine(second, "PlayerPrefs.txt"));
		DataFolder.ShareServers(first, second);
		return second;
	}

	// A header of the last upload of the player's save, as the cloud storage kept it.
	private static string UploadHeader(string data, string name)
	{
		string player = DataFolder.GetPref(data, "SVGameManager.PlayerId");
		string headers = File.ReadAllText(Path.Combine(data, "Services", "CloudStorage", player, "v3.blob.headers"));
		return JsonDocument.Parse(headers).RootElement.GetProperty(name).GetString();
	}

	[Fact]
	public void TheSamePlayerOnASecondDeviceGetsTheCityFromTheCloud()
	{
		string first = HostRun.NewDataFolder();
		string ordered = HostRun.Start(first, kStartAnOrder).Screens()[1];

		// No save on the second device: the cloud save is taken.
		string second = SecondDevice(first);
		HostRun run = HostRun.Start(second, "screen", "quit");
		Assert.Contains("cloud sync Downloaded", run.Log);
		Assert.Equal(HostRun.Hud(ordered, "Coins"), HostRun.Hud(run.Screens()[0], "Coins"));
		Assert.Equal(((int)Code.FailedLocalBlobLoad).ToString(), UploadHeader(second, "BLOB_CONFLICT_RESULT_CODE"));
		Assert.Equal(HostRun.Hud(ordered, "Coins"), SavedCity.Detail(second, "Coins"));
	}

	[Fact]
	public void WhenBothDevicesPlayedSinceTheyMetThePlayerChoosesWhichCityToKeep()
	{
		string first = HostRun.NewDataFolder();
		HostRun.Start(first, kStartAnOrder);
		string second = SecondDevice(first);
		string taken = HostRun.Start(second, "screen", "quit").Screens()[0];

		// The first device plays on against the servers it knew, then meets the second device's upload.
		string played = HostRun.Start(first, kStartAnOrder).Screens()[1];
		Assert.NotEqual(HostRun.Hud(taken, "Coins"), HostRun.Hud(played, "Coins"));
		DataFolder.ShareServers(second, first);
		HostRun run = HostRun.Start(first, "wait 1", "screen", "tap RemoteButton", "wait 1", "screen", "quit");
		List<string> screens = run.Screens();
		Assert.Contains("dialog CloudSyncDialog", screens[0]);
		Assert.DoesNotContain("dialog CloudSyncDialog", screens[1]);
		Assert.Contains("cloud sync Downloaded", run.Log);
		Assert.Equal(HostRun.Hud(taken, "Coins"), HostRun.Hud(screens[1], "Coins"));
		// The choice and the rule (none could decide) go with the next upload.
		Assert.Equal("CHOSE_REMOTE", UploadHeader(first, "BLOBCHOOSER"));
		Assert.Equal(((int)Code.ManualResolve).ToString(), UploadHeader(first, "BLOB_CONFLICT_RESULT_CODE"));
		Assert.Equal(HostRun.Hud(taken, "Coins"), SavedCity.Detail(first, "Coins"));
	}
}
