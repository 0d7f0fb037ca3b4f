// Runs the game as its user does: the host program with a data folder and a file of commands.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.Json;
using System.Text.RegularExpressions;
using Xunit;

public sealed class HostRun
{
	public string Output;
	public string Log;

	/// <summary>
	/// A new player's data folder holding a city past its first tutorial: the save that the host left
	/// after playing that tutorial once in this test run (the device and server state stay new).
	/// </summary>
	public static string NewDataFolder()
	{
		string folder = NewPlayerFolder();
		File.WriteAllBytes(Path.Combine(folder, "UserBlob"), PastTutorial.Value);
		return folder;
	}

	/// <summary>An empty data folder: a player who has never started the game.</summary>
	public static string NewPlayerFolder()
	{
		string folder = Path.Combine(Path.GetTempPath(), "citytest-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(folder);
		return folder;
	}

	// The new city once the host has tapped through its first tutorial (TutorialTests follows the same steps).
	private static readonly Lazy<byte[]> PastTutorial = new Lazy<byte[]>(() =>
	{
		string folder = NewPlayerFolder();
		HostRun run = Start(folder, "wait 3", "tap CloseButton", "wait 1", "quit");
		JsonElement flags = SavedCity.Read(folder).GetProperty("Components").GetProperty("Inventory_Flags").GetProperty("items");
		Assert.True(flags.TryGetProperty("FTUEComplete", out _), "the tutorial did not complete:\n" + run.Output + run.Log);
		return File.ReadAllBytes(Path.Combine(folder, "UserBlob"));
	});

	/// <summary>
	/// A new player's data folder holding a city at level 2: the player has built a second house and collected the first
	/// goal, whose reward levelled the city up (level 2 unlocks upgrades, the inventory button and the visitor train).
	/// </summary>
	public static string LevelTwoDataFolder()
	{
		string folder = NewPlayerFolder();
		File.WriteAllBytes(Path.Combine(folder, "UserBlob"), LevelTwo.Value);
		return folder;
	}

	/// <summary>The steps from a new city past its tutorial to level 2 (the goal's intro, its collect, the level-up, the newspaper).</summary>
	public static readonly string[] ToLevelTwo = { "wait 1", "tap MarketButton", "wait 1", "drag 430 140 430 420", "wait 1", "tap ConfirmButton",
		"wait 12", "tap GoalsButton", "wait 2", "tap CloseButton", "wait 2", "tap CollectButton", "wait 2", "tap CollectButton", "wait 2", "tap AcceptButton", "wait 1" };

	private static readonly Lazy<byte[]> LevelTwo = new Lazy<byte[]>(() =>
	{
		string folder = NewDataFolder();
		Start(folder, new List<string>(ToLevelTwo) { "quit" }.ToArray());
		return File.ReadAllBytes(Path.Combine(folder, "UserBlob"));
	});

	public static HostRun Start(string dataFolder, params string[] commands)
	{
		return StartWithStore(dataFolder, null, commands);
	}

	// What the game's own code logs as an error on good input: a player with no franchise has no franchise blob on the
	// storage server, whose "not found" FranchiseBlobLoadingManager logs whenever it looks that player up.
	private static readonly string[] GoodInputErrors = { "[FranchiseBlobLoadingManager] error=\"Storage status code failure w/ " };

	/// <summary>
	/// The host with the stand-in servers' store in the given folder (its --store): games given the same store
	/// are different players meeting one server side. A null store keeps it in the data folder. The test fails on an
	/// `[Error]` line of the log but for GoodInputErrors.
	/// </summary>
	public static HostRun StartWithStore(string dataFolder, string store, params string[] commands)
	{
		string commandFile = Path.Combine(dataFolder, "..", Path.GetFileName(dataFolder) + ".commands");
		File.WriteAllLines(commandFile, commands);
		ProcessStartInfo info = new ProcessStartInfo("dotnet")
		{
			RedirectStandardOutput = true,
			RedirectStandardError = true,
			UseShellExecute = false,
		};
		info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "CityHost.dll"));
		info.ArgumentList.Add("--data");
		info.ArgumentList.Add(dataFolder);
		info.ArgumentList.Add("--commands");
		info.ArgumentList.Add(commandFile);
		if (store != null)
		{
			info.ArgumentList.Add("--store");
			info.ArgumentList.Add(store);
		}
		using (Process process = Process.Start(info))
		{
			System.Threading.Tasks.Task<string> log = process.StandardError.ReadToEndAsync();
			string output = process.StandardOutput.ReadToEnd();
			if (!process.WaitForExit(120000))
			{
				process.Kill();
				throw new TimeoutException("the host did not quit");
			}
			List<string> unexpected = new List<string>(log.Result.Replace("\r", "").Split('\n'));
			unexpected.RemoveAll(line => !line.StartsWith("[Error]") || Array.Exists(GoodInputErrors, line.Contains));
			Assert.True(unexpected.Count == 0, "unexpected errors in the log:\n" + string.Join("\n", unexpected));
			return new HostRun { Output = output, Log = log.Result };
		}
	}

	/// <summary>What each `screen` command printed, in order (the host ends each with an empty line).</summary>
	public List<string> Screens()
	{
		List<string> screens = new List<string>();
		string current = "";
		foreach (string line in Output.Replace("\r", "").Split('\n'))
		{
			if (line.Length == 0)
			{
				screens.Add(current);
				current = "";
			}
			else if (!line.StartsWith("no such ") && !line.StartsWith("unknown command") && !line.StartsWith("usage: "))
			{
				current += line + "\n";
			}
		}
		screens.RemoveAt(screens.Count - 1);
		return screens;
	}

	/// <summary>The amount a HUD currency label shows on one screen.</summary>
	public static int Hud(string screen, string currency)
	{
		Match match = Regex.Match(screen, "label " + currency + @"Amount ""(\d+)""");
		Assert.True(match.Success, screen);
		return int.Parse(match.Groups[1].Value);
	}
}
