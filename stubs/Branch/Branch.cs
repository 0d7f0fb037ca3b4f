// Stand-in for Branch (the Branch deep-linking SDK's Unity component): no link service is reached; every call is
// recorded, one line each, in branch.log in the data folder (Application.persistentDataPath).
using System.IO;
using UnityEngine;

public class Branch : MonoBehaviour
{
	public static void Init(string branchKey)
	{
		Record("Init\t" + branchKey);
	}

	public static void initSession()
	{
		Record("initSession");
	}

	public static void setIdentity(string userId)
	{
		Record("setIdentity\t" + userId);
	}

	private static void Record(string line)
	{
		string folder = Application.persistentDataPath;
		if (string.IsNullOrEmpty(folder))
		{
			return;
		}
		Directory.CreateDirectory(folder);
		File.AppendAllText(Path.Combine(folder, "branch.log"), line + "\n");
	}
}
