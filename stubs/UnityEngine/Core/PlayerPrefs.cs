// Stand-in for UnityEngine.PlayerPrefs (engine stand-in): small keyed settings, kept in memory and written by
// Save (and on EngineLoop.Quit) to PlayerPrefs.txt in the data folder, from where EngineLoop.Initialize reads them.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		private const string FileName = "PlayerPrefs.txt";
		private static readonly Dictionary<string, object> s_values = new Dictionary<string, object>();

		public static int GetInt(string key)
		{
			return GetInt(key, 0);
		}

		public static int GetInt(string key, int defaultValue)
		{
			object v;
			return s_values.TryGetValue(key, out v) && v is int ? (int)v : defaultValue;
		}

		public static void SetInt(string key, int value)
		{
			s_values[key] = value;
		}

		public static string GetString(string key)
		{
			return GetString(key, "");
		}

		public static string GetString(string key, string defaultValue)
		{
			object v;
			return s_values.TryGetValue(key, out v) && v is string ? (string)v : defaultValue;
		}

		public static void SetString(string key, string value)
		{
			s_values[key] = value ?? "";
		}

		// One line per key: type letter (i, s), key and value, tab-separated, with \ \t \n \r escaped.
		public static void Save()
		{
			string path = FilePath();
			// With no data folder Save writes nothing, so the values last only in memory; Unity
			// writes them to its own platform store.
			if (path == null)
			{
				return;
			}
			StringBuilder sb = new StringBuilder();
			foreach (KeyValuePair<string, object> pair in s_values)
			{
				string type = pair.Value is int ? "i" : "s";
				string value = pair.Value is int ? ((int)pair.Value).ToString(CultureInfo.InvariantCulture) : (string)pair.Value;
				sb.Append(type).Append('\t').Append(Escape(pair.Key)).Append('\t').Append(Escape(value)).Append('\n');
			}
			File.WriteAllText(path, sb.ToString(), new UTF8Encoding(false));
		}

		internal static void Load()
		{
			s_values.Clear();
			string path = FilePath();
			if (path == null || !File.Exists(path))
			{
				return;
			}
			foreach (string line in File.ReadAllText(path, Encoding.UTF8).Split('\n'))
			{
				string[] parts = line.Split('\t');
				if (parts.Length != 3)
				{
					continue;
				}
				string key = Unescape(parts[1]);
				string value = Unescape(parts[2]);
				switch (parts[0])
				{
					case "i":
						s_values[key] = int.Parse(value, CultureInfo.InvariantCulture);
						break;
					default:
						s_values[key] = value;
						break;
				}
			}
		}

		internal static void ResetStatics()
		{
			s_values.Clear();
		}

		private static string FilePath()
		{
			string folder = Application.s_persistentDataPath;
			return string.IsNullOrEmpty(folder) ? null : Path.Combine(folder, FileName);
		}

		private static string Escape(string s)
		{
			return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
		}

		private static string Unescape(string s)
		{
			StringBuilder sb = new StringBuilder(s.Length);
			for (int i = 0; i < s.Length; i++)
			{
				char c = s[i];
				if (c == '\\' && i + 1 < s.Length)
				{
					char n = s[++i];
					sb.Append(n == 't' ? '\t' : n == 'n' ? '\n' : n == 'r' ? '\r' : n);
				}
				else
				{
					sb.Append(c);
				}
			}
			return sb.ToString();
		}
	}
}
