// Runs the game as its user does: the host program with a data folder and a file of commands.
using System;
using System.Diagnostics;
using System.IO;

public sealed class HostRun
{
	public string Output;
	public string Log;

	public static string NewDataFolder()
	{
		string folder = Path.Combine(Path.GetTempPath(), "citytest-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(folder);
		return folder;
	}

	public static HostRun Start(string dataFolder, params string[] commands)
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
		using (Process process = Process.Start(info))
		{
			System.Threading.Tasks.Task<string> log = process.StandardError.ReadToEndAsync();
			string output = process.StandardOutput.ReadToEnd();
			if (!process.WaitForExit(120000))
			{
				process.Kill();
				throw new TimeoutException("the host did not quit");
			}
			return new HostRun { Output = output, Log = log.Result };
		}
	}
}
