// The game run inside the test process, as the host runs it (Program.Boot / Run / Quit), for jobs a command
// file cannot reach (typing into a field, calling the game's own code between commands). Dispose quits the
// game and clears the engine, so the next run starts from the data folder alone.
using System;
using UnityEngine;

public sealed class InProcessGame : IDisposable
{
	private bool _quit;

	public InProcessGame(string dataFolder)
	{
		// A new process starts without a touch left to swallow from an earlier game in this one.
		typeof(GeneralGameEventsUIManager).GetField("_uiSwallowedTouch", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, false);
		Program.Boot(dataFolder);
	}

	public void Run(params string[] commands)
	{
		foreach (string command in commands)
		{
			Program.Run(command);
		}
	}

	/// <summary>What the screen shows (the host's `screen`); taps by name find what it last listed.</summary>
	public string Screen()
	{
		return HostScreen.Describe();
	}

	public void Quit()
	{
		if (!_quit)
		{
			_quit = true;
			Program.Quit();
		}
	}

	public void Dispose()
	{
		Quit();
		EngineLoop.Reset();
	}
}
