// Tracking, from the host: what the game counts lands in the track service stand-in's record.
using System.IO;
using Xunit;

public class TrackingTests
{
	[Fact]
	public void OpeningAndClosingTheStoreIsCountedByTheTrackService()
	{
		string data = HostRun.NewDataFolder();
		// The host plays these steps in order, so the store opens and closes before quit ends the
		// run and its log is checked.
		HostRun run = HostRun.Start(data, "wait 2", "tap StoreButton", "wait 1", "tap CloseButton", "wait 2", "quit");
		Assert.DoesNotContain("[Exception]", run.Log);

		// The record lives under the fresh data folder, so only this run's events are read.
		string record = File.ReadAllText(Path.Combine(data, "Services", "Track", "events.jsonl"));
		// Matching is by exact substring, so key order and spacing in each record line must stay
		// as written.
		Assert.Contains("\"counter\":\"dialog\",\"value\":1,\"kingdom\":\"view\",\"phylum\":\"in_app_purchase\",\"class\":\"HUD\",\"genus\":\"$0.99 | $4.99 | $9.99 | $19.99 | $49.99\"", record);
		Assert.Contains("\"counter\":\"dialog\",\"value\":1,\"kingdom\":\"click\",\"phylum\":\"in_app_purchase\",\"class\":\"close\"", record);
	}
}
