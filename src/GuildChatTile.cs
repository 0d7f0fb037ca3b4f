/*
 * Base chat tile that stores a message and, through SetPlayerId, spawns a mini profile for the
 * sender in each container. It then loads that player's friend data asynchronously before invoking
 * the caller's callback. Start removes any UIPanel on the tile.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Wellezo.Dravalin.ZLocalization;
using ZMOW;

public class GuildChatTile : MonoBehaviour
{
	public GameObject miniProfilePrefab;

	public GameObject[] miniProfileContainers;

	protected GuildChatMessage _message;

	private bool _fromSelf;

	public string UniqueId;

	private string _playerId;

	protected List<MiniProfile> miniProfileUIs = new List<MiniProfile>(0);

	public bool FromSelf
	{
		get
		{
			return _fromSelf;
		}
	}

	/// <summary>
	/// Read by GuildChatRequestTile.IsValid to decide whether request expiry rules apply.
	/// </summary>
	public bool CanExpire
	{
		get;
		set;
	}

	public GuildChatMessage Message
	{
		get
		{
			return _message;
		}
	}

	public virtual bool IsValid()
	{
		return true;
	}

	public virtual void SetMessage(GuildChatMessage message, Action<Friend> callback)
	{
		_message = message;
		SetPlayerId(message.FromPlayerId, callback);
	}

	public string PlayerId
	{
		get
		{
			return _playerId;
		}
	}

	/// <summary>
	/// When the friend is already known, the list stays empty, yet the data request is still made
	/// and the callback receives a fresh lookup once it completes.
	/// </summary>
	public void EnsureFriendIsLoaded(string playerId, Action<Friend> callback)
	{
		List<string> list = new List<string>(0);
		Friend friendByPID = SocialManager.Instance.GetFriendByPID(playerId);
		if (friendByPID == null)
		{
			list.Add(playerId);
		}
		SocialManager.Instance.GetGameDataForFriends(list, delegate
		{
			if (callback != null)
			{
				callback(SocialManager.Instance.GetFriendByPID(playerId));
			}
		});
	}

	public virtual void SetPlayerId(string playerId, Action<Friend> callback)
	{
		_playerId = playerId;
		if (miniProfileContainers != null)
		{
			foreach (GameObject gameObject in miniProfileContainers)
			{
				if (!(miniProfilePrefab == null) && !(gameObject == null))
				{
					MiniProfile component = NGUITools.AddChild(gameObject, miniProfilePrefab).GetComponent<MiniProfile>();
					component.SetupWithPlayer(_playerId, false, false, false, true);
					miniProfileUIs.Add(component);
				}
			}
		}
		// The callback is skipped if the tile was destroyed before loading finished, using Unity's
		// destroyed-object null check.
		EnsureFriendIsLoaded(_playerId, delegate(Friend friend)
		{
			if (!(this == null))
			{
				if (callback != null)
				{
					callback(friend);
				}
			}
		});
	}

	public virtual void Start()
	{
		UIPanel component = GetComponent<UIPanel>();
		if (component != null)
		{
			UnityEngine.Object.Destroy(component);
		}
	}
}
