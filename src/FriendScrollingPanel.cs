using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class FriendScrollingPanel : MonoBehaviour, ISVSimpleStreamingScrollPanel
{
	private float _cellWidth;
	
	public UIDragScrollView ScrollView;
	
	private List<object> _friends;
	private int _numVisits;
	
	public int MinFriends { get; set; }
	
	private void Awake()
	{
		UIGrid grid = GetComponentInChildren<UIGrid>();
		if (grid != null)
		{
			_cellWidth = grid.cellWidth;
		}
	}
	
	public void Setup(List<string> friends, int numVisits)
	{
		// A fresh list each setup, so a pending Repopulate from the previous setup is ignored
		// and does not write into the new one.
		_friends = new List<object>();
		_numVisits = numVisits;
		
		SVSimpleStreamingScrollPanel streamingPanel = GetComponent<SVSimpleStreamingScrollPanel>();
		if (streamingPanel != null)
		{
			streamingPanel.Clear();
		}
		StartCoroutine(GetFriends(friends));
	}
	
	private IEnumerator GetFriends(List<string> friends)
	{		
		List<object> requestList = _friends;
		// Short delay before asking the social service for friend data.
		yield return new WaitForSeconds(0.25f);
		
		SocialManager.Instance.GetMissingFriends(friends, (missing) => { if (requestList == _friends) Repopulate(missing); });
	}
	
	// placeholder NPC images
	private readonly string[] npcIcons = 
	{
		"temp_goals_NPC_Sam",
		"goals_NPC_felix",
		"goals_NPC_kelley"
	};
	
	private int npcIndex = 0;
	
	public static Friend FilterFriend(string pid)
	{
		Friend friend = SocialManager.Instance.GetFriendByPID(pid);
		
		// Filter out friends without names
		if (friend == null || friend.Name == null || friend.Name.Trim() == string.Empty)
			return null;
		
		// Friends where LastPlayed is unset
		if (friend.Level == 0)
			return null;
		
		// Friends that have not played in a week
		if (friend.LastPlayedTimestamp < SVTime.CurrentTime - (60 * 60 * 24 * 7)) 
			return null;
		
		return friend;
	}
	
	private void Repopulate(List<string> friends)
	{
		// function can return later on after the panel has been destroyed
		if (this == null)
			return;
		
		_friends.Clear();
		if (friends != null)
		{		
			foreach (string pid in friends)
			{
				Friend friend = FilterFriend(pid);
				if (friend == null) continue;
				
				_friends.Add(friend);
			}
		}
		
		// If we don't have at least the minimum number of friends, add placeholders
		while (_friends.Count < MinFriends)
		{
			// Placeholders go at the front, so real friends stay at the end of the strip.
			_friends.Insert(0, null);
		}
		
		// If we have any visits that weren't /persisted/, we want to add that number to the end of the list
		if (_numVisits > _friends.Count)
		{
			int remaining = _numVisits - _friends.Count;
			_friends.Add(remaining);
		}
		
		// Reload the scroll panel
		SVSimpleStreamingScrollPanel streamingPanel = GetComponent<SVSimpleStreamingScrollPanel>();
		if (streamingPanel != null)
		{
			// Clearing makes the streaming panel fetch again through PerformFetch.
			streamingPanel.Clear();
		}
	}
	
	public float CellDim(object data)
	{
		return _cellWidth;
    }
	
	public void PerformFetch(System.Action<List<object>> callback)
	{
		if (callback != null)
		{
			callback(_friends);
		}
	}
	
	public void PopulateCell(GameObject cell, object data)
	{
		MiniProfile miniProfile = cell.GetComponent<MiniProfile>();
        
		// Entries are a Friend, an int overflow count or null for a placeholder.
		Friend friend = data as Friend;
		if (friend != null)
		{
			string playerID = friend.PlayerID;
		
			miniProfile.SetupWithPlayer(playerID, true, false, false, true, ScrollView.scrollView, null, "neighbor_bar", string.Empty);
		}
		else if (data is int)
		{
			int numMore = (int)data;
			
			miniProfile.SetupWithMore(numMore);
		}
		else
		{
			// Placeholder entry shows an NPC icon
			string npcIcon = npcIcons[npcIndex++];
			if (npcIndex >= npcIcons.Length)
				npcIndex = 0;
			
			miniProfile.SetupWithIcon(npcIcon);
		}
	}
}
