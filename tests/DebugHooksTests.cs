using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

public class DebugHooksTests
{
	[Fact]
	public void QaUploadsTheBlobToALocalReceiverTurnsCloudSyncOffAndLoadsATestBlob()
	{
		string data = HostRun.NewDataFolder();
		string url;
		Task<string> received;
		using (HttpListener receiver = Receiver(out url, out received))
		using (InProcessGame game = new InProcessGame(data))
		{
			// The shipped setting names a local port; the test points it at its own receiver.
			Assert.StartsWith("http://127.0.0.1:", (string)SVProtoDatabase.GetSetting("QABlobUploadUrl"));
			SVProtoDatabase.GetSetting("QABlobUploadUrl").stringValue = url;
			byte[] blob = File.ReadAllBytes(Path.Combine(data, "UserBlob"));
			CityDebugHooks.Instance.StartCoroutine(CityDebugHooks.UploadBlob("qa-city.txt", true));
			WaitFor(game, received);
			Assert.Contains("name=fileUpload; filename=qa-city.txt", received.Result);
			Assert.Contains(Encoding.Latin1.GetString(blob), received.Result);

			Assert.True(CityDebugHooks.SaveUserBlob("qa-city-copy"));
			Assert.Equal(File.ReadAllBytes(Path.Combine(data, "UserBlob")), File.ReadAllBytes(Path.Combine(data, "qa-city-copy")));

			CityDebugHooks.SetCloudSyncEnabled(false);
			Assert.False(CityDebugHooks.IsCloudSyncEnabled());
		}

		// Next start: cloud sync stays off; a test blob replaces the save, and the game is killed (no save on quit).
		Program.Boot(data);
		try
		{
			Assert.False(CityDebugHooks.IsCloudSyncEnabled());
			string output = null;
			CityDebugHooks.Instance.StartCoroutine(CityDebugHooks.LoadTestBlob("QACity.txt", s => output = s));
			Assert.Equal("true\n", output);
		}
		finally
		{
			UnityEngine.EngineLoop.Reset();
		}

		HostRun run = HostRun.Start(data, "screen", "quit");
		Assert.Contains("loading the saved city", run.Log);
		Assert.DoesNotContain("cloud sync", run.Log);
		Assert.Matches(@"label CoinsAmount ""4321""", run.Output);
		Assert.Equal(2, System.Text.RegularExpressions.Regex.Matches(run.Output, "world House_L1 House_L1 at").Count);
	}

	/// <summary>A receiver on a free local port for one upload; received is the request's body once it has come.</summary>
	internal static HttpListener Receiver(out string url, out Task<string> received)
	{
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		url = "http://127.0.0.1:" + port + "/citymobile/userblob/";
		HttpListener receiver = new HttpListener();
		receiver.Prefixes.Add(url);
		receiver.Start();
		received = receiver.GetContextAsync().ContinueWith(t =>
		{
			HttpListenerContext context = t.Result;
			string body = new StreamReader(context.Request.InputStream, Encoding.Latin1).ReadToEnd();
			context.Response.StatusCode = 200;
			context.Response.Close();
			return body;
		});
		return receiver;
	}

	/// <summary>The game runs until the upload has reached the receiver (20 s at most).</summary>
	internal static void WaitFor(InProcessGame game, Task<string> received)
	{
		Stopwatch clock = Stopwatch.StartNew();
		while (!received.IsCompleted && clock.Elapsed < TimeSpan.FromSeconds(20))
		{
			game.Run("wait 0.2");
		}
		Assert.True(received.IsCompleted, "the upload did not reach the receiver");
	}
}
