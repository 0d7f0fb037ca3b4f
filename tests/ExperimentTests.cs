// Experiment overrides, from the host: the experiment service's state puts the player in an experiment that doubles
// the timed city projects' duration (a field of the city projects' data tables); the game applies it to its data
// and its city projects use it, so the next timed project notified in the first session comes an hour later.
using System.IO;
using Xunit;

public class ExperimentTests
{
	[Fact]
	public void AnExperimentsOverrideChangesTheTimedProjectsDuration()
	{
		string data = HostRun.NewPlayerFolder();
		Directory.CreateDirectory(Path.Combine(data, "Services", "Experiments"));
		File.WriteAllText(Path.Combine(data, "Services", "Experiments", "experiments.json"),
			@"[{""name"": ""LongerTimedProjects"", ""overrides"": [{""id"": ""CityProjectDataTables"", ""field"": ""16"", ""value"": 2}]}]");
		HostRun run = HostRun.Start(data, "wait 3", "tap CloseButton", "wait 1", "quit");
		// The timed cooldown (3600 s) and twice the timed duration (3600 s).
		Assert.Contains(@"""delaySeconds"":10800", File.ReadAllText(Path.Combine(data, "Notifications", "scheduled.jsonl")));
		Assert.DoesNotContain("[Error]", run.Log);
	}
}
