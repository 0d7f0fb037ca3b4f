// Stand-in for the maker's client-property (runtime variables) service, the far side of DRAVALINConfigManager: it
// answers the DAPI call "ClientProperty.get" with the values kept in ClientProperty/values.json under
// ServiceHost.StoreRoot (the data folder), a JSON object of name to value; with no such file there are no values.
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using Wellezo.Core.UnityUtil;

namespace ServiceStandIns
{
	public static class ClientPropertyServer
	{
		public const string Route = "dapi/ClientProperty.";

		public static string ValuesFile
		{
			get { return Path.Combine(ServiceHost.StoreRoot, "ClientProperty", "values.json"); }
		}

		[ModuleInitializer]
		internal static void Install()
		{
			ServiceHost.Register(Route, Handle);
		}

		private static string Handle(string method, string path, Dictionary<string, object> body, string playerId, out int status)
		{
			if (path != Route + "get")
			{
				status = 404;
				return "{\"error\":\"unknown method " + path + "\"}";
			}
			Dictionary<string, object> values = null;
			if (File.Exists(ValuesFile))
			{
				values = Json.Deserialize(File.ReadAllText(ValuesFile)) as Dictionary<string, object>;
				if (values == null)
				{
					status = 500;
					return "{\"error\":\"values.json is not a JSON object\"}";
				}
			}
			status = 200;
			return Json.Serialize(values ?? new Dictionary<string, object>());
		}
	}
}
