// The player's save in a data folder: read as the game left it (the user blob, zlib-compressed JSON), or made
// from a test city through the game's own QA hook.
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text.Json;
using UnityEngine;
using Xunit;

public static class SavedCity
{
	public static JsonElement Read(string dataFolder)
	{
		using (FileStream file = File.OpenRead(Path.Combine(dataFolder, "UserBlob")))
		using (ZLibStream zlib = new ZLibStream(file, CompressionMode.Decompress))
		using (StreamReader reader = new StreamReader(zlib))
		{
			return JsonDocument.Parse(reader.ReadToEnd()).RootElement.Clone();
		}
	}

	/// <summary>The currency amounts the save's progress details record (coins, cash, level...).</summary>
	public static int Detail(string dataFolder, string name)
	{
		return Read(dataFolder).GetProperty("MetaData").GetProperty("Details").GetProperty(name).GetInt32();
	}

	/// <summary>
	/// A new data folder whose saved city is the test blob (src/Resources/TestBlobs), loaded by the game's own QA hook.
	/// </summary>
	public static string FromTestBlob(string blob)
	{
		string data = HostRun.NewDataFolder();
		Program.Boot(data);
		try
		{
			string output = null;
			CityDebugHooks.Instance.StartCoroutine(CityDebugHooks.LoadTestBlob(blob, s => output = s));
			Assert.Equal("true\n", output);
		}
		finally
		{
			EngineLoop.Reset();
		}
		return data;
	}

	/// <summary>The test blob loaded signed in to the store that host runs given it share (another player of that server side).</summary>
	public static string FromTestBlob(string blob, string store)
	{
		ServiceStandIns.ServiceHost.StoreRoot = store;
		try
		{
			return FromTestBlob(blob);
		}
		finally
		{
			ServiceStandIns.ServiceHost.StoreRoot = null;
		}
	}
}
