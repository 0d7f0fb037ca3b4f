/*
 * Keeps the current player's franchises, along with friends' and other loaded franchises, in three
 * id-keyed dictionaries, and keeps them in step with per-player server blobs. The state-changing
 * methods edit members in place, stamp their update time and set IsDirty when the franchise
 * belongs to this player. Initialize starts two coroutines: one reloads this player's and friends'
 * blobs every 15 seconds, and the other saves the player's franchises once IsDirty is set and the
 * own blob has loaded. OnBlobLoaded sorts the parsed franchises into the dictionaries, hands the
 * parsed requests to the executor and raises PlayerFranchisesUpdated. Actions on another player's
 * franchise are sent as requests appended to the owner's blob with SendRequest.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using Boomlagoon.JSON;
using Wellezo.Core.ZLogger;
using Wellezo.Job;
using Wellezo.Framework.Notifications;
using Wellezo.Framework.Session;
using Wellezo.Framework.Session.Context;
using Wellezo.Dravalin.Services.Notifications;
using Wellezo.Packaging;
using Wellezo.Promotion;
using Wellezo.Slots;
using Wellezo.WorkerThread;

/// Keep track of all franchise data owned by player
/// Note that blob is updated whenever it ISDIRTY
public class FranchiseDataManager : MonoBehaviour
{
    /// <summary>
    /// The only call that writes through this logger is the format-and-args LogError overload; the
    /// other Log methods do not use it.
    /// </summary>
    private static readonly Logger log =
       new Logger(typeof(FranchiseDataManager));

    /// Event that is raised when the player franchises is updated.
    public static event EventHandler<FranchiseUpdateEventArgs> PlayerFranchisesUpdated;

    #region Accessors

    /// Gets the instance of the FranchiseDataManager.
    public static FranchiseDataManager Instance
    {
        // Resolves the single shared instance through SVSingleton, so every static accessor below
        // goes through this object.
        get { return SVSingleton<FranchiseDataManager>.Get(); }
    }

    public static bool IsAvailable
    {
        // Reflects whether Initialize(true) has run and has not since been undone by
        // Initialize(false); it does not mean any blob has loaded, which DataReady tracks.
        get { return FranchiseDataManager.Instance.IsInitialized; }
    }

    private static string ThisPlayerId
    {
        // The id of the local player, compared against franchise owners, notification senders and
        // blob event player ids throughout.
        get { return SVGameManager.PlayerIDString; }
    }

    /// <summary>
    /// Returns hash of franchise entities owned by current player.
    /// </summary>
    public SODictionary<FranchiseDataModel> PlayerFranchises
    {
        // Returns the live dictionary, not a copy, so callers see later loads and edits.
        get { return playerFranchisesById; }
    }

    /// <summary>
    /// Raise franchise updated event.
    /// </summary>
    /// <param name="playerId"></param>
    public void RaisePlayerFranchisesUpdated(string playerId, List<string> franchiseIds = null)
    {
        // The event is static, so the null check avoids invoking it when no handler has subscribed
        // anywhere.
        if (PlayerFranchisesUpdated != null)
        {
            FranchiseUpdateEventArgs e = new FranchiseUpdateEventArgs
            {
                PlayerId = playerId,
                FranchiseIds = franchiseIds
            };

            PlayerFranchisesUpdated(this, e);
        }
    }

    /// <summary>
    /// Retrieves the number of franchises that the player owns, 
    /// which number is used for determining the franchise purchase cost.
    /// </summary>
    public int NumFranchises
    {
        // Counts only the current player's franchises, not those of friends or franchises loaded
        // from listings.
        get { return playerFranchisesById.Count; }
    }

    /// <summary>
    /// Attempt to get the franchise by id.
    /// </summary>
    /// <param name="id">The id of the franchise to retrieve.</param>
    /// <param name="franchise">The out parameter franchise if 
    /// successfully retrieved, null otherwise.</param>
    /// <returns>true if retrieved successfully</returns>
    public bool TryGetFranchiseById(string id, out FranchiseDataModel franchise)
    {
        // Null or empty ids return false without touching the dictionaries.
        if (string.IsNullOrEmpty(id))
        {
            franchise = null;
            return false;
        }

        // Looks in player, then friend, then loaded franchises and stops at the first hit, so if
        // one id is in several dictionaries the player's copy wins.
        return playerFranchisesById.TryGetValue(id, out franchise) ||
            friendFranchisesById.TryGetValue(id, out franchise) ||
            loadedFranchisesById.TryGetValue(id, out franchise);    
    }
    
    /// <summary>
    /// Retrieves corresponding franchise model whose 
    /// EntityId equals to the given id.
    /// </summary>
    /// <param name="entityId">The entity id of a franchise.</param>
    /// <returns></returns>
    public FranchiseDataModel GetPlayerFranchiseByEntityId(string entityId)
    {
      // Linear scan over the player's franchises only, returning the first whose EntityId matches,
      // or null when none does.
      foreach (var val in playerFranchisesById.Values)
      {
        FranchiseDataModel franchise = val as FranchiseDataModel;
        if (entityId == franchise.EntityId)
        {
          return franchise;
        }
      }

      return null;
    }

    /// <summary>
    /// Determines if the player is a member of the franchise by id.
    /// </summary>
    /// <param name="franchiseId">The id of the franchise.</param>
    /// <returns>true if the player is a member, false otherwise.</returns>
    public bool IsPlayerMemberOfFranchise(string franchiseId)
    {
        FranchiseDataModel franchise;

        // The first check needs the franchise model to be loaded and to list this player among its
        // members.
        bool isPlayerMemberOfFranchise =
            TryGetFranchiseById(franchiseId, out franchise) &&
            null != franchise.GetMemberByPid(FranchiseDataManager.ThisPlayerId);

        // Even if not aware of the franchise, we might know that this
        // player is a member of said franchise based on 
        // franchise world objects.
        if (!isPlayerMemberOfFranchise)
        {
            // Falls back to franchise member objects placed in the world, which carry a
            // FranchiseId, so membership can be known before the franchise blob is loaded.
            foreach (FranchiseMember FranchiseMember in franchiseMembers)
            {
                if (FranchiseMember.FranchiseId == franchiseId)
                {
                    isPlayerMemberOfFranchise = true;
                    break;
                }
            }
        }

        return isPlayerMemberOfFranchise;
    }
    
    /// <summary>
    /// Find all the franchises(specified by Ids) for the given player
    /// </summary>
    /// <param name="playerId"></param>
    /// <returns>List of FranchisesIds</returns>
    public  List<string> GetFranchiseIdsForPlayerId(string playerId)
    {
        // Holds ids only for players whose blob has been parsed successfully; for any other player
        // this returns null, not an empty list.
        if(franchiseIdsForPlayerId.ContainsKey(playerId))
        {
            return franchiseIdsForPlayerId[playerId];
        }

        return null;
    }

    /// <summary>
    /// Duplicate ids are ignored, and for a duplicate no blob load is started either.
    /// </summary>
    public void AddFranchiseFriend(string playerId, bool loadBlob = true)
    {
        if (!franchiseFriends.Contains(playerId))
        {
            franchiseFriends.Add(playerId);
            if (loadBlob)
            {
                // Passing false for the cache flag asks the blob manager for a fresh load of that
                // friend's blob.
                FranchiseBlobLoadingManager.Instance.LoadBlob(playerId, /* useCach */ false); 
            }
        }
    }
    #endregion

    #region Franchise World Objects

    /// <summary>
    /// Franchise lot objects present in the world, kept without duplicates by the Add and Remove
    /// methods below.
    /// </summary>
    private readonly List<FranchiseEmptyLot> franchiseLots =
        new List<FranchiseEmptyLot>();

    /// <summary>
    /// Franchise member objects present in the world, which IsPlayerMemberOfFranchise also reads.
    /// </summary>
    private readonly List<FranchiseMember> franchiseMembers = 
        new List<FranchiseMember>();

    /// <summary>
    /// Number of world member objects per proto id, kept in step with franchiseMembers.
    /// </summary>
    private readonly Dictionary<string, int> franchiseMemberCount =
        new Dictionary<string, int>();

    // Proto data for franchise world objects.
    public List<FranchiseEmptyLot> FranchiseEmptyLots { get { return franchiseLots; } }
    public List<FranchiseMember> FranchiseMembers { get { return franchiseMembers; } }
    public Dictionary<string, int> FranchiseMemberCount { get { return franchiseMemberCount; } }

    /// <summary>
    /// Adding a lot that is already listed does nothing.
    /// </summary>
    public void AddFranchiseWorldObject(FranchiseEmptyLot emptyLot)
    {
        if (!franchiseLots.Contains(emptyLot)) 
        {
            franchiseLots.Add(emptyLot);
        }
    }

    /// <summary>
    /// The count changes only when the member was not already listed, so a repeated add does not
    /// inflate it.
    /// </summary>
    public void AddFranchiseWorldObject(FranchiseMember member, string protoId)
    {
        if (!franchiseMembers.Contains(member))
        {
            franchiseMembers.Add(member);

            int count = 0;
            // A missing key leaves count at 0, so the first member of proto "x" stores 1.
            franchiseMemberCount.TryGetValue(protoId, out count);
            ++count;
            franchiseMemberCount[protoId] = count;
        }
    }

    public void RemoveFranchiseWorldObject(FranchiseEmptyLot emptyLot)
    {
        if (franchiseLots.Contains(emptyLot)) 
        {
            franchiseLots.Remove(emptyLot);
        }
    }

    /// <summary>
    /// Removing a member that is not listed leaves the count untouched.
    /// </summary>
    public void RemoveFranchiseWorldObject(FranchiseMember member, string protoId)
    {
        if (franchiseMembers.Contains(member))
        {
            franchiseMembers.Remove(member);

            int count = 0;
            franchiseMemberCount.TryGetValue(protoId, out count);
            // Clamped at zero, so removing from proto "x" with no entry stores 0 instead of -1.
            count = Mathf.Max(count - 1, 0);
            franchiseMemberCount[protoId] = count;
        }
    }

    #endregion

    #region Role Base Franchise Functions

    /// <summary>
    /// Creates a franchise owned by this player, seeds it with pending member slots and marks the
    /// blob for upload; an id already in the player's dictionary is refused with null.
    /// </summary>
    public FranchiseDataModel CreateFranchise(string id, string protoId,
        string name = null, string description = null, string entityId = null)
    {
        if (playerFranchisesById.ContainsKey(id))
        {
            LogError("Failed to create franchise. " +
                "reason=\"Franchise already exists\" franchiseId={0}", id);
          return null;
        }

        // Starts with no advertised members and no earnings, and makes a free global listing
        // available at once by setting its cooldown to the current time.
        FranchiseDataModel newFranchise = new FranchiseDataModel
        {
            Id = id,
            Name = name,
            Description = description,
            EntityId = entityId,
            ProtoId = protoId,
            MaxMemberCount = FranchiseHelper.GetMaxMemberCountForFranchise(),
            Members = new List<FranchiseMemberDataModel>(),
            TargetedPlayers = new List<string>(),
            PlayerId = ThisPlayerId,
            NumAdvertisedMembers = 0,
            NextFreeGlobalListingAvailable = SVTime.CurrentTime,
            PurchaseDate = SVDateTime.Now,
            LifetimeEarnings = 0U,
            WeeklyEarnings = new List<FranchiseDataModel.WeeklyEarning>(),
        };

        // Must be stored before the member loop, because CreateFranchiseMember looks the franchise
        // up by id.
        playerFranchisesById[id] = newFranchise;

        int initialMemberCount = FranchiseHelper.GetInitialMemberCount();
        for (int i = 0; i < initialMemberCount; ++i)
        {
            // Each call adds one Pending slot; a slot that cannot be added is skipped, so the
            // franchise may start with fewer members than this count.
            this.CreateFranchiseMember(id);
        }

        // this franchise belongs to the player, it needs to
        // upload changes to the server
        this.IsDirty = true;

        return newFranchise;
    }

    /// <summary>
    /// Adds one empty Pending slot to a franchise this player owns, as long as it has not reached
    /// MaxMemberCount.
    /// </summary>
    public bool CreateFranchiseMember(string franchiseId)
    {
        FranchiseDataModel franchise = null;

        // Try find the franchise.
        if (!TryGetFranchiseById(franchiseId, out franchise))
        {
            LogError("Failed to create member on franchise. " +
                "reason=\"Franchise not found\" franchiseId={0}", franchiseId);
            return false;
        }

        if (!franchise.IsOwnedByPlayer())
        {
            LogError("Failed to create member on franchise. " +
                "reason=\"Franchise is not owned by player\" franchiseId={0}", franchiseId);
            return false;
        }

        // Stops once the member count equals MaxMemberCount; with a maximum of 5 and 5 members
        // this logs and returns false.
        if (franchise.MaxMemberCount == franchise.Members.Count)
        {
            LogError("Failed to create member on franchise. " +
                "reason=\"Franchise is at capacity\" franchiseId={0}", franchiseId);
            return false;
        }

        // ParentFranchise links the member back to its franchise model.
        FranchiseMemberDataModel newMember = new FranchiseMemberDataModel
        {
            State = FranchiseMemberState.Pending,
            ParentFranchise = franchise
        };

        // New slots go at the end of Members in Pending state, where the accept flow looks for the
        // next pending member.
        franchise.Members.Add(newMember);

        TouchFranchiseMember(newMember);

        // this franchise belongs to the player, it needs to
        // upload changes to the server
        this.IsDirty = true;

        return true;
    }

    /// <summary>
    /// Posts one global listing for an owned franchise and restarts the free-listing cooldown.
    /// </summary>
    public bool AdvertiseFranchise(string franchiseId)
    {
        FranchiseDataModel franchise = null;

        // Try find the franchise.
        if (!TryGetFranchiseById(franchiseId, out franchise))
        {
            LogError("Failed to post listing for franchise. " +
                "reason=\"Franchise not found\" franchiseId={0}", franchiseId);
            return false;
        }

        if (!franchise.IsOwnedByPlayer())
        {
            LogError("Failed to post listing for franchise. " +
                "reason=\"Franchise is not owned by player\" franchiseId={0}", franchiseId);
            return false;
        }

        if (!franchise.CanPostGlobalListing())
        {
            LogError("Failed to post listing for franchise. " +
                "reason=\"Franchise has no listings available\" franchiseId={0}", franchiseId);
            return false;
        }

        // The listing both locks advertising on the franchise and raises the count that a later
        // non-targeted accept decreases.
        franchise.AdvertisementLocked = true;

        // Increase ad count
        franchise.NumAdvertisedMembers += 1;

        // Update next free ad timestamp.
        franchise.NextFreeGlobalListingAvailable =
            SVTime.CurrentTime +
            SVProtoDatabase.GetSetting("Franchises_FreeAdCooldown");

        // this franchise belongs to the player, it needs to
        // upload changes to the server
        this.IsDirty = true;

        return true;
    }

    /// <summary>
    /// Targets a single player and records that player in TargetedPlayers, which the accept and
    /// reject flows check through IsAdvertisedToPlayer.
    /// </summary>
    public bool AdvertiseFranchiseToPlayer(string franchiseId, string targetPlayerId)
    {
        FranchiseDataModel franchise = null;

        // Try find the franchise.
        if (!TryGetFranchiseById(franchiseId, out franchise))
        {
            LogError("Failed to post listing for franchise. " +
                "reason=\"Franchise not found\" franchiseId={0}", franchiseId);
            return false;
        }

        if (!franchise.IsOwnedByPlayer())
        {
            LogError("Failed to post listing for franchise. " +
                "reason=\"Franchise is not owned by player\" franchiseId={0}", franchiseId);
            return false;
        }

        if (!franchise.CanPostTargetedListing())
        {
            LogError("Failed to post listing for franchise. " +
                "reason=\"Franchise has no listings available\" franchiseId={0}", franchiseId);
            return false;
        }

        franchise.AdvertisementLocked = true;
        franchise.TargetedPlayers.Add(targetPlayerId);

        // this franchise belongs to the player, it needs to
        // upload changes to the server
        this.IsDirty = true;

        return true;
    }

    /// <summary>
    /// Looks up the franchise and applies the accept locally; only if that succeeds and notify is
    /// true does it append a request to the owner's blob.
    /// </summary>
    public bool AcceptFranchiseMember(
        string franchiseId, string fromPlayerId, string listingId, long acceptTime, bool notify = true)
    {
        string error = null;

        FranchiseDataModel franchise = null;
        if (!TryGetFranchiseById(franchiseId, out franchise))
        {
            LogError(ref error,
                "Failed to accept franchise member. " +
                "reason=\"Franchise not found\" franchiseId={0}", franchiseId);
            return false;
        }

        // The error string is built up by the ref LogError overload but never read after this
        // call.
        bool success = AcceptFranchiseMember(franchise, fromPlayerId, listingId, acceptTime, ref error);

        if (notify)
        {
            if (success)
            {
                // The request targets franchise.PlayerId, the owner, so that the owner's client
                // applies the same change when it loads its blob; callers pass notify false to
                // avoid sending it again.
                SendRequest(FranchiseRequestType.AcceptFranchiseMember, franchiseId, franchise.PlayerId);
            }
        }

        return success;
    }

    /// <summary>
    /// Fills the next Pending slot with fromPlayerId and moves it straight to Funded; a player who
    /// is already a member, or a franchise with no pending slot, gives false.
    /// </summary>
    private bool AcceptFranchiseMember(
        FranchiseDataModel model, string fromPlayerId, string listingId, long acceptTime, ref string output)
    {
        // Customer is already a member.
        if (model.GetMemberByPid(fromPlayerId) != null)
        {
            LogDebug("Failed to accept franchise member. " +
                "reason=\"Player is already a member of this franchise\" franchiseId={0} fromPlayerId={1}",
                model.Id, fromPlayerId);
            return false;
        }

        // Franchise has available member spot.
        FranchiseMemberDataModel member = model.GetNextPendingMember();
        if (member == null)
        {
            LogDebug("Failed to accept franchise member. " +
                "reason=\"No pending member available\" franchiseId={0}", model.Id);
            return false;
        }

        // Update stats/info.
        member.State = FranchiseMemberState.Funded;
        member.Owner = fromPlayerId;
        // The starting mastery level comes from the franchise model through FranchiseHelper.
        member.MasteryLevel = FranchiseHelper.GetMasteryLevelForNewMember(model);
        member.RemindCounter = 0;
        member.OwnerPurchaseTime = acceptTime;

        // Remove incoming request.
        if (model.IsAdvertisedToPlayer(fromPlayerId))
        {
            model.RemoveRequestForPlayer(fromPlayerId);
        }
        else
        {
            model.NumAdvertisedMembers -= 1;
        }

        // Update timestamp.
        this.TouchFranchiseMember(member);

        // Franchise blob changed, upload to server.
        if (model.IsOwnedByPlayer())
        {
            this.IsDirty = true;
        }
        return true;
    }

    /// <summary>
    /// Same lookup-then-notify shape as AcceptFranchiseMember, using the RejectFranchiseMember
    /// request type.
    /// </summary>
    public bool RejectFranchiseMember(
        string franchiseId, string fromPlayerId, string listingId, bool notify = true)
    {
        string error = null;

        FranchiseDataModel franchise = null;
        if (!TryGetFranchiseById(franchiseId, out franchise))
        {
            LogError(ref error,
                "Failed to reject franchise member. " +
                "reason=\"Franchise not found\" franchiseId={0}", franchiseId);
            return false;
        }

        bool success = RejectFranchiseMember(franchise, fromPlayerId, listingId, ref error);

        if (notify)
        {
            if (success)
            {
                SendRequest(FranchiseRequestType.RejectFranchiseMember, franchiseId, franchise.PlayerId);
            }
        }

        return success;
    }

    /// <summary>
    /// Once the franchise is found this always returns true, even when fromPlayerId had no targeted
    /// request to remove.
    /// </summary>
    private bool RejectFranchiseMember(
        FranchiseDataModel model, string fromPlayerId, string listingId, ref string output)
    {
        // Remove incoming request.
        if (model.IsAdvertisedToPlayer(fromPlayerId))
        {
            model.RemoveRequestForPlayer(fromPlayerId);
        }

        // Franchise blob changed, upload to server.
        if (model.IsOwnedByPlayer())
        {
            this.IsDirty = true;
        }
        return true;
    }

    /// <summary>
    /// Moves an Accepted member back to Funded with a new reward and the given timestamp; any other
    /// state, an unknown owner or an unknown franchise gives false.
    /// </summary>
    public bool FundFranchiseMember(string franchiseId, string ownerId, long timestamp, ProtoItemAmount reward)
    {
        FranchiseDataModel franchise = null;

        // Try find the franchise.
        if (!TryGetFranchiseById(franchiseId, out franchise))
        {
            LogError("Failed to fund franchise member. " +
                "reason=\"Franchise not found\" franchiseId={0}", franchiseId);
            return false;
        }

        FranchiseMemberDataModel member = franchise.GetMemberByPid(ownerId);
        if (member == null)
        {
            LogError("Failed to fund franchise member. " +
                "reason=\"Franchise member not found\" franchiseId={0}, ownerId={1}", franchiseId, ownerId);
            return false;
        }

        if (member.State != FranchiseMemberState.Accepted)
        {
            LogError("Failed to fund franchise member. " +
                "reason=\"Franchise is not in ACCEPTED state\" franchiseId={0} ownerId={1}", franchiseId, ownerId);
            return false;
        }

        member.State = FranchiseMemberState.Funded;
        member.RemindCounter = 0;
        member.RemainingReward = reward;
        this.TouchFranchiseMember(member, timestamp);

        // The funded-count stat and the upload flag change only when the franchise belongs to this
        // player.
        if (franchise.IsOwnedByPlayer())
        {
            ++ProfileStats.Instance.CurrentFranchisesFunded;
            this.IsDirty = true;
        }

        return true;
    }

    /// <summary>
    /// Sets the member's remaining reward to the given value, which is null by default, so a plain
    /// call clears it; only franchises owned by this player are changed.
    /// </summary>
    public void CollectFranchiseMember(string franchiseId, string ownerId, ProtoItemAmount remainingReward = null)
    {
        FranchiseDataModel franchise = null;

        // Try find the franchise.
        if (!TryGetFranchiseById(franchiseId, out franchise))
        {
            LogError("Failed to collect franchise member. " +
                "reason=\"Franchise not found\" franchiseId={0}", franchiseId);
            return;
        }

        if (!franchise.IsOwnedByPlayer())
        {
            LogError("Failed to collect franchise member. " +
                "reason=\"Franchise not owned by player\" franchiseId={0}", franchiseId);
            return;
        }

        FranchiseMemberDataModel member = franchise.GetMemberByPid(ownerId);
        if (member == null)
        {
            LogError("Failed to collect franchise member. " +
                "reason=\"Franchise member not found\" franchiseId={0}, ownerId={1}", franchiseId, ownerId);
            return;
        }

        member.RemainingReward = remainingReward;

        this.TouchFranchiseMember(member);
        this.IsDirty = true;
    }

    /// <summary>
    /// Sends the AcceptFundFranchiseMember request to the owner only after the local transition
    /// succeeds.
    /// </summary>
    public bool AcceptFundFranchiseMember(string franchiseId, string ownerId, long timestamp, bool notify = true)
    {
        string error = null;

        FranchiseDataModel franchise = null;
        if (!TryGetFranchiseById(franchiseId, out franchise))
        {
            LogError(ref error,
                "Failed to accept-fund franchise member. " +
                "reason=\"Franchise not found\" franchiseId={0}", franchiseId);
            return false;
        }

        bool success = AcceptFundFranchiseMember(franchise, ownerId, timestamp, ref error);

        if (notify)
        {
            if (success)
            {
                SendRequest(FranchiseRequestType.AcceptFundFranchiseMember, franchiseId, franchise.PlayerId);
            }
        }

        return success;
    }

    /// <summary>
    /// The reverse of FundFranchiseMember: Funded becomes Accepted, mastery goes up by the
    /// increment FranchiseHelper computes, and the remind counter resets.
    /// </summary>
    private bool AcceptFundFranchiseMember(FranchiseDataModel model, string ownerId, long timestamp, ref string output)
    {
        FranchiseMemberDataModel member = model.GetMemberByPid(ownerId);

        if (member == null)
        {
            LogError(ref output, "Failed to accept-fund franchise member. " +
                "reason=\"Franchise member not found\" franchiseId={0}, ownerId={1}", model.Id, ownerId);
            return false;
        }

        // A wrong state is logged at debug level and an unknown owner through the ref error
        // overload; both return false.
        if (member.State != FranchiseMemberState.Funded)
        {
            LogDebug("Failed to accept-fund franchise member. " +
                "reason=\"Franchise is not in FUNDED state\" franchiseId={0} ownerId={1}", model.Id, ownerId);
            return false;
        }

        member.State = FranchiseMemberState.Accepted;
        member.MasteryLevel += FranchiseHelper.GetMasteryLevelIncrementForAcceptFund(member);
        member.RemindCounter = 0;
        this.TouchFranchiseMember(member, timestamp);

        if (model.IsOwnedByPlayer())
        {
            this.IsDirty = true;
        }
        return true;
    }

    /// <summary>
    /// Same lookup-then-notify shape, sending the RemindFranchiseMember request to the owner.
    /// </summary>
    public bool RemindFranchiseMember(string franchiseId, string ownerId, long timestamp, bool notify = true)
    {
        string error = null;

        FranchiseDataModel franchise = null;
        if (!TryGetFranchiseById(franchiseId, out franchise))
        {
            LogError(ref error,
                "Failed to remind franchise member. " +
                "reason=\"Franchise not found\" franchiseId={0}", franchiseId);
            return false;
        }

        bool success = RemindFranchiseMember(franchise, ownerId, timestamp, ref error);

        if (notify)
        {
            if (success)
            {
                SendRequest(FranchiseRequestType.RemindFranchiseMember, franchiseId, franchise.PlayerId);
            }
        }

        return success;
    }

    /// <summary>
    /// Reminding is allowed only in Funded or Accepted state; each success adds one to
    /// RemindCounter, which the accept, fund and remove flows reset to 0.
    /// </summary>
    private bool RemindFranchiseMember(FranchiseDataModel model, string ownerId, long timestamp, ref string output)
    {
        FranchiseMemberDataModel member = model.GetMemberByPid(ownerId);

        if (member == null)
        {
            LogError(ref output, "Failed to remind franchise member. " +
                "reason=\"Franchise member not found\" franchiseId={0}, ownerId={1}", model.Id, ownerId);
            return false;
        }

        if (member.State != FranchiseMemberState.Funded && member.State != FranchiseMemberState.Accepted)
        {
            LogDebug("Failed to remind franchise member. " +
                "reason=\"Franchise is not in FUNDED or ACCEPTED state\" franchiseId={0} ownerId={1}", model.Id, ownerId);
            return false;
        }

        ++member.RemindCounter;
        this.TouchFranchiseMember(member, timestamp);

        if (model.IsOwnedByPlayer())
        {
            this.IsDirty = true;
        }
        return true;
    }

    public bool RemoveFranchiseMember(
        string franchiseId, string ownerId, long timestamp, bool notify = true)
    {
        string error = null;

        FranchiseDataModel franchise = null;
        if (!TryGetFranchiseById(franchiseId, out franchise))
        {
            LogError(ref error,
                "Failed to remove franchise member. " +
                "reason=\"Franchise not found\" franchiseId={0}", franchiseId);
            return false;
        }

        bool success = this.RemoveFranchiseMember(franchise, ownerId, timestamp, ref error);

        if (notify)
        {
            if (success)
            {
                SendRequest(FranchiseRequestType.RemoveFranchiseMember, franchiseId, franchise.PlayerId);
            }
        }

        return success;
    }

    /// <summary>
    /// Returns the slot to an empty Pending state with no owner, reward or purchase time, so
    /// GetNextPendingMember can hand it out again.
    /// </summary>
    private bool RemoveFranchiseMember(FranchiseDataModel model, string ownerId, long timestamp, ref string output)
    {
        FranchiseMemberDataModel member = model.GetMemberByPid(ownerId);

        if (member == null)
        {
            LogError(ref output, "Failed to remove franchise member. " +
                "reason=\"Franchise member not found\" franchiseId={0}, ownerId={1}", model.Id, ownerId);
            return false;
        }

        member.State = FranchiseMemberState.Pending;
        member.Owner = string.Empty;

        member.RemindCounter = 0;
        member.RemainingReward = null;
        member.OwnerPurchaseTime = 0;

        this.TouchFranchiseMember(member, timestamp);

        if (model.IsOwnedByPlayer())
        {
            this.IsDirty = true;
        }
        return true;
    }

    /// <summary>
    /// -1 means no timestamp was given, so the current time is used; calls that pass a time from a
    /// request keep that time.
    /// </summary>
    private void TouchFranchiseMember(FranchiseMemberDataModel member, long timestamp = -1)
    {
        member.LastUpdateTime =
                timestamp != -1 ?
                timestamp :
                SVTime.CurrentTime;
    }

    /// <summary>
    /// Points an owned franchise at the upgraded building's proto id and at the entity id the
    /// entities manager reports for the building's GameObject, then marks the blob dirty.
    /// </summary>
    public void UpgradeFranchise(string franchiseId, UpgradeableBuilding upgradedBuilding)
    {
        FranchiseDataModel franchise = null;

        // Try find the franchise.
        if (!TryGetFranchiseById(franchiseId, out franchise))
        {
            LogError("Failed to upgrade franchise. " +
                "reason=\"Franchise not found\" franchiseId={0}", franchiseId);
            return;
        }

        if (!franchise.IsOwnedByPlayer())
        {
            LogError("Failed to upgrade franchise. " +
                "reason=\"Player must be the owner of the franchise\" franchiseId={0}", franchiseId);
            return;
        }

        franchise.ProtoId = upgradedBuilding.BuildingData.id;
        franchise.EntityId = SVEntitiesManager.Instance.GetEntityIdByEntity(upgradedBuilding.gameObject);

        this.IsDirty = true;
    }

    /// <summary>
    /// Builds a request from this player and appends its dictionary form to the target player's
    /// blob; the target applies it when its blob is next loaded.
    /// </summary>
    public void SendRequest(FranchiseRequestType requestType, string franchiseId, string targetPid, string message = null)
    {
        FranchiseRequestDataModel request = new FranchiseRequestDataModel
        {
            FranchiseId = franchiseId,
            Type = requestType,
            PlayerId = SVGameManager.PlayerIDString,
            TargetPlayerId = targetPid,
            Message = message,
            Timestamp = SVTime.CurrentTime,
        };

        FranchiseBlobLoadingManager.Instance.AppendBlob(targetPid, request.ToDictionary());
    }
    #endregion

    #region MonoBehaviour
    /// Starts or stops notification handling and the periodic
    /// blob sync and upload coroutines.
    public void Initialize(bool initialize)
    {
        // The IsInitialized checks make repeated calls with the same flag do nothing, so the
        // handler is not subscribed twice and no extra coroutines start.
        if(initialize && !IsInitialized)
        {
            if(null != SVZoomClient.Instance)
            {
                // The handler is added and removed through a new delegate each time; removal still
                // works because delegates compare equal when they have the same target and method.
                SVZoomClient.Instance.UpdateNotifyEventReceived +=
                    new SVZoomClient.OnUpdateNotifyEventRecvedCallback(OnUpdateNotifReceived);
            }
            
            // Starting dirty makes the upload coroutine save the player's franchises once the own
            // blob has loaded.
            this.IsDirty = true;
            StartCoroutine(SyncAllFranchiseBlobs());
            StartCoroutine(UploadFranchiseBlob());
        }
        else if(!initialize && IsInitialized)
        {
            if(null != SVZoomClient.Instance)
            {
                SVZoomClient.Instance.UpdateNotifyEventReceived -=
                    new SVZoomClient.OnUpdateNotifyEventRecvedCallback(OnUpdateNotifReceived);
            }

            // Stops both polling coroutines started above.
            this.StopAllCoroutines();
        }

        // Set after the branches, so Initialize(false) on an object that never started changes
        // nothing.
        this.IsInitialized = initialize;
    }

    #region Update Blobs
    /// Sync entire franchise blob every 15 seconds
    private IEnumerator SyncAllFranchiseBlobs()
    {
        while (true)
        {
            // Loads are only requested while a DapiClientV2 session object exists; otherwise the
            // loop just waits for the next tick.
            if (Wellezo.Dravalin.DapiClientV2.Singleton.CurrentSessionObject != null)
            {
                FranchiseBlobLoadingManager.Instance.LoadBlob(ThisPlayerId, /* useCach */ false); 
                // Passes a copy of franchiseFriends, so later changes to that list do not alter
                // the list given to LoadBlobs.
                FranchiseBlobLoadingManager.Instance.LoadBlobs(new List<string>(this.franchiseFriends), false);
            }

            yield return new WaitForSeconds(15);
        }
    }

    /// Upload franchise blob when the current franchise is dirty
    private IEnumerator UploadFranchiseBlob()
    {
        // Holds every upload until OnBlobLoaded has seen this player's blob, so an upload cannot
        // run before the player's blob has loaded once.
        while (!this.DataReady)
        {
            yield return new WaitForEndOfFrame();
        }

        while (true)
        {
            // Polls every 0.1 seconds; a save needs both IsDirty and a live session, and if either
            // is missing the flag stays set for a later tick.
            if (this.IsDirty && Wellezo.Dravalin.DapiClientV2.Singleton.CurrentSessionObject != null)
            {
                var blobData =
                  FranchiseBlobUtils.GetBlobDictionaryFromFranchiseData(playerFranchisesById);
                FranchiseBlobLoadingManager.Instance.SaveBlob(blobData);
                FranchiseListingsManager.Instance.UploadUserData();

                // The flag is cleared as soon as the save is requested; OnBlobSaved sets it again
                // if the save fails, which causes a retry.
                this.IsDirty = false;
            }

            yield return new WaitForSeconds(0.1f);
        }
    }

    #endregion

    #region Free memory
    /// Clear loaded franchises to free memory
    public void ClearLoadedFranchises()
    {
        // Only franchises from listings are dropped; player and friend franchises, and the id
        // lists in franchiseIdsForPlayerId, stay.
        this.loadedFranchisesById.Clear();
    }
    #endregion

    #region Handle NotifEvents
    /// <summary>
    /// Turns notifications into fresh blob loads: an update notice from a friend reloads that
    /// friend's blob, and a request notice reloads this player's own blob, where appended requests
    /// are stored.
    /// </summary>
    private void OnUpdateNotifReceived(string who, string what)
    {
        if (FranchiseDataManager.notifFranchiseUpdate == what)
        {
            if (this.franchiseFriends.Contains(who))
            {
                LogInfo("Notif update to franchise blob. playerId={0}", who);
                FranchiseBlobLoadingManager.Instance.LoadBlob(who, false);
            }
        }
        else if (FranchiseDataManager.notifFranchiseRequest == what)
        {
            // Request notices are acted on only when who is the local player's id.
            if (FranchiseDataManager.ThisPlayerId == who)
            {
                LogInfo("Notif new requests to franchise blob.");
                FranchiseBlobLoadingManager.Instance.LoadBlob(FranchiseDataManager.ThisPlayerId, false);
            }
        }
    }

    #endregion

    #endregion

    #region Wellezo MonoBehaviour

    public void Awake()
    {
        // The executor is created here with a reference to this manager, and OnBlobLoaded passes
        // each parsed request to it.
        executor = new FranchiseRequestExecutor(this);

        SVEntityChunkManager.LoadAddedEntitiesComplete +=
            OnAllEntitiesLoaded;
        FranchiseBlobLoadingManager.BlobLoaded +=
            OnBlobLoaded;
        FranchiseBlobLoadingManager.BlobSaved +=
            OnBlobSaved;
        FranchiseBlobLoadingManager.RequestsSent +=
            OnRequestsSent;

        // The dictionaries and friend list are created here, not in field initializers, so every
        // lookup method depends on Awake having run.
        playerFranchisesById = new SODictionary<FranchiseDataModel>();
        friendFranchisesById = new SODictionary<FranchiseDataModel>();
        loadedFranchisesById = new SODictionary<FranchiseDataModel>();
        franchiseFriends = new List<string>();
        DataReady = false;
    }

    /// Update all relevant friend franchises
    private void OnAllEntitiesLoaded()
    {
        // Unsubscribes on the first call, so this runs once per subscription.
        SVEntityChunkManager.LoadAddedEntitiesComplete -=
            OnAllEntitiesLoaded;

        if (this.franchiseFriends.Count > 0)
        {
            // Asks SocialManager for game data on franchise friends added so far, if any.
            SocialManager.Instance.GetGameDataForFriends(this.franchiseFriends, null);
        }
    }

    private void OnDestroy()
    {
        this.executor = null;
        // Unsubscribes the notification handler and stops the coroutines if the manager was
        // initialized.
        Initialize(false);  // shut down all async tasks

        SVEntityChunkManager.LoadAddedEntitiesComplete -=
            OnAllEntitiesLoaded;
        FranchiseBlobLoadingManager.BlobLoaded -=
            OnBlobLoaded;
        FranchiseBlobLoadingManager.BlobSaved -=
             OnBlobSaved;
        FranchiseBlobLoadingManager.RequestsSent -=
            OnRequestsSent;
    }

    /// Update blobs for current and friends after appilcation resuming
    void OnApplicationPause(bool isPausing)
    {
        // Reloads only when resuming and only after Initialize(true), so a pause before setup does
        // not start loads.
        if (!isPausing && IsInitialized)
        {
            FranchiseBlobLoadingManager.Instance.LoadBlob(ThisPlayerId, false);
            FranchiseBlobLoadingManager.Instance.LoadBlobs(this.franchiseFriends, false);
        }
    }

    #endregion

    #region Franchise State Stat Logging

    /// <summary>
    /// Log playerfranchise state stats on load, otherwise, set a dirty
    /// bit to upload the stats on the next blob load.
    /// </summary>
    public void LogFranchisorStatsOnLoad()
    {
        // When the own blob has loaded, stats are raised for each player franchise now; otherwise
        // _logStat defers them until OnBlobLoaded calls back here.
        if (this.DataReady)
        {
            foreach (var val in playerFranchisesById.Values)
            {
                FranchiseDataModel franchise = val as FranchiseDataModel;
                FranchiseStats.RaiseFranchiseDataLoaded(franchise);
            }
            this._logStat = false;
        }
        else
        {
            this._logStat = true;
        }
    }

    #endregion

    #region Blob Load/Save Results

    /// <summary>
    /// Read player blob. Need to make sure the format is consistent to what is being saved.
    /// </summary>
    private void OnBlobLoaded(object sender, FranchiseBlobEventArgs e)
    {
        // DataReady turns true on the first load event for this player, whether or not that load
        // succeeded, which releases the upload coroutine.
        if (e.PlayerId == SVGameManager.PlayerIDString)
        {
            this.DataReady = true;
        }

        // A failed load still raises the update event, with no franchise ids, so listeners can
        // react.
        if (!e.Success)
        {
            RaisePlayerFranchisesUpdated(e.PlayerId);
            return;
        }

        List<FranchiseDataModel> franchises = null;
        List<FranchiseRequestDataModel> requests = null;

        // Parse the blob data for franchises and requests.
        if (!FranchiseBlobUtils.TryParseFranchiseBlob(
            e.BlobStr, e.PlayerId, out franchises, out requests))
        {
            LogError("Couldn't parse franchise blob for playerId=" +
                e.PlayerId);
            return;
        }

        // Update franchise.
        if (franchises != null)
        {
            // Clear current persistence list
            if (!franchiseIdsForPlayerId.ContainsKey(e.PlayerId))
            {
                franchiseIdsForPlayerId.Add(e.PlayerId, new List<string>());
            }
            else
            {
                franchiseIdsForPlayerId[e.PlayerId].Clear();
            }

            // Each franchise goes to the player, friend or loaded dictionary by owner; entries are
            // added or replaced but never removed here, so a franchise missing from a newer blob
            // stays in its dictionary.
            foreach (FranchiseDataModel f in franchises)
            {
                if (f.IsOwnedByPlayer())
                {
                    playerFranchisesById[f.Id] = f;
                }
                else if (franchiseFriends.Contains(f.PlayerId))
                {
                    friendFranchisesById[f.Id] = f;
                }
                else
                {
                    loadedFranchisesById[f.Id] = f;
                }

                // 'Persist' franchises
                franchiseIdsForPlayerId[e.PlayerId].Add(f.Id);
            }
        }

        // Execute all requests from player.
        if (requests != null)
        {
            foreach (FranchiseRequestDataModel request in requests)
            {
                // Requests stored in the blob are applied through the executor after the franchise
                // dictionaries have been updated.
                executor.Execute(request);
            }
        }

        // Get new friend data using sdk profiles request
        if (franchises != null)
        {
            // Collects each distinct non-empty member owner across all player franchises, for
            // example two franchises sharing one owner give a single entry.
            List<string> allFriends = new List<string>();

            foreach (var val in playerFranchisesById.Values)
            {
                FranchiseDataModel franchise = val as FranchiseDataModel;

                foreach (FranchiseMemberDataModel member in franchise.Members)
                {
                    if (!string.IsNullOrEmpty(member.Owner) &&
                        !allFriends.Contains(member.Owner))
                   {
                        allFriends.Add(member.Owner);
                   }
                }
            }

            if (allFriends.Count > 0)
            {
                SocialManager.Instance.GetGameDataForFriends(allFriends, null);
            }
        }

        List<string> franchiseIds = null;
        franchiseIdsForPlayerId.TryGetValue(e.PlayerId, out franchiseIds);
        // Passes the freshly rebuilt id list for this player, or null if none was stored.
        RaisePlayerFranchisesUpdated(e.PlayerId, franchiseIds);

        // Runs the stat logging that LogFranchisorStatsOnLoad deferred while DataReady was false.
        if (this._logStat)
        {
            this.LogFranchisorStatsOnLoad();
        }

    }

    private void OnBlobSaved(object sender, FranchiseBlobEventArgs e)
    {
        // Save events for other players are ignored.
        if (e.PlayerId != FranchiseDataManager.ThisPlayerId)
        {
            return;
        }

        if (e.Success)
        {
            RaisePlayerFranchisesUpdated(e.PlayerId);

            if (null != SVZoomClient.Instance)
            {
                // After a successful save, an update notice goes out through SVZoomClient; the
                // notification handler reloads the blob of a sender found in franchiseFriends.
                SVZoomClient.Instance.SendUpdate(FranchiseDataManager.notifFranchiseUpdate);
            }
        }
        else
        {
            // Failure puts the dirty flag back so the upload coroutine tries again on a later
            // tick.
            IsDirty = true;
        }
    }

    /// <summary>
    /// Either way the target's blob is reloaded without the cache; only on success is the target
    /// also sent a request notice.
    /// </summary>
    private void OnRequestsSent(object sender, FranchiseBlobEventArgs e)
    {
        if (e.Success)
        {
            if (null != SVZoomClient.Instance)
            {
                SVZoomClient.Instance.SendChatMessageToFriend(e.PlayerId, FranchiseDataManager.notifFranchiseRequest);
            }

            FranchiseBlobLoadingManager.Instance.LoadBlob(e.PlayerId, /* useCache */ false);
        }
        else
        {
            FranchiseBlobLoadingManager.Instance.LoadBlob(e.PlayerId, /* useCache */ false);
        }
    }

    #endregion

    #region Logging

    public void LogDebug(string format, params object[] args)
    {
    }

    public void LogInfo(string format, params object[] args)
    {
    }

    public void LogWarning(string format, params object[] args)
    {
    }

    public void LogError(string format, params object[] args)
    {
        log.ErrorParams(format, args);
    }

    /// <summary>
    /// Adds the formatted message to output instead of writing it through the logger.
    /// </summary>
    public void LogError(ref string output, string format, params object[] args)
    {
        output = output + string.Format(format, args);
    }

    #endregion

    #region Members
    // Notif event keys
    private const string notifFranchiseUpdate = "franchiseupdate";
    /// <summary>
    /// Both keys are compared against the what argument in OnUpdateNotifReceived, and they are also
    /// what this class sends out.
    /// </summary>
    private const string notifFranchiseRequest = "franchiserequest";

    // Franchises owned by the current player.
    private SODictionary<FranchiseDataModel> playerFranchisesById;
    // Whether franchise hq has been initialized.
    private bool IsInitialized { get; set; }
    // Whether current player's user blob has been loaded.
    public bool DataReady { get; private set; }
    // Dirtyness to determine whether franchise needs uploading
    private bool IsDirty { get; set; }

   
    // All of the third party franchise.
    private SODictionary<FranchiseDataModel> friendFranchisesById;

    // All franchises loaded from global listing
    private SODictionary<FranchiseDataModel> loadedFranchisesById;
    
    // Franchise friends
    private List<string> franchiseFriends;

    // FranchiseRequestExecutor
    private FranchiseRequestExecutor executor;

    // Cache the franchiseIds List for each playerId
    private readonly Dictionary<string, List<string> > franchiseIdsForPlayerId =
        new Dictionary<string, List<string> >();
   
    // Cache franchise proto data
    public ProtoFranchiseLeague FranchiseLeague { get; private set; }
    
    /// <summary>
    /// Set by LogFranchisorStatsOnLoad while the own blob has not loaded, and cleared once the
    /// stats are raised.
    /// </summary>
    private bool _logStat;

    #endregion

    public void SetupSimulationData()
    {
    }

}
