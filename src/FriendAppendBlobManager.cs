using System;
using System.Collections.Generic;
using UnityEngine;
using Wellezo.Core.UnityUtil;

/// <summary>
/// The local player's side of the friend append blobs: leaves transactions in other players' blobs (and, while
/// visiting, in the player's own, to be replayed at home), and every "FriendAppendBlobPollSeconds" (runtime
/// setting, 5 by default) outside visit mode, once the city's save is loaded, takes the transactions left for the local player and hands each to
/// ProcessFriendRequest. The game's manager (VisitCounterBlobManager) also counts visits to the city.
/// </summary>
public abstract class FriendAppendBlobManager : MonoBehaviour
{
	public static event Action<FriendAppendBlobTransaction> ProcessFriendRequest;

	private static FriendAppendBlobManager _instance;

	private float _nextPoll;

	public static FriendAppendBlobManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = FindObjectOfType<FriendAppendBlobManager>();
			}
			return _instance;
		}
	}

	/// <summary>
	/// Visits to the local player's city since the rewards were last collected; -1 until first read.
	/// </summary>
	public abstract int NumVisits { get; }

	protected virtual void Awake()
	{
		_instance = this;
	}

	private void OnDestroy()
	{
		if (_instance == this)
		{
			_instance = null;
		}
	}

	private void Update()
	{
		// Not before the city's save is restored, which would drop what the transactions added.
		if (Time.realtimeSinceStartup < _nextPoll || SVVisitModeManager.VisitMode || !SVGameManager.Instance.IsUserBlobLoaded || !SocialManager.FastConnectivityCheck())
		{
			return;
		}
		_nextPoll = Time.realtimeSinceStartup + SVZRuntime.GetOrDefault("FriendAppendBlobPollSeconds", 5);
		Poll();
	}

	/// <summary>
	/// Processes the transactions waiting for the local player.
	/// </summary>
	protected virtual void Poll()
	{
		string playerId = SVGameManager.PlayerIDString;
		foreach (Dictionary<string, object> stored in SocialServer.TakeAppended(playerId))
		{
			if (ProcessFriendRequest != null)
			{
				ProcessFriendRequest(new FriendAppendBlobTransaction(stored));
			}
		}
	}

	/// <summary>
	/// Leaves a transaction of this type with payload in targetPlayerId's append blob.
	/// </summary>
	public void AddTransaction(string targetPlayerId, string type, Dictionary<string, object> payload)
	{
		SocialServer.Append(targetPlayerId, SVGameManager.PlayerIDString, type, Json.Serialize(payload));
	}

	/// <summary>
	/// Counts a visit of visitorPlayerId to targetPlayerId's city; the host learns who came.
	/// </summary>
	public abstract void AddVisit(string targetPlayerId, string visitorPlayerId);

	/// <summary>
	/// The host collected the rewards for the visits so far; counting starts again.
	/// </summary>
	public abstract void CollectVisits();
}
