/*
 * Fills a horizontal streaming scroll panel with player cells for whichever neighbor-bar tab is
 * selected. Setup records the tab, turns that tab's pending alerts into new-friend or new-follower
 * markers, and starts GetFriends. GetFriends gathers player ids from the social, follow or
 * matchmaking sources and hands them to Repopulate. Repopulate filters and orders the players,
 * aligns them with the cached _friends list and, only when that list changed, clears the streaming
 * panel. PerformFetch then hands the list over and PopulateCell sets up one cell per entry, while
 * new-badge reveals are queued and shown one at a time by a coroutine that Repopulate cancels.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Wellezo.Core.RuntimeGuard;

public class NeighborBarPanel : MonoBehaviour, ISVSimpleStreamingScrollPanel
{   
    /// <summary>
    /// Set false at the end of the first Repopulate, so the automatic jump to the Explore tab for a
    /// user with no friends can only happen on the first load.
    /// </summary>
    private bool _firstTime = true;

    public UIDragScrollView ScrollView;

    public GameObject SpinnerPrefab;
    public GameObject SpinnerAnchor;
    /// <summary>
    /// Spinner instance created in Start. Its FadeGroup alpha is 0 while hidden, is raised to 1
    /// when Repopulate clears the panel, and is set back to 0 in PerformFetch.
    /// </summary>
    private GameObject _spinner;

    /// <summary>
    /// Cells waiting for their new badge to appear; SequentialNewBadging drains this queue one cell
    /// every 0.25 seconds.
    /// </summary>
    private Queue<MiniProfile> badgeQueue = new Queue<MiniProfile>();
    private Coroutine badgeRoutine;
    /// <summary>
    /// True from the first step of SequentialNewBadging until its queue is empty, so
    /// TryStartNewBadging never starts a second reveal coroutine; Repopulate resets it when it
    /// stops the coroutine.
    /// </summary>
    private bool badgingInProgress;
    
    #region helpers

    /// <summary>
    /// Settings are read from the proto database and cast to int on every access; a fresh Explore
    /// search reads all five once, before its queries start.
    /// </summary>
    private static int NeighborBarMaxFriends { get { return (int)SVProtoDatabase.GetSetting("NeighborBarMaxFriends");} }
    private static int NeighborBarNearLevel { get { return (int)SVProtoDatabase.GetSetting("NeighborBarNearLevel");} }
    private static int NeighborBarHighLevel { get { return (int)SVProtoDatabase.GetSetting("NeighborBarHighLevel");} }
    private static int NeighborBarMinLevel { get { return (int)SVProtoDatabase.GetSetting("NeighborBarMinLevel");} }
    private static int NeighborBarMaxLevel { get { return (int)SVProtoDatabase.GetSetting("NeighborBarMaxLevel");} }

    #endregion
    
    void Awake()
    {
        // Cells are sized by the child grid's cell width; without a UIGrid, _cellWidth stays 0 and
        // CellDim returns 0.
        var uiGrid = GetComponentInChildren<UIGrid>();
        if (uiGrid != null)
        {
            _cellWidth = uiGrid.cellWidth;
        }
        
    }

    void Start()
    {
        if (SpinnerPrefab != null)
        {
            // The spinner is parented under SpinnerAnchor and kept active but fully transparent,
            // so later code only has to change the FadeGroup alpha to show or hide it.
            _spinner = NGUITools.AddChild(SpinnerAnchor, SpinnerPrefab);
            if (_spinner != null)
            {
                // A FadeGroup is added if the prefab lacks one, because every later show or hide
                // goes through GetComponent<FadeGroup>().
                if (_spinner.GetComponent<FadeGroup>() == null)
                {
                    _spinner.AddComponent<FadeGroup>();
                }
                    
                _spinner.SetActive(true);
                _spinner.GetComponent<FadeGroup>().Alpha = 0.0f;
            }
        }
    }
    
    // Sets up the scroll panel with information from the tab button which was clicked.
    public void Setup(NeighborBarTab tab)
    {
        // StartCoroutine at the end cannot run on an inactive GameObject, so an inactive panel
        // ignores the call and keeps its previous tab.
        if (!gameObject.activeInHierarchy)
            return;
        
        // Don't clear and reload contents on same tab.
        if (_friends == null || _tab != tab)
        {
            _tab = tab;
            _tabType = tab.Type;
            if (_friends == null)
            {
                _friends = new List<object>();
            }
            else
            {
                _friends.Clear();
            }
            // The streaming panel is emptied at once so the previous tab's cells don't stay on
            // screen while the new list loads.
            var simpleScrollPanel = GetComponent<SVSimpleStreamingScrollPanel>();
            if (simpleScrollPanel != null)
            {
                simpleScrollPanel.Clear();
            }
        
            // Get new friend ids
            string category = WellezoConvert.ToStringInvariant(_tabType);
            // Alerts for the tab are read and then removed, so the new markers live on only in
            // _newFriends and _newFollowers. Re-selecting the same tab skips this block and keeps
            // them.
            List<string> alerts = SVAlertManager.GetAlertsForCategory(category);
            SVAlertManager.RemoveAlertByCategory(category);

            _newFriends = new List<string>(); 
            _newFollowers = new List<string>();
            foreach (string alert in alerts)
            {
                string playerId = SocialManager.GetPlayerIdFromAlertId(alert);
                if (playerId != null)
                {
                    // Only the Friends and Followers categories produce markers; on the Following
                    // and Explore tabs both lists end up null.
                    if (category == WellezoConvert.ToStringInvariant(NeighborBarTab.TabType.Friends))
                    {
                        _newFriends.Add(playerId);
                    }
                    else if (category == WellezoConvert.ToStringInvariant(NeighborBarTab.TabType.Followers))
                    {
                        _newFollowers.Add(playerId);
                    }
                }
            }
            // Empty lists become null, which the null checks in Repopulate's sort and in
            // PopulateCell treat as having no markers.
            if (_newFriends.Count == 0)
            {
                _newFriends = null;
            }
            if (_newFollowers.Count == 0)
            {
                _newFollowers = null;
            }
        }
        
        // Runs on every call, even for the same tab, so the data is fetched again; Repopulate then
        // skips the redraw if the resulting list is unchanged.
        StartCoroutine(GetFriends());
    }

    // Under some circumstances this will query for friends and repopulate the panel.
    // Otherwise it will repopulate the panel with whatever friends we already have.
    private IEnumerator GetFriends()
    {
        var socialManager = SocialManager.Instance;
        // Stays empty on the Friends tab when Facebook is not authenticated, which ends in the
        // no-friends state in Repopulate.
        List<string> friends = new List<string>(0);

        if (_tabType == NeighborBarTab.TabType.Friends)
        {
            //Grab the list of friends to populate the neighbor bar
            if (SocialManager.IsFacebookAuthenticated)
            {
                //Facebook friends
                friends = socialManager.AppUserFriends.Values.Select(x => x.PlayerID).ToList();
            }
        }
        else if (_tabType == NeighborBarTab.TabType.Following)
        {
            friends = NeighborVisitManager.Instance.GetFollowing();
        }
        else if (_tabType == NeighborBarTab.TabType.Followers)
        {
            friends = NeighborVisitManager.Instance.GetFollowers();
        }
        else if (_tabType == NeighborBarTab.TabType.Explore)
        {
            // _exploreFriends is static and nothing in this class resets it. Once one Explore
            // search has run, every later Explore load in any panel reuses that list, even if it
            // came back empty.
            if (_exploreFriends != null)
            {
                friends = _exploreFriends;
            }
            else
            {
                _exploreFriends = new List<string>();
                
                // Get new players
                int level = SVLevelManager.Instance.Level;
                // The friend budget is halved for the near-level search: with
                // NeighborBarMaxFriends at 20, that search may add up to 10 players.
                int maxFriends = NeighborBarMaxFriends / 2;
                int near = NeighborBarNearLevel;
                int high = NeighborBarHighLevel;
                int min = NeighborBarMinLevel;
                int max = NeighborBarMaxLevel;
                
                // The three searches run one after another through callbacks, each appending to
                // _exploreFriends: up to 2 new players, then near-level players, then higher-level
                // players. If a callback is never invoked, for example because the panel was
                // destroyed, the chain stops and Repopulate is not called.
                FindNewExploreFriends(2, () => {
                    
                    // Get closer level friends
                    int minLevel = Mathf.Clamp(level - near, min, max);
                    int maxLevel = Mathf.Clamp(level + near, min, max);
                    FindExploreFriends(minLevel, maxLevel, maxFriends, () => {
                        
                        // Get higher level friends
                        minLevel = Mathf.Clamp(level, min, max);
                        maxLevel = Mathf.Clamp(level + high, min, max);
                        // maxFriends is captured and reassigned so the last search fills the rest
                        // of the full budget: with 10 from a setting of 20 and 12 players already
                        // collected, it asks for 20 - 12 = 8.
                        maxFriends = maxFriends * 2 - _exploreFriends.Count;
                        FindExploreFriends(minLevel, maxLevel, maxFriends, () => {
                            
                            // Repopulate
                            Repopulate(_exploreFriends);
                        });
                    });
                });

                // The Explore search path ends here; Repopulate is called from the innermost
                // callback instead of after the delay below.
                yield break;
            }
        }
        
        // Add a short delay, to avoid showing an empty-then-friends cycle of
        // the panel, when FB offline features are used to populate the panel.

        yield return new WaitForSeconds(0.25f);

        socialManager.GetMissingFriends(friends, Repopulate);
    }

    /// <summary>
    /// Asks matchmaking for players in a level range who are not already friends, followed or
    /// followers, and appends up to maxFriends of them to _exploreFriends before invoking callback.
    /// </summary>
    private void FindExploreFriends(int minLevel, int maxLevel, int maxFriends, Action callback = null)
    {
        var query = new PlayerQuery("player-level-query");
        
        // Get 4x as many players, because lots of results get filtered out
        query.Size = maxFriends * 4;
        
        // Exclude friends
        foreach (var friend in SocialManager.Instance.AppUserFriends.Values)
        {
            if (!string.IsNullOrEmpty(friend.PlayerID))
            {
                query.ExcludePlayerIds.Add(friend.PlayerID);
            }
        }
        
        // Exclude followed users
        foreach (string friendId in NeighborVisitManager.Instance.GetFollowing())
        {
            if (!string.IsNullOrEmpty(friendId))
            {
                query.ExcludePlayerIds.Add(friendId);
            }
        }
        
        // Exclude follower users
        foreach (string friendId in NeighborVisitManager.Instance.GetFollowers())
        {
            if (!string.IsNullOrEmpty(friendId))
            {
                query.ExcludePlayerIds.Add(friendId);
            }
        }
        
        query.MinLevel = minLevel;
        query.MaxLevel = maxLevel;

        // The matchmaking and GetMissingFriends callbacks arrive later. The this != null test uses
        // Unity's destroyed-object comparison, so a destroyed panel neither touches
        // _exploreFriends nor invokes callback.
        MatchmakingManager.Instance.StartRequestMatches(query,
            delegate(SODictionary<PlayerMatchmakingData> matches)
        {
            // Check for dealloc
            if (this != null && SocialManager.Instance != null)
            {
                var playerIds = matches.Values.Select(x => ((PlayerMatchmakingData)x).PlayerId).ToList();
                
                SocialManager.Instance.GetMissingFriends(playerIds, delegate(List<string> friends2)
                {
                    var socialManager = SocialManager.Instance;
                    var reqFriends = new List<string>(0);
                    var needFriends = new List<string>(0);
                    // Add filter friends to the list.
                    foreach (string friend in friends2)
                    {
                        // Check we don't already have this friend
                        if (_exploreFriends.Contains(friend))
                            continue;
                        
                        Friend friendData = socialManager.GetFriendByPID(friend);
                        // The level range is checked again on the loaded friend data, and players
                        // flagged isFriend are dropped.
                        if (friendData != null && friendData.Level >= minLevel && friendData.Level <= maxLevel && !friendData.isFriend)
                        {
                            if (friendData.HasAlmostLapsed)
                            {
                                // Most deserving
                                needFriends.Add(friend);
                            }
                            else
                            {
                                // Less deserving
                                reqFriends.Add(friend);
                            }
                        }
                    }

                    if (reqFriends.Count > 0)
                    {
                        // Almost-lapsed players get at most half the budget. With maxFriends 10
                        // and 7 such players, 5 are taken and the other 5 slots go to shuffled
                        // reqFriends, so the total falls short when reqFriends has fewer than 5.
                        Shuffle(needFriends);
                        var needNum = Math.Min(maxFriends / 2, needFriends.Count);
                        
                        _exploreFriends.AddRange(needFriends.Take(needNum));

                        Shuffle(reqFriends);
                        _exploreFriends.AddRange(reqFriends.Take(maxFriends - needNum));
                    }
                    
                    // callback runs however many players were added, so the chain in GetFriends
                    // continues even when a search finds nobody.
                    if (callback != null)
                    {
                        callback();
                    }
                });
            }
        });
    }

    /// <summary>
    /// Fisher-Yates shuffle in place. UnityEngine.Random.Range with int arguments excludes the
    /// upper bound, so k runs over 0..n and position n swaps with itself or an earlier element;
    /// lists of 0 or 1 element stay unchanged.
    /// </summary>
    public static void Shuffle<T>(List<T> list)  
    {
        int n = list.Count;
        while (n > 1) {  
            n--;  
            int k = UnityEngine.Random.Range(0, n + 1);  
            T value = list[k];  
            list[k] = list[n];  
            list[n] = value;  
        }  
    }

    /// <summary>
    /// Like FindExploreFriends, but looks for recent players: fixed levels 4 to 10, a cap on
    /// seconds played, and only those flagged IsNewPlayer and not isFriend, of which up to
    /// maxNewFriends are chosen at random.
    /// </summary>
    private void FindNewExploreFriends(int maxNewFriends, Action callback = null)
    {
        var query = new PlayerQuery("player-new-query");
        
        // Get 3x as many players, because lots of results get filtered out
        query.Size = maxNewFriends * 3;
        
        // Exclude friends
        foreach (var friend in SocialManager.Instance.AppUserFriends.Values)
        {
            if (!string.IsNullOrEmpty(friend.PlayerID))
            {
                query.ExcludePlayerIds.Add(friend.PlayerID);
            }
        }
        
        // Exclude followed users
        foreach (string friendId in NeighborVisitManager.Instance.GetFollowing())
        {
            if (!string.IsNullOrEmpty(friendId))
            {
                query.ExcludePlayerIds.Add(friendId);
            }
        }
        
        // Exclude follower users
        foreach (string friendId in NeighborVisitManager.Instance.GetFollowers())
        {
            if (!string.IsNullOrEmpty(friendId))
            {
                query.ExcludePlayerIds.Add(friendId);
            }
        }
        
        query.MinLevel = 4;
        query.MaxLevel = 10;
        query.MaxSecondsPlayed = 172800; // 2 days
        
        MatchmakingManager.Instance.StartRequestMatches(query,
            delegate(SODictionary<PlayerMatchmakingData> matches)
        {
            // Check for dealloc
            if (this != null && SocialManager.Instance != null)
            {
                var playerIds = matches.Values.Select(x => ((PlayerMatchmakingData)x).PlayerId).ToList();
                
                SocialManager.Instance.GetMissingFriends(playerIds, delegate(List<string> friends2)
                {
                    var socialManager = SocialManager.Instance;
                    var reqFriends = new List<string>(0);
                    
                    // Add filter friends to the list.
                    foreach (string friend in friends2)
                    {
                        var friendData = socialManager.GetFriendByPID(friend);
                        if (friendData != null && friendData.IsNewPlayer && !friendData.isFriend)
                        {
                            reqFriends.Add(friend);
                        }
                    }

                    if (reqFriends.Count > 0)
                    {
                        Shuffle(reqFriends);
                        // This search runs first in GetFriends, while _exploreFriends is still
                        // empty, so it does not check for players already in the list.
                        _exploreFriends.AddRange(reqFriends.Take(maxNewFriends));
                    }
                    
                    if (callback != null)
                    {
                        callback();
                    }
                });
            }
        });
    }

    /// <summary>
    /// Returns the friend only if every check passes, otherwise null; a friend with no data from
    /// GetFriendByPID and a name that is only whitespace are both rejected.
    /// </summary>
    public static Friend FilterFriend(string pid)
    {
        Friend friend = SocialManager.Instance.GetFriendByPID(pid);
        // Friends must have a name and must be at least level 4.
        if (friend == null || friend.Name == null || friend.Name.Trim() == string.Empty || friend.Level < 4)
            return null;
        
        // Don't allow friends levels that are 0.
        if (friend.Level == 0) 
            return null;

        // Remove inactive friends (not played for more than 1 week)
        if (friend.LastPlayedTimestamp < SVTime.CurrentTime - 604800L)
            return null;

        return friend;
    }

    public static int GetNumberOfActiveFriends()
    {
        // The AppUserFriends dictionary keys are used as the player ids passed to FilterFriend.
        List<string> friends = SocialManager.Instance.AppUserFriends.Keys.ToList();
        return GetActiveFriendsList(friends).Count;
    }

    // Generate a truncated list of active friends.
    private static List<Friend> GetActiveFriendsList(List<string> friends)
    {
        // The result keeps the input order of the ids that pass FilterFriend; a null list gives an
        // empty list.
        List<Friend> actives = new List<Friend>(0);
        if (friends != null)
        {
            List<Friend> highs = new List<Friend>(0);

            // Grab the active friends, and collect the highly leveled ones.
            foreach (string pid in friends)
            {
                Friend friend = FilterFriend(pid);
                if (friend == null)
                    continue;
                
                // Collect the highly leveled friends.
                if (friend.Level >= 40)
                    highs.Add(friend);
                
                // Collect the active friend.
                actives.Add(friend);
            }

            // Sort the highly leveled friends, descending by maximum.
            highs = highs.OrderByDescending(x => x.Level).ToList();

            // Grab the top 3 highly leveled friends from the friends list.
            for (int i = 0; i < 3 && i < highs.Count; ++i)
            {
                Friend highFriend = highs[i];
                if (!actives.Contains(highFriend))
                    actives.Add(highs[i]);
            }
        }
        return actives;
    }
    
    /// <summary>
    /// Turns a list of player ids into the ordered _friends list that the streaming panel reads,
    /// and refreshes the panel only if that list changed.
    /// </summary>
    void Repopulate(List<string> friends)
    {      
        // Called from delayed callbacks, so it returns at once if the panel was destroyed (Unity's
        // overloaded null comparison).
        if (this == null)
        {
            return;
        }

        // Pending badge reveals are cancelled so reveals queued for the current cells don't carry
        // over into the new list.
        if (badgingInProgress)
        {
            if (badgeRoutine != null)
            {
                StopCoroutine(badgeRoutine);
            }
            badgeQueue.Clear();
            badgingInProgress = false;
        }

        // Select and sort active friends
        var actives = GetActiveFriendsList(friends);
        if (_tabType != NeighborBarTab.TabType.Explore)
        {
            // Players with a new-friend alert sort first, then by level, highest first: with an
            // alert for A, A at level 5 comes before B at level 30. Follower alerts don't affect
            // the order.
            actives.Sort(delegate(Friend a, Friend b)
            {
                if (_newFriends != null)
                {
                    // With alerts, prioritize alert
                    var keyA = _newFriends.Contains(a.PlayerID);
                    var keyB = _newFriends.Contains(b.PlayerID);
                    if (keyA != keyB)
                    {
                        return keyB.CompareTo(keyA);
                    }
                }

                return b.Level.CompareTo(a.Level);
            });
        }
        else
        {
            // Explore order is up to 2 new players, then up to 4 almost-lapsed players, then
            // everyone else, each group keeping its incoming order. A third new player falls
            // through to the almost-lapsed check, or otherwise into the last group.
            var newPlayersMax = 2;
            var almostLapsedMax = 4;
            
            var newPlayers = new List<Friend>(0);
            var almostLapsed = new List<Friend>(0);
            var otherPlayers = new List<Friend>(0);
            
            foreach (var player in actives)
            {
                if (player.IsNewPlayer && newPlayers.Count < newPlayersMax)
                {
                    newPlayers.Add(player);
                }
                else if (player.HasAlmostLapsed && almostLapsed.Count < almostLapsedMax)
                {
                    almostLapsed.Add(player);
                }
                else
                {
                    otherPlayers.Add(player);
                }
            }
            
            actives = newPlayers.Concat(almostLapsed).Concat(otherPlayers).ToList();

        }

        // ----------------------------------------------------
        // Align new list with old list, trimming and appending

        bool isEqual = _friends.Count > 0;

        // isEqual starts true only for a non-empty old list and turns false on any mismatch or
        // trim, so the panel refreshes on the first fill and whenever ids or their order change.
        int index = 0;
        // A null entry is reserved at index 0 on the Followers tab when there are followers, and
        // on the Friends tab outside visit mode. PopulateCell sets that slot up with a null player
        // and, on Followers, with the follower total.
        if (((_tabType == NeighborBarTab.TabType.Followers) && (NeighborVisitManager.Instance.GetTotalFollowers() > 0)) ||
            ((_tabType == NeighborBarTab.TabType.Friends) && (SVVisitModeManager.VisitMode == false)))
        {
            // GC is the zeroeth element.
            if (_friends.Count == 0)
                _friends.Add(null);
            index = 1;
        }

        // The cap is read per tab from a runtime key built from the enum name, such as
        // NeighborBar_MaxFriends, and defaults to 100.
        int max = SVZRuntime.GetOrDefault("NeighborBar_Max" + _tabType, 100);
        
        for (int i = 0; i < max && i < actives.Count; ++i)
        {
            Friend next = actives[i];
            // At the first id that differs, the old list is cut at that index and every later
            // player is appended; matching ids are swapped for the fresh Friend object without
            // counting as a change. Example: old [null, A, B, C] and new [A, D] give [null, A, D].
            if(index >= _friends.Count || _friends[index] == null || ((Friend)_friends[index]).PlayerID != next.PlayerID)
            {
                if(index < _friends.Count)
                {
                    _friends = _friends.GetRange(0, index);
                }
                _friends.Add(next);
                isEqual = false;
            }
            else
            {
                _friends[index] = next;
            }
            ++index;
        }
        
        // Trim the old list if it is longer than the new one.
        if (index < _friends.Count)
        {
            _friends = _friends.GetRange(0, index);
            isEqual = false;
        }

        // An unchanged list leaves the panel, the no-friends label and the tooltips as they are.
        if (isEqual) return;
        
        // Friends are no longer new
        if(_tabType == NeighborBarTab.TabType.Friends)
        {
            // Each non-null entry is passed to MarkAsOldFriend; the reserved null slot is skipped.
            foreach (object f in _friends)
            {
                var friend = (Friend)f;
                if (friend != null)
                {
                    SocialManager.Instance.MarkAsOldFriend(friend.PlayerID);
                }
            }
        }

        // On the Friends tab, a list that holds only the reserved null slot also counts as empty.
        bool noFriends = _friends.Count == 0 || (_tabType == NeighborBarTab.TabType.Friends && _friends.All(f => f == null));
        _tab.SetNoFriends(noFriends);

        bool loadFriends = false;
        // A friendless Friends tab switches to its Explore sibling only on the first Repopulate.
        // Tabs are searched under the tab's parent, inactive ones included, and loadFriends then
        // skips refreshing this panel.
        if(_firstTime && _tabType == NeighborBarTab.TabType.Friends && noFriends)
        {
            // Go to the Explore tab if the user has no friends.
            NeighborBarTab[] tabs = _tab.transform.parent.GetComponentsInChildren<NeighborBarTab>(true);
            foreach (NeighborBarTab tab in tabs)
            {
                // Select the new tab, and don't bother trying to show the panel.
                if (tab.Type == NeighborBarTab.TabType.Explore)
                {
                    tab.Select();
                    loadFriends = true;
                    break;
                }
            }
        }
        
        _firstTime = false;

        // Repopulate.
        if (!loadFriends)
        {
            // Dismiss tooltip.
            SVTooltip.DismissAllTooltips();
                        
            if (_spinner != null)
            {
                // The spinner becomes visible here and is hidden again in PerformFetch.
                _spinner.GetComponent<FadeGroup>().Alpha = 1.0f;
            }
            
            var simpleScrollPanel = GetComponent<SVSimpleStreamingScrollPanel>();
            if (simpleScrollPanel != null)
            {
                simpleScrollPanel.Clear();
            }
        }
    }
    
    #region ----- Provider methods (ISVSimpleStreamingScrollPanel) -----
    
    private float _cellWidth;
    private NeighborBarTab _tab;
    private NeighborBarTab.TabType _tabType;
    /// <summary>
    /// Cell data in display order: Friend objects, plus a null reserved slot at index 0 on some
    /// tabs. Repopulate may replace the list with a new one through GetRange.
    /// </summary>
    private List<object> _friends;

    /// <summary>
    /// Player ids from this tab's alerts, or null when there were none; used by the sort in
    /// Repopulate and for new badges in PopulateCell.
    /// </summary>
    private List<string> _newFriends;
    private List<string> _newFollowers;

    // Shared between all instances
    private static List<string> _exploreFriends;
    
    /// <summary>
    /// Every cell gets the same width, whatever its data.
    /// </summary>
    public float CellDim(object data)
    {
        return _cellWidth;
    }

    /// <summary>
    /// Passes the current _friends list itself, without copying it, and hides the spinner that
    /// Repopulate showed.
    /// </summary>
    public void PerformFetch(Action<List<object>> callback)
    {
        if (callback != null)
        {
            callback(_friends);
        }
        
        if (_spinner != null)
        {
            _spinner.GetComponent<FadeGroup>().Alpha = 0.0f;
        }
    }
    
    public void PopulateCell(GameObject cell, object data)
    {
        MiniProfile neighborCell = cell.GetComponent<MiniProfile>();
        Friend friend = data as Friend;
        // A null data entry is the reserved slot and is set up with a null player id.
        string pid = friend == null ? null : friend.PlayerID;

        neighborCell.SetupWithPlayer(pid, true, true, true, true, ScrollView.scrollView,
            null, "neighbor_bar", _tab.GetStatsName());
        
        bool isNewPlayer = friend != null && friend.IsNewPlayer;

        // A new-friend alert takes precedence over a new-follower alert, and the two cases pass
        // true and false to UpdateNewBadgeText. The badge itself is only made visible later, by
        // the reveal queue.
        if (friend != null && _newFriends != null && _newFriends.Contains(friend.PlayerID))
        {
            neighborCell.UpdateNewBadgeText(true);
            TryStartNewBadging(neighborCell);
        }
        else if (friend != null && _newFollowers != null && _newFollowers.Contains(friend.PlayerID))
        {
            neighborCell.UpdateNewBadgeText(false);
            TryStartNewBadging(neighborCell);
        }
        else
        {
            neighborCell.SetNewBadgeVisible(false);
        }

        // New players get their own view in both branches, the visitable one when visit taps are
        // allowed for them.
        if (friend != null && NeighborVisitManager.Instance.AreVisitTapsAllowed(friend.PlayerID))
        {
            if (isNewPlayer)
            {
                neighborCell.Views.SetView(NeighborMiniProfileViews.NewPlayerVisitableView);
            }
            
            neighborCell.SetVisitBadgeVisible(true);
        }
        else
        {
            if (isNewPlayer)
            {
                neighborCell.Views.SetView(NeighborMiniProfileViews.NewPlayerView);
            }
        
            // Hide visit badge when visits aren't allowed.
            neighborCell.SetVisitBadgeVisible(false);
        }

        if (_tabType == NeighborBarTab.TabType.Followers && data == null) {
            // The reserved slot on Followers shows a total that leaves that slot out: for [null,
            // A, B] it is 2.
            neighborCell.SetupWithTotal(_friends.Count - 1, ScrollView.scrollView);
        }
    }
    
    #endregion

    private void TryStartNewBadging(MiniProfile neighborCell)
    {
        // StartCoroutine runs SequentialNewBadging up to its first yield at once, so
        // badgingInProgress is already true when this method returns.
        badgeQueue.Enqueue(neighborCell);

        if (!badgingInProgress)
        {
            badgeRoutine = StartCoroutine(SequentialNewBadging());
        }
    }

    private IEnumerator SequentialNewBadging()
    {
        // Badges appear one at a time, 0.25 seconds apart. A cell destroyed in the meantime
        // compares equal to null and is skipped, though its wait still happens.
        badgingInProgress = true;

        while (badgeQueue.Count > 0)
        {
            var profile = badgeQueue.Dequeue();
            if (profile != null)
            {
                profile.SetNewBadgeVisible(true);
            }
            yield return new WaitForSeconds(0.25f);
        }

        badgingInProgress = false;
    }
}
