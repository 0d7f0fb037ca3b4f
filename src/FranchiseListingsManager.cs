/*
 * Fetches matchmaking recommendations from the finder service and uploads the local player's own
 * listing. FetchRecommendedListings runs a coroutine that pages through a time window, stages
 * franchise and player pairs, then requests those players' blobs and game data. When
 * FranchiseDataManager raises PlayerFranchisesUpdated, staged pairs whose data has loaded are
 * moved to the recommended list and ListingsUpdated fires. The static isFetching flag blocks
 * overlapping fetches, and the static fetchPeriodOffset moves the window one period further back
 * after each completed fetch. Sizes, retry counts and windows come from runtime settings with
 * defaults.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using Wellezo.Dravalin;
using ZSR;

/// <summary>
/// Value key for a franchise and its owner, compared by value so List.Contains can find duplicates.
/// </summary>
public class FranchiseIdAndPlayerId
{
	public string Id;
	public string PlayerId;

	public FranchiseIdAndPlayerId(string id, string playerId)
	{
		Id = id;
		PlayerId = playerId;
	}

	public override int GetHashCode()
	{
		// Both ids must be non-null, since GetHashCode is called on each. Swapping the two ids
		// gives the same product, which only adds collisions.
		return Id.GetHashCode() * PlayerId.GetHashCode();
	}

	public override bool Equals(object obj)
	{
		FranchiseIdAndPlayerId idAndPlayerId = obj as FranchiseIdAndPlayerId;

		if (idAndPlayerId == null)
		{
			return false;
		}

		// Both strings must match. Two null ids count as equal here.
		return string.Equals(idAndPlayerId.Id, Id) && string.Equals(idAndPlayerId.PlayerId, PlayerId);
	}

	public override string ToString()
	{
		return string.Format("[{0} {1}]", Id, PlayerId);
	}
}

public class FranchiseListingsManager : MonoBehaviour
{
    /// <summary>
    /// Keys of proto settings that name the finder index and the default query.
    /// </summary>
    private const string kFinderIndexId = "Franchises_MatchmakingIndexName";
    private const string kFinderQueryId = "Franchises_MatchmakingQueryName";
    
    /// <summary>
    /// Keys of runtime settings that override the defaults in the properties below.
    /// </summary>
    private const string zrtFinderQuerySize = "FranchisesQuerySize";		// The number to load per attempt
    private const string zrtFinderQueryId = "FranchisesQueryId";
    private const string zrtFinderQueryRetryCount = "FranchisesQueryRetryCount";						// max number of times to try
    private const string zrtFinderQueryPeriodDays = "FranchisesQueryPeriodDays";
    private const string zrtFinderQueryEarliestDaysBack = "FranchisesQueryEarliestDaysBack";

    /// <summary>
    /// Number of whole periods back from today that the next fetch covers, where 0 is the window
    /// ending at today's end. It is static, so it is shared by all instances.
    /// </summary>
    private static int fetchPeriodOffset;
    private static bool isFetching;
    /// <summary>
    /// Set after each successful page. TimeSinceLastRefresh returns this timestamp as it is.
    /// </summary>
    private long lastFetchTime;

    // We are storing a paging offset on a per-period basis.
    private Dictionary<int /* fetchPeriodOffset */, int /* offset */> fetchPagingOffsets = new Dictionary<int, int>();
    /// <summary>
    /// Copied from the bucket's paging offset before each query, then read by InitQueryParams.
    /// </summary>
    private int fromCurrentIndex;
    /// <summary>
    /// Reused for every query. InitQueryParams overwrites all six entries before each request.
    /// </summary>
    private readonly Dictionary<string,object> recommendedSearchParams = new Dictionary<string, object>
    {
        { "from", 0},
        { "size", 0},
        { "excludePlayerIds", ""},
        { "requiredProtoIds", ""},
        { "fromTimestamp", 0},
        { "toTimestamp", long.MaxValue}
    };

    // We need to load all player proto blobs before considering them for matchmaking, so we keep recommendations in this temporary staging list.
    private List<FranchiseIdAndPlayerId> stagedRecommendedFranchises = new List<FranchiseIdAndPlayerId>();

    // This is the final set of matchmadking suggestions that are ready for consumption.
    private readonly List<FranchiseIdAndPlayerId> recommendedFranchises = new List<FranchiseIdAndPlayerId>();

    /// <summary>
    /// Raised only when at least one staged pair is moved to the recommended list.
    /// </summary>
    public static event Action ListingsUpdated;

    private static void RaiseListingsUpdated()
    {
        if (ListingsUpdated != null)
        {
            ListingsUpdated();
        }
    }

    public static FranchiseListingsManager Instance
    {
        get
        {
            return SVSingleton<FranchiseListingsManager>.Get();
        }
    }

    /// <summary>
    /// Returns the live list rather than a copy, so callers see later additions.
    /// </summary>
    public List<FranchiseIdAndPlayerId> GetRecommendedFranchises()
    {
        return recommendedFranchises;
    }

    protected virtual void Awake()
    {
        // The event is static, so OnDestroy must unsubscribe or the destroyed component stays
        // referenced.
        FranchiseDataManager.PlayerFranchisesUpdated += HandlePlayerFranchisesUpdated;
    }

    protected virtual void OnDestroy()
    {
        FranchiseDataManager.PlayerFranchisesUpdated -= HandlePlayerFranchisesUpdated;
    }

    public long TimeSinceLastRefresh
    {
        get { return lastFetchTime; }
    }

    public void FetchRecommendedListings()
    {
        // Returns without effect while any fetch is running, because the flag is static.
        if (isFetching || !FranchiseHelper.IsListingsAvailable)
        {
            return;
        }

        StartCoroutine(FetchRecommendedListingsInternal());
    }

    /// <summary>
    /// Makes the next fetch start again from the window that ends today.
    /// </summary>
    public void ClearFetchPeriodOffset()
    {
        fetchPeriodOffset = 0;
    }

    private IEnumerator FetchRecommendedListingsInternal()
    {
        isFetching = true;

        // Create a time range to match with
        long startTimestamp = SVTime.DayStartSeconds(-PeriodDays);
        long endTimestamp = SVTime.DayEndSeconds();
        // With PeriodDays 5, offset 0 spans DayStartSeconds(-5) to today's end. Offset 1 passes
        // -10 and -5, and offset 2 passes -15 and -10.
        if (fetchPeriodOffset > 0)
        {
            startTimestamp = SVTime.DayStartSeconds(-PeriodDays  * (fetchPeriodOffset+1));
            endTimestamp = SVTime.DayStartSeconds(-PeriodDays * (fetchPeriodOffset));
        }

        // Each period bucket has its own paging offset, which starts at 0 the first time that
        // bucket is used.
        if (!fetchPagingOffsets.ContainsKey(fetchPeriodOffset))
        {
            fetchPagingOffsets[fetchPeriodOffset] = 0;
        }

        string finderIndexId = FinderIndexId;
        string finderQueryId = FinderQueryId;
        int queryBatchSize = FinderQuerySize;
        int maxRetryCount = FinderQueryRetryCount;

        // Keep track of how many tries we've done
        int numTries = 0;

        // We need to keep track of which players we have requested from the database. We need to do this so we don't
        // accidentally load more than one listing for the same player.
        List<string> playerIdsToLoad = new List<string>(queryBatchSize);

        // Repeat this process until we have found a valid franchise for all (or at least as many as we want) matchmaking returned listings.
        while (numTries < maxRetryCount)
        {
            // Read again on each attempt, because a full page advances this bucket's offset.
            fromCurrentIndex = fetchPagingOffsets[fetchPeriodOffset];
            InitQueryParams( startTimestamp, endTimestamp);

            bool waitForResponse = true;
            WellezoFinderResponse response = null;
            // The callback stores the response and clears the flag. The loop below yields one
            // frame at a time until that happens.
            WellezoFinder.Instance.FindMatchingDocuments(finderIndexId, finderQueryId, recommendedSearchParams, delegate(WellezoFinderResponse _response)
            {
                response = _response;
                waitForResponse = false;
            });

            while (waitForResponse)
            {
                yield return null;
            }

            // A nonzero status or unparseable matches ends the whole fetch. Staged pairs stay, but
            // no blobs are requested and fetchPeriodOffset does not advance.
            if(response.StatusCode != 0)
            {
                isFetching = false;
                yield break;
            }
            
            List<FranchiseListingDataModel> matches = null;
            if (!response.TryGetMatches(out matches))
            {
                isFetching = false;
                yield break;
            }
            
            // Only attempts that got a usable response count toward maxRetryCount.
            ++numTries;

            lastFetchTime = SVTime.CurrentTime;

            foreach ( FranchiseListingDataModel match in matches )
            {
                // Make sure we don't load the same player more than once
                if (playerIdsToLoad.Contains(match.PlayerId))
                {
                    continue;
                }

                // A player is queued for loading if any franchise passes IsFranchiseAvailable,
                // even when that pair was already staged or recommended and is not added again.
                bool foundAValidFranchise = false;

                foreach ( KeyValuePair<string, object> franchiseIdAndData in match.Franchises )
                {
                    // The map stores values as object, so each one is cast back to
                    // FranchiseDataModel.
                    FranchiseDataModel franchiseData = (FranchiseDataModel) franchiseIdAndData.Value;
                    if (IsFranchiseAvailable(franchiseData))
                    {
                        FranchiseIdAndPlayerId idAndPlayerId = new FranchiseIdAndPlayerId(franchiseData.Id, match.PlayerId);
                        if (!stagedRecommendedFranchises.Contains(idAndPlayerId) && !recommendedFranchises.Contains(idAndPlayerId))
                        {
                            stagedRecommendedFranchises.Add(idAndPlayerId);
                        }

                        foundAValidFranchise = true;
                    }
                }

                if (foundAValidFranchise)
                {
                    playerIdsToLoad.Add(match.PlayerId);
                }
            }
            // We have reached the end of the range, so wipe that bucket clean
            if (matches.Count < queryBatchSize)
            {
                fetchPagingOffsets[fetchPeriodOffset] = 0;
                break;
            }
            else
            {
                // A full page advances the offset, for example from 0 to 20 with the default size,
                // so the next attempt or the next fetch of this period resumes there.
                fetchPagingOffsets[fetchPeriodOffset] += queryBatchSize;
            }

            // Stops early once staged pairs reach one batch, and pairs left over from earlier
            // fetches count toward that.
            if (stagedRecommendedFranchises.Count >= queryBatchSize)
            {
                break;
            }
        }

        // Players are requested only after the loop. Promotion then waits for
        // PlayerFranchisesUpdated to reach CheckAndAddAllStagedFranchises.
        FranchiseBlobLoadingManager.Instance.LoadBlobs(playerIdsToLoad, false);
        SocialManager.Instance.GetGameDataForFriends(playerIdsToLoad);
            
        isFetching = false;
        fetchPeriodOffset++;
        // With PeriodDays 5 and EarliestDaysBack 30, offsets 0 to 6 are used in turn. After the
        // fetch at offset 6, the value 7 gives 35 > 30, so it resets to 0.
        if (fetchPeriodOffset*PeriodDays > FinderQueryEarliestDaysBack)
        {
            fetchPeriodOffset = 0;
        }
    }

    /// <summary>
    /// A franchise counts as available when the local player does not own it, it is advertised to
    /// everyone or to this player, and it is unlocked for them. It must also be either unknown to
    /// FranchiseDataManager or known without the local player as a member. Short-circuiting means
    /// ownFranchise is read only when the lookup succeeded.
    /// </summary>
    public static bool IsFranchiseAvailable(FranchiseDataModel model)
    {
        FranchiseDataModel ownFranchise = null;
        return !model.IsOwnedByPlayer()
               && (model.IsAdvertised() || model.IsAdvertisedToPlayer(SVGameManager.PlayerIDString))
               && model.IsUnlockedForCurrentPlayer()
               && (!FranchiseDataManager.Instance.TryGetFranchiseById(model.Id, out ownFranchise)
               || null == ownFranchise.GetMemberByPid(SVGameManager.PlayerIDString));
    }

    private void HandlePlayerFranchisesUpdated(object sender, FranchiseUpdateEventArgs e)
    {
        if (CheckAndAddAllStagedFranchises())
        {
            RaiseListingsUpdated();
        }
    }

    private bool CheckAndAddAllStagedFranchises()
    {
        bool listingsAdded = false;

        FranchiseDataModel franchiseData = null;

        // Walks backwards so that RemoveAt does not shift entries that have not been visited yet.
        for (int franchiseIndex = stagedRecommendedFranchises.Count - 1; franchiseIndex >= 0; --franchiseIndex)
        {
            FranchiseIdAndPlayerId idAndPlayerId = stagedRecommendedFranchises[franchiseIndex];

            // Clear it, to make sure it is null if TryGetFranchiseById fails.
            franchiseData = null;

            // Make sure the data has loaded
            bool playerIdIsValid  = (idAndPlayerId != null && idAndPlayerId.PlayerId != null);
            // A pair whose player blob has not loaded yet is kept staged for a later update.
            bool playerHasLoadedBlob = playerIdIsValid && FranchiseBlobLoadingManager.Instance.IsBlobLoadedForPlayerId(idAndPlayerId.PlayerId);

            // Make sure the franchise is loaded, valid and is available for the player.
            bool foundFranchise = playerHasLoadedBlob && idAndPlayerId.Id != null && FranchiseDataManager.Instance.TryGetFranchiseById(idAndPlayerId.Id, out franchiseData);
            bool franchiseIsAvailable = foundFranchise &&
                                          (franchiseData.IsAdvertised() || franchiseData.IsAdvertisedToPlayer(SVGameManager.PlayerIDString)) && franchiseData.IsUnlockedForCurrentPlayer();

            // Dropped only after the blob has loaded, so a franchise missing from
            // FranchiseDataManager before then is not rejected too early.
            bool shouldRemove = playerHasLoadedBlob && !franchiseIsAvailable;


            if (franchiseIsAvailable)
            {
                recommendedFranchises.Add(idAndPlayerId);
                stagedRecommendedFranchises.RemoveAt(franchiseIndex);
                listingsAdded = true;
            }
            else if(shouldRemove || (idAndPlayerId == null))
            {
                stagedRecommendedFranchises.RemoveAt(franchiseIndex);
            }
        }

        return listingsAdded;
    }

    private void InitQueryParams(long fromTimestamp, long toTimestamp)
    {
        recommendedSearchParams["from"] = fromCurrentIndex;
        recommendedSearchParams["size"] = FinderQuerySize;
        // Each id list is formatted by CorrectJsonList under its field name before being sent.
        recommendedSearchParams["excludePlayerIds"] = WellezoFinder.CorrectJsonList("playerId", FranchiseHelper.GetPlayerIdsExcludedFromMatchmaking());
        recommendedSearchParams["requiredProtoIds"] = WellezoFinder.CorrectJsonList("protoId", FranchiseHelper.GetProtoIdsValidToAcceptFranchise());
        recommendedSearchParams["fromTimestamp"] = fromTimestamp;
        recommendedSearchParams["toTimestamp"] = toTimestamp;
    }

    /// <summary>
    /// Each tuning value is read from runtime config on every access, falling back to the default
    /// given here.
    /// </summary>
    public int PeriodDays
    {
        get { return SVZRuntime.GetOrDefault(zrtFinderQueryPeriodDays, 5); }
    }

    public string FinderIndexId
    {
        get { return (string)SVProtoDatabase.GetSetting(kFinderIndexId); }
    }

    public string FinderQueryId
    {
        get
        {
            string protoQueryId = (string)SVProtoDatabase.GetSetting(kFinderQueryId);
            // A runtime value overrides the query name set in the proto settings.
            return SVZRuntime.GetOrDefault(zrtFinderQueryId, protoQueryId);
        }
    }
    public int FinderQuerySize
    {
        get
        { 
            return SVZRuntime.GetOrDefault(zrtFinderQuerySize, 20);
        }
    }
    public int FinderQueryRetryCount
    {
        get
        {
            return SVZRuntime.GetOrDefault(zrtFinderQueryRetryCount, 5);
        }
    }
    public int FinderQueryEarliestDaysBack
    {
        get
        {
            return SVZRuntime.GetOrDefault(zrtFinderQueryEarliestDaysBack, 30);
        }
    }

    /// <summary>
    /// Guarded only by IsListingsAvailable, with no busy flag, so uploads can overlap.
    /// </summary>
    public void UploadUserData()
    {
        if (!FranchiseHelper.IsListingsAvailable)
        {
            return;
        }

        StartCoroutine(UploadUserDataInternal());
    }

    private IEnumerator UploadUserDataInternal()
    {
        FranchiseListingDataModel myListing = new FranchiseListingDataModel();

        myListing.Id = SVGameManager.PlayerIDString;                        // PlayerId! duh.
        myListing.PlayerSummary = GetFilteredPlayerSummary();               // We need some basic info about the user for matchmaking display
        myListing.Franchises = FranchiseDataManager.Instance.PlayerFranchises;          // The entire franchise dictionary. We don't care about deletions.
        myListing.LastUpdateTime = SVTime.CurrentTime;

        bool waitForResponse = true;
        WellezoFinderResponse response = null;
        // ToJson keeps only advertised franchises, so the uploaded document leaves out
        // unadvertised ones. The player id is passed as the document id.
        WellezoFinder.Instance.CreateOrUpdateDocument(FinderIndexId, myListing.Id, myListing.ToJson(), delegate(WellezoFinderResponse _response)
        {
            response = _response;
            waitForResponse = false;
        });

        while (waitForResponse)
        {
            yield return null;
        }

        if (response.StatusCode != 0)
        {
            yield break;
        }
    }

    /// Filters out any data that isn't needed in the matchmaking list, in an attempt to improve perf and lower memory consumption
    private Dictionary<string, object> GetFilteredPlayerSummary()
    {
        // Every key read below must exist in the summary, because the indexer throws
        // KeyNotFoundException otherwise.
        Dictionary<string, object> summary = SocialManager.Instance.GetBlobSummaryDataToSave();

        Dictionary<string, object> filteredSummary = new Dictionary<string, object>(summary.Count);

        // These are the values we need in the matchmaking call
        filteredSummary.Add("XP", summary["XP"]);
        filteredSummary.Add("lvl", summary["lvl"]);
        filteredSummary.Add("NumVisits", summary["NumVisits"]);
        filteredSummary.Add("NumFollowers", summary["NumFollowers"]);
        filteredSummary.Add("lng", summary["lng"]);
        filteredSummary.Add("pop", summary["pop"]);
        filteredSummary.Add("coin", summary["coin"]);
        filteredSummary.Add("vst", summary["vst"]);
        filteredSummary.Add("frn", summary["frn"]);
        filteredSummary.Add("nh", summary["nh"]);
        filteredSummary.Add("nb", summary["nb"]);
        filteredSummary.Add("nx", summary["nx"]);

        return filteredSummary;
    }
}
