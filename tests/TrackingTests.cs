// Tracking, in the test process: what the game counts lands in the track service stand-in's record.
using System.IO;
using UnityEngine;
using Xunit;

public class TrackingTests
{
	[Fact]
	public void OpeningAndClosingTheStoreIsCountedByTheTrackService()
	{
		string data = HostRun.NewDataFolder();
		using (InProcessGame game = new InProcessGame(data))
		{
			for (int i = 0; i < 600 && !InAppPurchaseInitializer.Initialized; i++) EngineLoop.Frame();
			IAPDialog.TryOpenIAPDialog(IAPDialog.ViewReason.HUD);
			game.Run("wait 1");
			game.Screen();
			game.Run("tap CloseButton", "wait 2");

			string record = File.ReadAllText(Path.Combine(data, "Services", "Track", "events.jsonl"));
			Assert.Contains("\"counter\":\"dialog\",\"value\":1,\"kingdom\":\"view\",\"phylum\":\"in_app_purchase\",\"class\":\"HUD\",\"genus\":\"$0.99 | $4.99 | $9.99 | $19.99 | $49.99\"", record);
			Assert.Contains("\"counter\":\"dialog\",\"value\":1,\"kingdom\":\"click\",\"phylum\":\"in_app_purchase\",\"class\":\"close\"", record);
		}
	}
}
