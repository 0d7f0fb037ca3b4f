// The interstitial ad, from the host: the game tries one each time a city has loaded, here in two runs of one player.
using System.IO;
using System.Linq;
using Xunit;

public class AdTests
{
	[Fact]
	public void AnInterstitialShowsOnceAndTheNextIsHeldBackByItsCooldown()
	{
		// Ads wait for the first-time tutorial to be over: this city is past it.
		string data = HostRun.NewDataFolder();
		HostRun.Start(data, "wait 2", "quit");
		// The next run reads the shown-ad history back from its blob.
		HostRun run = HostRun.Start(data, "wait 2", "quit");
		Assert.DoesNotContain("[Exception]", run.Log);
		// The ad reads the device's memory (java.lang.Runtime, android.os.Debug) without an error.
		Assert.DoesNotContain("[Error]", run.Log);

		string[] shown = File.ReadAllLines(Path.Combine(data, "Ads", "ads.jsonl")).Where(l => l.Contains("\"call\":\"show\"")).ToArray();
		Assert.Single(shown);
		Assert.Contains("\"type\":\"Interstitial\"", shown[0]);
	}
}
