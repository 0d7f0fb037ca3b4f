// The interstitial ad, in the test process: tried twice through the game's adapter.
using System.IO;
using System.Linq;
using Xunit;

public class AdTests
{
	[Fact]
	public void AnInterstitialShowsOnceAndTheNextIsHeldBackByItsCooldown()
	{
		string data = HostRun.NewDataFolder();
		using (InProcessGame game = new InProcessGame(data))
		{
			// Ads wait for the first-time tutorial to be over.
			FlagsHelper.SetFlag(GoalsManager.FTUE_COMPLETE_FLAG);

			new Cityville.InterstitialAdAdapter().TryExecute();
			game.Run("wait 1");
			// A new adapter reads the shown-ad history back from its blob.
			new Cityville.InterstitialAdAdapter().TryExecute();
			game.Run("wait 1");

			string[] shown = File.ReadAllLines(Path.Combine(data, "Ads", "ads.jsonl")).Where(l => l.Contains("\"call\":\"show\"")).ToArray();
			Assert.Single(shown);
			Assert.Contains("\"type\":\"Interstitial\"", shown[0]);
		}
	}
}
