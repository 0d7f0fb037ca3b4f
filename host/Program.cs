// The host: plays the Unity player's part and no more. It creates the startup object carrying CityMobileStartup
// (the scene's root), runs frames, and reads one command a line (tap, drag, type, wait, screen, quit).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

public static class Program
{
	private const int FramesPerStep = 6;

	public static int Main(string[] args)
	{
		string dataFolder = "data";
		string commandFile = null;
		for (int i = 0; i < args.Length; i++)
		{
			if (args[i] == "--data" && i + 1 < args.Length) dataFolder = args[++i];
			else if (args[i] == "--commands" && i + 1 < args.Length) commandFile = args[++i];
			else if (args[i] == "--store" && i + 1 < args.Length) ServiceStandIns.ServiceHost.StoreRoot = args[++i];
			else { Console.Error.WriteLine("usage: CityHost [--data FOLDER] [--commands FILE] [--store FOLDER]"); return 2; }
		}

		Boot(dataFolder);
		TextReader input = commandFile != null ? new StreamReader(commandFile) : Console.In;
		string line;
		while ((line = input.ReadLine()) != null)
		{
			if (!Run(line.Trim()))
			{
				return 0;
			}
		}
		Quit();
		return 0;
	}

	/// <summary>Chooses the data folder, creates the startup object and lets the game come up.</summary>
	public static void Boot(string dataFolder)
	{
		EngineLoop.Initialize(dataFolder, FindResources());
		// The scene's root; made again when the game reloads its scene.
		UnityEngine.SceneManagement.SceneManager.MainSceneContent = delegate
		{
			new GameObject("CityMobileStartup").AddComponent<CityMobileStartup>();
		};
		UnityEngine.SceneManagement.SceneManager.MainSceneContent();
		EngineLoop.RunSeconds(3f);
	}

	/// <summary>Runs one command; false once the game has quit.</summary>
	public static bool Run(string command)
	{
		string[] words = command.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0 || words[0].StartsWith("#"))
		{
			return true;
		}
		switch (words[0])
		{
			case "tap":
				Vector2 at;
				if (words.Length == 3) at = new Vector2(Number(words[1]), Number(words[2]));
				else if (!HostScreen.TryFind(string.Join(" ", words, 1, words.Length - 1), out at)) { Console.WriteLine("no such object on screen"); return true; }
				Touch(at, at, 1);
				break;
			case "drag":
				Touch(new Vector2(Number(words[1]), Number(words[2])), new Vector2(Number(words[3]), Number(words[4])), 10);
				break;
			case "type":
				if (!HostScreen.Type(words[1], string.Join(" ", words, 2, words.Length - 2))) Console.WriteLine("no such text field on screen");
				EngineLoop.RunFrames(FramesPerStep);
				break;
			case "wait":
				EngineLoop.RunSeconds(Number(words[1]));
				break;
			case "screen":
				Console.Write(HostScreen.Describe());
				Console.WriteLine();
				break;
			case "quit":
				Quit();
				return false;
			default:
				Console.WriteLine("unknown command: " + words[0]);
				break;
		}
		return true;
	}

	public static void Quit()
	{
		EngineLoop.SendApplicationPause(true);
		EngineLoop.Quit();
	}

	// One finger: down at from, moved to to over the given number of frames, then up.
	private static void Touch(Vector2 from, Vector2 to, int moveFrames)
	{
		Input.SetTouches(new Touch { fingerId = 0, position = from, phase = TouchPhase.Began, tapCount = 1 });
		EngineLoop.Frame();
		Vector2 last = from;
		for (int i = 1; i <= moveFrames; i++)
		{
			Vector2 p = from + (to - from) * ((float)i / moveFrames);
			TouchPhase phase = p == last ? TouchPhase.Stationary : TouchPhase.Moved;
			Input.SetTouches(new Touch { fingerId = 0, position = p, deltaPosition = p - last, deltaTime = Time.deltaTime, phase = phase, tapCount = 1 });
			EngineLoop.Frame();
			last = p;
		}
		Input.SetTouches(new Touch { fingerId = 0, position = to, phase = TouchPhase.Ended, tapCount = 1 });
		EngineLoop.Frame();
		EngineLoop.RunFrames(FramesPerStep);
	}

	private static float Number(string word)
	{
		return float.Parse(word, CultureInfo.InvariantCulture);
	}

	// src/Resources of this checkout, found upwards from the program's folder.
	private static string FindResources()
	{
		for (DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
		{
			string candidate = Path.Combine(dir.FullName, "src", "Resources");
			if (Directory.Exists(candidate)) return candidate;
		}
		return Path.Combine(AppContext.BaseDirectory, "Resources");
	}
}
