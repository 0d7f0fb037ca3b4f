// Moves a player's state between data folders, as when one player's device and servers meet another's.
using System.IO;

public static class DataFolder
{
	public static void Copy(string from, string to)
	{
		Directory.CreateDirectory(to);
		foreach (string file in Directory.GetFiles(from))
		{
			File.Copy(file, Path.Combine(to, Path.GetFileName(file)), true);
		}
		foreach (string folder in Directory.GetDirectories(from))
		{
			Copy(folder, Path.Combine(to, Path.GetFileName(folder)));
		}
	}

	/// <summary>The stand-in servers' state of one folder given to another (both devices meet the same servers).</summary>
	public static void ShareServers(string from, string to)
	{
		string target = Path.Combine(to, "Services");
		if (Directory.Exists(target))
		{
			Directory.Delete(target, true);
		}
		Copy(Path.Combine(from, "Services"), target);
	}

	/// <summary>A string PlayerPrefs value as the engine keeps it on disk (one "s\tkey\tvalue" line each).</summary>
	public static string GetPref(string folder, string key)
	{
		foreach (string line in File.ReadAllLines(Path.Combine(folder, "PlayerPrefs.txt")))
		{
			string[] parts = line.Split('\t', 3);
			if (parts.Length == 3 && parts[1] == key)
			{
				return parts[2];
			}
		}
		return null;
	}

	public static void SetPref(string folder, string key, string value)
	{
		string path = Path.Combine(folder, "PlayerPrefs.txt");
		string[] lines = File.ReadAllLines(path);
		for (int i = 0; i < lines.Length; i++)
		{
			string[] parts = lines[i].Split('\t', 3);
			if (parts.Length == 3 && parts[1] == key)
			{
				lines[i] = "s\t" + key + "\t" + value;
			}
		}
		File.WriteAllLines(path, lines);
	}
}
