// Stand-in for the maker's experiment service, the far side of SVExperimentManager: it answers the requests under
// "experiments/" that reach the service host. The experiments are kept in Experiments/experiments.json under
// ServiceHost.StoreRoot (the data folder), a JSON list of {name, players: [playerId...] (absent or empty: every
// player), overrides: [{id, field, value}]}, each override a game data record's id, a field path
// (SVProtoSerializer2Overrides) and the value. "experiments/overrides" (GET) answers {overrides: [...]}: the overrides
// of the experiments the signed-in player is in, in the file's order.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using Wellezo.Core.UnityUtil;

namespace ServiceStandIns
{
	public static class ExperimentServer
	{
		public const string Route = "experiments/";

		public static string ExperimentsFile
		{
			get { return Path.Combine(ServiceHost.StoreRoot, "Experiments", "experiments.json"); }
		}

		[ModuleInitializer]
		internal static void Install()
		{
			ServiceHost.Register(Route, Handle);
		}

		private static string Handle(string method, string path, Dictionary<string, object> body, string playerId, out int status)
		{
			if (string.IsNullOrEmpty(playerId))
			{
				status = 401;
				return "{\"error\":\"no player\"}";
			}
			if (path != Route + "overrides" || method != "GET")
			{
				status = 404;
				return "{\"error\":\"unknown experiment request " + path + "\"}";
			}
			List<object> overrides = new List<object>();
			List<object> experiments = File.Exists(ExperimentsFile) ? Json.Deserialize(File.ReadAllText(ExperimentsFile)) as List<object> : null;
			foreach (object item in experiments ?? new List<object>())
			{
				Dictionary<string, object> experiment = item as Dictionary<string, object>;
				IList players = experiment != null && experiment.ContainsKey("players") ? experiment["players"] as IList : null;
				if (experiment == null || (players != null && players.Count > 0 && !players.Contains(playerId)))
				{
					continue;
				}
				IList experimentOverrides = experiment.ContainsKey("overrides") ? experiment["overrides"] as IList : null;
				if (experimentOverrides != null)
				{
					foreach (object entry in experimentOverrides)
					{
						overrides.Add(entry);
					}
				}
			}
			Dictionary<string, object> answer = new Dictionary<string, object>();
			answer["overrides"] = overrides;
			status = 200;
			return Json.Serialize(answer);
		}
	}
}
