// Stand-in for the maker's "Zoom" real-time notification service, the far side of SVZoomClient: an in-process
// server keeping, under StoreFolder, the players that connected (connected.json) and each player's waiting
// notifications (mailbox_<playerId>.json: { "who", "what" }), so that a ping one player sends another receives.
using System.Collections.Generic;
using System.IO;
using Wellezo.Core.UnityUtil;

public static class ZoomServer
{
	private static string _storeFolder;

	/// <summary>
	/// Folder holding the records; by default "zoom" under the service host's StoreRoot.
	/// </summary>
	public static string StoreFolder
	{
		get { return _storeFolder ?? Path.Combine(ServiceStandIns.ServiceHost.StoreRoot, "zoom"); }
		set { _storeFolder = value; }
	}

	private static Dictionary<string, object> Read(string name)
	{
		string path = Path.Combine(StoreFolder, name + ".json");
		return (File.Exists(path) ? Json.Deserialize(File.ReadAllText(path)) as Dictionary<string, object> : null) ?? new Dictionary<string, object>();
	}

	private static void Write(string name, Dictionary<string, object> record)
	{
		Directory.CreateDirectory(StoreFolder);
		File.WriteAllText(Path.Combine(StoreFolder, name + ".json"), Json.Serialize(record));
	}

	/// <summary>
	/// Registers playerId as connected; returns how many times that player has connected so far.
	/// </summary>
	public static int Connect(string playerId)
	{
		Dictionary<string, object> connected = Read("connected");
		long count = WellezoUtil.GetOrDefaultInt64(connected, playerId, 0L) + 1;
		connected[playerId] = count;
		Write("connected", connected);
		return (int)count;
	}

	private static void Deliver(string toPlayerId, string who, string what)
	{
		Dictionary<string, object> mailbox = Read("mailbox_" + toPlayerId);
		List<object> list = mailbox.ContainsKey("n") ? (List<object>)mailbox["n"] : new List<object>();
		list.Add(new Dictionary<string, object> { { "who", who }, { "what", what } });
		mailbox["n"] = list;
		Write("mailbox_" + toPlayerId, mailbox);
	}

	/// <summary>
	/// Tells every other connected player that fromPlayerId changed something: (who = fromPlayerId, what).
	/// </summary>
	public static void BroadcastUpdate(string fromPlayerId, string what)
	{
		foreach (string playerId in Read("connected").Keys)
		{
			if (playerId != fromPlayerId)
			{
				Deliver(playerId, fromPlayerId, what);
			}
		}
	}

	/// <summary>
	/// A ping addressed to toPlayerId: (who = toPlayerId, what).
	/// </summary>
	public static void SendTo(string toPlayerId, string what)
	{
		Deliver(toPlayerId, toPlayerId, what);
	}

	/// <summary>
	/// Hands over and clears playerId's waiting notifications, oldest first.
	/// </summary>
	public static List<Dictionary<string, object>> Take(string playerId)
	{
		Dictionary<string, object> mailbox = Read("mailbox_" + playerId);
		List<Dictionary<string, object>> taken = WellezoUtil.GetList(mailbox, "n") ?? new List<Dictionary<string, object>>();
		if (taken.Count > 0)
		{
			Write("mailbox_" + playerId, new Dictionary<string, object>());
		}
		return taken;
	}
}
