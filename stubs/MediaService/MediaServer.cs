// Stand-in for the maker's media service, the far side of Wellezo.Dravalin.WellezoMediaManager: it answers the DAPI
// call "Media.upload" ({"zid", "image": {"content", "name", "type"}}) by keeping the image as it was sent in
// Media/{playerId}/{name}.json under ServiceHost.StoreRoot (a later upload of the same name replaces it), and
// replies with an empty object.
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using Wellezo.Core.UnityUtil;

namespace ServiceStandIns
{
	public static class MediaServer
	{
		public const string Route = "dapi/Media.";

		public static string RootFolder
		{
			get { return Path.Combine(ServiceHost.StoreRoot, "Media"); }
		}

		[ModuleInitializer]
		internal static void Install()
		{
			ServiceHost.Register(Route, Handle);
		}

		private static string Handle(string method, string path, Dictionary<string, object> body, string playerId, out int status)
		{
			if (path != Route + "upload")
			{
				status = 404;
				return "{\"error\":\"unknown method " + path + "\"}";
			}
			Dictionary<string, object> image = body == null ? null : WellezoUtil.GetDictionary(body, "image");
			if (image == null)
			{
				status = 400;
				return "{\"error\":\"no image\"}";
			}
			string folder = Path.Combine(RootFolder, ServiceHost.SafeName(playerId));
			Directory.CreateDirectory(folder);
			string name = WellezoUtil.GetOrDefaultString(image, "name", "upload");
			File.WriteAllText(Path.Combine(folder, ServiceHost.SafeName(name) + ".json"), Json.Serialize(image));
			status = 200;
			return "{}";
		}
	}
}
