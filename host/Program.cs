// The host: plays the Unity player's part and no more. It creates the startup object carrying CityMobileStartup
// (the scene's root), runs frames, and reads one command a line (tap, drag, hold, pinch, type, back, wait, screen, quit).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

public static class Program
{
	private const int FramesPerStep = 6;

	// The finger a `hold` left down (a `drag` next moves it on; any other command lifts it first), or null.
	private static Vector2? s_held;
	private static Vector2[] s_last = new Vector2[0];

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
		if (s_held != null && words[0] != "drag")
		{
			Lift(s_held.Value);
		}
		float[] n;
		switch (words[0])
		{
			case "tap":
				Vector2 at;
				if (words.Length == 3 && (n = Numbers(words, 2, null)) != null) at = new Vector2(n[0], n[1]);
				else if (words.Length < 2 || !HostScreen.TryFind(string.Join(" ", words, 1, words.Length - 1), out at)) { Console.WriteLine("no such object on screen"); return true; }
				Fingers(TouchPhase.Began, at);
				Fingers(TouchPhase.Moved, at);
				Lift(at);
				break;
			case "drag":
				if ((n = Numbers(words, 4, "drag X1 Y1 X2 Y2")) == null) break;
				// After a hold the held finger moves on from where it is; else a finger goes down at X1 Y1.
				Vector2 from = s_held ?? new Vector2(n[0], n[1]);
				if (s_held == null) Fingers(TouchPhase.Began, from);
				s_held = null;
				Vector2 to = new Vector2(n[2], n[3]);
				for (int i = 1; i <= 10; i++)
				{
					Fingers(TouchPhase.Moved, from + (to - from) * (i / 10f));
				}
				Lift(to);
				break;
			case "hold":
				if ((n = Numbers(words, 3, "hold X Y SECONDS")) == null) break;
				Vector2 held = new Vector2(n[0], n[1]);
				Fingers(TouchPhase.Began, held);
				for (float t = 0f; t < n[2]; t += EngineLoop.FrameStep)
				{
					Fingers(TouchPhase.Moved, held);
				}
				s_held = held;
				break;
			case "pinch":
				if ((n = Numbers(words, 4, "pinch X Y FROM TO")) == null) break;
				Vector2 centre = new Vector2(n[0], n[1]);
				for (int i = 0; i <= 11; i++)
				{
					Vector2 half = new Vector2(Mathf.Lerp(n[2], n[3], Mathf.Min(i, 10) / 10f) / 2f, 0f);
					Fingers(i == 0 ? TouchPhase.Began : i == 11 ? TouchPhase.Ended : TouchPhase.Moved, centre - half, centre + half);
				}
				EngineLoop.RunFrames(FramesPerStep);
				break;
			case "type":
				if (words.Length < 2 || !HostScreen.Type(words[1], string.Join(" ", words, 2, words.Length - 2))) Console.WriteLine("no such text field on screen");
				EngineLoop.RunFrames(FramesPerStep);
				break;
			case "back":
				// The device's back button (the Escape key): down for one frame, then up.
				Input.SetKey(KeyCode.Escape, true);
				EngineLoop.Frame();
				Input.SetKey(KeyCode.Escape, false);
				EngineLoop.RunFrames(FramesPerStep);
				break;
			case "wait":
				if ((n = Numbers(words, 1, "wait SECONDS")) != null) EngineLoop.RunSeconds(n[0]);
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
		if (s_held != null)
		{
			Lift(s_held.Value);
		}
		EngineLoop.SendApplicationPause(true);
		EngineLoop.Quit();
	}

	// The fingers on the screen for one frame: finger i at at[i], moved by the distance from where it was the frame
	// before (still when it has not moved).
	private static void Fingers(TouchPhase phase, params Vector2[] at)
	{
		Touch[] touches = new Touch[at.Length];
		for (int i = 0; i < at.Length; i++)
		{
			Vector2 delta = phase == TouchPhase.Began || i >= s_last.Length ? Vector2.zero : at[i] - s_last[i];
			TouchPhase fingerPhase = phase == TouchPhase.Moved && delta == Vector2.zero ? TouchPhase.Stationary : phase;
			touches[i] = new Touch { fingerId = i, position = at[i], deltaPosition = delta, deltaTime = Time.deltaTime, phase = fingerPhase, tapCount = 1 };
		}
		Input.SetTouches(touches);
		EngineLoop.Frame();
		s_last = at;
	}

	// One finger lifted at at; the game gets a few frames to answer.
	private static void Lift(Vector2 at)
	{
		s_held = null;
		Fingers(TouchPhase.Ended, at);
		EngineLoop.RunFrames(FramesPerStep);
	}

	// The command's numbers after its word, or null (and its usage printed, if given) when it lacks them.
	private static float[] Numbers(string[] words, int count, string usage)
	{
		float[] numbers = new float[count];
		for (int i = 0; i < count; i++)
		{
			if (i + 1 >= words.Length || !float.TryParse(words[i + 1], NumberStyles.Float, CultureInfo.InvariantCulture, out numbers[i]))
			{
				if (usage != null) Console.WriteLine("usage: " + usage);
				return null;
			}
		}
		return numbers;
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
