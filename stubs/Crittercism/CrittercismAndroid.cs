// Stand-in for CrittercismAndroid (the Crittercism crash-reporting SDK's Android plugin): nothing is sent; every call
// is recorded, one line each, in crittercism.log in the data folder (Application.persistentDataPath).
using System.IO;
using System.Linq;
using UnityEngine;

public static class CrittercismAndroid
{
	public static void Init(string appId, CrittercismConfig config)
	{
		Record("Init", appId, "logcat=" + config.LogcatReportingEnabled, "version=" + config.CustomVersionName);
	}

	public static void LeaveBreadcrumb(string breadcrumb)
	{
		Record("LeaveBreadcrumb", breadcrumb);
	}

	public static void SetUsername(string username)
	{
		Record("SetUsername", username);
	}

	public static void SetOptOut(bool optOut)
	{
		Record("SetOptOut", optOut.ToString());
	}

	public static void SetMetadata(string[] keys, string[] values)
	{
		Record("SetMetadata", keys.Select((k, i) => k + "=" + (i < values.Length ? values[i] : null)).ToArray());
	}

	private static void Record(string call, params string[] args)
	{
		string folder = Application.persistentDataPath;
		if (string.IsNullOrEmpty(folder))
		{
			return;
		}
		Directory.CreateDirectory(folder);
		File.AppendAllText(Path.Combine(folder, "crittercism.log"), call + "\t" + string.Join("\t", args.Select(a => a ?? "null")) + "\n");
	}
}
