// Reads the player's save as the game left it in a data folder: the user blob (zlib-compressed JSON).
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text.Json;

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
}
