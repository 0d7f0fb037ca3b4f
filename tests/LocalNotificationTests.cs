// Local notifications, from the host: a new city's first session schedules its next timed city project with the
// device (the local notification plugin's stand-in keeps the schedule in the data folder); once the player has
// switched the Buildings notifications off in the settings, a day later none is scheduled.
using System.IO;
using System.IO.Compression;
using System.Text.Json.Nodes;
using Xunit;

public class LocalNotificationTests
{
	[Fact]
	public void TheNextTimedProjectIsScheduledUnlessTheBuildingsToggleIsOff()
	{
		string data = HostRun.NewPlayerFolder();
		string schedule = Path.Combine(data, "Notifications", "scheduled.jsonl");
		HostRun.Start(data, "wait 3", "tap CloseButton", "wait 1", "quit");
		// The next timed project comes after the timed cooldown and duration (3600 s each).
		Assert.Equal(new[] { @"{""type"":""city_project"",""delaySeconds"":7200,""text"":""city_project_timed""}" }, File.ReadAllLines(schedule));

		HostRun.Start(data, "wait 1", "tap SettingsButton", "wait 1", "tap AdvancedNotifsToggle", "wait 1", "tap NotificationToggle", "wait 1", "quit");
		ADayLater(data);
		HostRun run = HostRun.Start(data, "wait 2", "quit");
		Assert.Single(File.ReadAllLines(schedule));
		Assert.DoesNotContain("[Error]", run.Log);
	}

	// The save as it is a day after it was written: its city projects' times (the last notification, the next timed
	// project) a day earlier.
	private static void ADayLater(string data)
	{
		string file = Path.Combine(data, "UserBlob");
		JsonNode blob;
		using (ZLibStream zlib = new ZLibStream(File.OpenRead(file), CompressionMode.Decompress))
		{
			blob = JsonNode.Parse(zlib);
		}
		JsonNode projects = blob["Components"]["CityProjectsManager"];
		projects["lsn"] = (long)projects["lsn"] - 86400;
		projects["nte"] = (long)projects["nte"] - 86400;
		using (ZLibStream zlib = new ZLibStream(File.Create(file), CompressionLevel.Optimal))
		{
			zlib.Write(System.Text.Encoding.UTF8.GetBytes(blob.ToJsonString()));
		}
	}
}
