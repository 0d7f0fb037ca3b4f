/*
 * Drives the debug panel through its buttons and checks what each leaves behind: frame statistics,
 * a saved and a reloaded blob, an automator run that stops by itself, an upload to a local HTTP
 * receiver, and the log console. HostRun tests start a separate host on a fresh data folder with a
 * script of commands, then read its log and its `screen` dumps in order. InProcessGame tests run
 * the commands inside the test process, so they can read the managers' singletons directly.
 * MemoryStatsTests checks that the scene's memory statistics sample only once their persisted
 * switch is on.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

public class DebugPanelTests
{
	/// <summary>
	/// Reads one statistic from a screen dump: the first `label Output` line holding the name as a
	/// whole word, then a space, a number and another space. For example, `frametimeMin 16.5 `
	/// gives 16.5. A missing statistic fails the test with the whole screen as the message, and the
	/// invariant culture keeps the dot as the decimal point.
	/// </summary>
	private static float Stat(string screen, string name)
	{
		Match match = Regex.Match(screen, @"label Output "".*\b" + name + @" ([0-9.E-]+) ");
		Assert.True(match.Success, name + " in\n" + screen);
		return float.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture);
	}

	[Fact]
	public void ThePanelShowsFrameStatsSavesTheBlobAndLoadsATestBlob()
	{
		string data = HostRun.NewDataFolder();
		HostRun run = HostRun.Start(data, "tap DebugPanelButton", "wait 1", "tap StatsButton", "wait 1", "screen",
			"tap SaveBlobButton", "wait 1", "screen", "tap LoadBlobButton", "wait 3", "screen", "quit");
		Assert.DoesNotContain("[Error]", run.Log);
		Assert.DoesNotContain("[Exception]", run.Log);
		List<string> screens = run.Screens();

		// screens[0] is the dump after the stats button, and the three frametimes must be ordered
		// min ≤ avg ≤ max.
		Assert.True(Stat(screens[0], "frametimeMin") > 0f);
		Assert.True(Stat(screens[0], "frametimeAvg") >= Stat(screens[0], "frametimeMin"));
		Assert.True(Stat(screens[0], "frametimeMax") >= Stat(screens[0], "frametimeAvg"));
		Assert.True(Stat(screens[0], "drawcallCount") > 0f);
		Assert.InRange(Stat(screens[0], "Fps"), 29f, 31f);
		Assert.True(Stat(screens[0], "appLoadTime") > 0f);

		Assert.Contains(@"label Output ""SaveUserBlob QABlob.txt: True""", screens[1]);
		Assert.True(File.Exists(Path.Combine(data, "QABlob.txt")));

		// The test blob's city replaces the running one.
		Assert.Equal(4321, HostRun.Hud(screens[2], "Coins"));
		Assert.DoesNotContain("JobBoard", screens[2]);
	}

	[Fact]
	public void ThePanelRunsTheAutomatorForADayOnANewCityAndItStops()
	{
		using (InProcessGame game = new InProcessGame(HostRun.NewDataFolder()))
		{
			game.Run("tap DebugPanelButton", "wait 1", "tap SimulateButton");
			CitySimulationManager simulator = CitySimulationManager.Instance;
			Assert.True(simulator.IsSimulating);
			// The test waits at most 60 times ten seconds, and leaves the loop as soon as the
			// simulation reports that it has stopped.
			for (int i = 0; i < 60 && simulator.IsSimulating; i++)
			{
				game.Run("wait 10");
			}

			Assert.False(simulator.IsSimulating);
			Assert.Equal(1f, Time.timeScale);
			Assert.True(CitySimulationSessionManager.Instance.CurrentSimulationTimeSpan.Days >= 1);
			Assert.True(CityLoggingManager.Instance.GetLogs(100, new List<LogType> { LogType.Log }, "CitySimulation session").Count >= 3);
			Assert.Empty(CityLoggingManager.Instance.GetLogs(100, new List<LogType> { LogType.Error, LogType.Exception }, string.Empty));
		}
	}

	[Fact]
	public void ThePanelUploadsTheBlobToALocalReceiverAndOpensTheLogConsole()
	{
		string url;
		Task<string> received;
		using (HttpListener receiver = DebugHooksTests.Receiver(out url, out received))
		using (InProcessGame game = new InProcessGame(HostRun.NewDataFolder()))
		{
			// The upload URL is changed in the loaded game data before the tap, so the blob goes
			// to this test's listener.
			SVProtoDatabase.GetSetting("QABlobUploadUrl").stringValue = url;
			game.Run("tap DebugPanelButton", "wait 1", "tap UploadBlobButton");
			DebugHooksTests.WaitFor(game, received);
			Assert.Contains("name=fileUpload; filename=QABlob.txt", received.Result);

			// An error of the session (a test blob that is not shipped) shows in the console the panel opens.
			CityDebugHooks.LoadTestBlob("NoSuchBlob").MoveNext();
			game.Run("tap LogConsoleButton", "wait 1", "tap ErrorCheck", "wait 1");
			string screen = game.Screen();
			Assert.DoesNotContain("dialog DebugPanel", screen);
			Assert.Contains(@"label Label ""Could not find file TestBlobs/NoSuchBlob""", screen);
		}
	}
}

public class MemoryStatsTests
{
	[Fact]
	public void TheScenesMemoryStatsSampleOnlyWhileTheirPrefIsOn()
	{
		using (InProcessGame game = new InProcessGame(HostRun.NewDataFolder()))
		{
			// The component starts disabled and gives no summary until its preference is switched
			// on.
			DetailedMemoryStats stats = UnityEngine.Object.FindObjectOfType<DetailedMemoryStats>();
			Assert.False(stats.enabled);
			Assert.Null(stats.GetSectionSummary());

			stats.PersistedEnabled = true;
			game.Run("wait 0.1");
			Assert.Equal(1, PlayerPrefs.GetInt("DetailedMemoryStatsEnabled"));
			Assert.NotEmpty(stats.GetSectionSummary());
		}
	}
}
