// Stand-in for Helpshift.HelpshiftSdk (the Helpshift customer-support SDK): nothing is shown; every call is recorded,
// one line each, in helpshift.log in the data folder (Application.persistentDataPath).
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Helpshift
{
	public class HelpshiftSdk
	{
		private static HelpshiftSdk instance;

		public static HelpshiftSdk getInstance()
		{
			if (instance == null)
			{
				instance = new HelpshiftSdk();
			}
			return instance;
		}

		public void install(string apiKey, string domainName, string appId)
		{
			Record("install", apiKey, domainName, appId);
		}

		public void login(string identifier, string name, string email)
		{
			Record("login", identifier, name, email);
		}

		public void setSDKLanguage(string locale)
		{
			Record("setSDKLanguage", locale);
		}

		public void setNameAndEmail(string userName, string email)
		{
			Record("setNameAndEmail", userName, email);
		}

		public void setUserIdentifier(string identifier)
		{
			Record("setUserIdentifier", identifier);
		}

		public void updateMetaData(Dictionary<string, object> metaData)
		{
			Record("updateMetaData", Describe(metaData));
		}

		/// <summary>
		/// Only the configuration map, flattened into text, is written to the log here; the
		/// Helpshift SDK opens its FAQ screen at this call.
		/// </summary>
		public void showFAQs(Dictionary<string, object> configMap)
		{
			Record("showFAQs", Describe(configMap));
		}

		private static string Describe(object value)
		{
			if (value == null)
			{
				return "null";
			}
			if (value is string)
			{
				return (string)value;
			}
			IDictionary dictionary = value as IDictionary;
			if (dictionary != null)
			{
				return "{" + string.Join(", ", dictionary.Keys.Cast<object>().Select(k => k + "=" + Describe(dictionary[k]))) + "}";
			}
			IEnumerable list = value as IEnumerable;
			if (list != null)
			{
				return "[" + string.Join(", ", list.Cast<object>().Select(Describe)) + "]";
			}
			return value.ToString();
		}

		private static void Record(string call, params string[] args)
		{
			string folder = Application.persistentDataPath;
			if (string.IsNullOrEmpty(folder))
			{
				return;
			}
			Directory.CreateDirectory(folder);
			File.AppendAllText(Path.Combine(folder, "helpshift.log"), call + "\t" + string.Join("\t", args.Select(a => a ?? "null")) + "\n");
		}
	}
}
