using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Client of the real-time notification service: connects once a player is signed in, sends short pings
/// (SendUpdate to everyone following, SendChatMessageToFriend to one player) and, every "ZoomPollSeconds"
/// (runtime setting, 1 by default), raises UpdateNotifyEventReceived for each ping that arrived.
/// </summary>
public class SVZoomClient : MonoBehaviour
{
	public enum ConnectionState
	{
		Disconnected,
		Connected,
	}

	/// <summary>
	/// A ping: who it concerns (the sender of an update; the receiver itself for a direct message) and what.
	/// </summary>
	public delegate void OnUpdateNotifyEventRecvedCallback(string who, string what);

	public event OnUpdateNotifyEventRecvedCallback UpdateNotifyEventReceived;

	private float _nextPoll;
	private string _connectedPlayerId;

	public static SVZoomClient Instance { get; private set; }

	public ConnectionState State { get; private set; }

	/// <summary>
	/// How many times the player has connected; a change means pings may have been missed in between.
	/// </summary>
	public int ConnectionCount { get; private set; }

	private void Awake()
	{
		Instance = this;
	}

	private void OnDestroy()
	{
		if (Instance == this)
		{
			Instance = null;
		}
	}

	private void Update()
	{
		string playerId = SVGameManager.PlayerIDString;
		if (string.IsNullOrEmpty(playerId))
		{
			State = ConnectionState.Disconnected;
			_connectedPlayerId = null;
			return;
		}
		if (playerId != _connectedPlayerId)
		{
			ConnectionCount = ZoomServer.Connect(playerId);
			_connectedPlayerId = playerId;
			State = ConnectionState.Connected;
		}
		if (Time.realtimeSinceStartup < _nextPoll)
		{
			return;
		}
		_nextPoll = Time.realtimeSinceStartup + SVZRuntime.GetOrDefault("ZoomPollSeconds", 1);
		foreach (Dictionary<string, object> ping in ZoomServer.Take(playerId))
		{
			if (UpdateNotifyEventReceived != null)
			{
				UpdateNotifyEventReceived(WellezoUtil.GetOrDefaultString(ping, "who", string.Empty), WellezoUtil.GetOrDefaultString(ping, "what", string.Empty));
			}
		}
	}

	/// <summary>
	/// Tells the other players that the local player's data changed.
	/// </summary>
	public void SendUpdate(string what)
	{
		if (State == ConnectionState.Connected)
		{
			ZoomServer.BroadcastUpdate(_connectedPlayerId, what);
		}
	}

	public void SendChatMessageToFriend(string playerId, string what)
	{
		if (State == ConnectionState.Connected)
		{
			ZoomServer.SendTo(playerId, what);
		}
	}
}
