/*
 * Models one festival delivery order: the item stack to deliver, its rewards, and the bookkeeping
 * for guild help requests. State is derived from the fields. Empty rewards or a recorded helper
 * mean Complete, a non-negative askIndex means Active, and anything else is Idle. RequestHelp
 * posts an ask on the festival owner's guild request, and IssueHelp answers one. The inflight flag
 * stops either from starting while a call is pending. OnDataReceived picks up a helper from the
 * sub-request at askIndex.
 */
using System;

using UnityEngine;

using DeserializeDictionary = System.Collections.Generic.Dictionary<string, object>;
using SerializeDictionary = System.Collections.Generic.Dictionary<string, object>;

using SubRequests = System.Collections.Generic.List<object>;

public class FestivalOrder
{
    public ProtoItemAmount stack;
    public ProtoItemAmount[] rewards = new ProtoItemAmount[0];

    /// <summary>
    /// -1 means no ask has been posted. Otherwise it is the order's index into the request's
    /// sub-requests.
    /// </summary>
    public int askIndex = -1;
    public string guildId = string.Empty;
    public string helperPlayerId = string.Empty;

    /// <summary>
    /// Set while a request or response is pending. Save writes -1 for askIndex in that case.
    /// </summary>
    private bool inflight = false;

    // Do not serialize
    public Festival festival;

    public Action DataReceived;

    public FestivalOrder(Festival festival) {
        this.festival = festival;
    }

    /// <summary>
    /// Copies only the stack, the rewards array (the same array instance) and askIndex. The helper,
    /// the guild id and the DataReceived handler start empty, and inflight starts false.
    /// </summary>
    public FestivalOrder Clone() {
        FestivalOrder clone = new FestivalOrder(festival);
        clone.stack = stack;
        clone.rewards = rewards;
        clone.askIndex = askIndex;
        return clone;
    }

    /// <summary>
    /// Complete takes precedence. For example, empty rewards with askIndex 3 still reports
    /// Complete.
    /// </summary>
    public FestivalOrderState State {
        get {
            if (rewards.Length <= 0 || !string.IsNullOrEmpty(this.helperPlayerId))
            {
                return FestivalOrderState.Complete;
            }
            if (askIndex >= 0) {
                return FestivalOrderState.Active;
            }
            return FestivalOrderState.Idle;
        }
    }

    /// <summary>
    /// Emptying the rewards is what makes State report Complete.
    /// </summary>
    public void Complete() {
        rewards = new ProtoItemAmount[0];
    }

    #region Helper Requests

    public static int RequestLimitAnyone {
        get { return (int)SVProtoDatabase.GetSetting("Festival_RequestLimit_Anyone"); }
    }

    public static int RequestLimitGuild {
        get { return (int)SVProtoDatabase.GetSetting("Festival_RequestLimit_Guild"); }
    }

    /// <summary>
    /// For example, settings of 3 for anyone and 2 for the guild give a total limit of 5.
    /// </summary>
    public static int RequestLimitAll {
        get { return FestivalOrder.RequestLimitAnyone + FestivalOrder.RequestLimitGuild; }
    }

    /// <summary>
    /// The sub-request count is checked against the limit only when the player is in a guild;
    /// without a guild, an existing request for the current festival run always allows another ask.
    /// </summary>
    public bool CanRequestHelp()
    {
        GuildRequestsManager.Request request = GuildRequestsManager.GetRequest(festival.PlayerId, GuildRequestsManager.RequestCategory.Festival);
        if (request == null)
        {
            // No festival request, can never do any requesting.
            return false;
        }

        // Is this request associated with the current build fo the festival?
        if (request.Payload.Timestamp != festival.StartMoment)
        {
            // no? new festival recycle available
            return true;
        }

        // Can we request any more help?
        if (GuildManager.CurrentGuild != null && request.Payload.SubRequests.Count >= RequestLimitAll)
        {
            return false;
        }

        // Can request at least once more.
        return true;
    }

    /// <summary>
    /// Each guard reports false synchronously. On success the server's index becomes askIndex, and
    /// an index at or past RequestLimitAnyone records the guild id. For example, with an anyone
    /// limit of 3, index 3 is a guild slot. The festival start moment is sent with the ask, which
    /// is the timestamp CanRequestHelp compares against.
    /// </summary>
    public void RequestHelp(Action<bool> callback)
    {
        if (this.festival == null)
        {
            if (callback != null) {
                callback(false);
            }
            return;
        }

        // Do not request if this order is not ready to be requested
        if (this.State != FestivalOrderState.Idle)
        {
            if (callback != null) {
                callback(false);
            }
            return;
        }

        if(inflight)
        {
            if (callback != null)
                callback(false);

            return;
        }

        // Do not request if someone has already helped.
        if (!string.IsNullOrEmpty(this.helperPlayerId))
        {
            if (callback != null)
                callback(false);

            return;
        }

        // Do not request if we cannot
        if (!this.CanRequestHelp())
        {
            if (callback != null)
                callback(false);

            return;
        }

        GuildRequestsManager.Request request = GuildRequestsManager.GetRequest(festival.PlayerId, GuildRequestsManager.RequestCategory.Festival);
        if (request == null) {
            if (callback != null) {
                callback(false);
            }
            return;
        }
        // The guild id is captured before the call, so the id stored later is the guild at the
        // time of asking.
        string gid = GuildManager.CurrentGuild == null ? string.Empty : GuildManager.CurrentGuild.Id;
        inflight = true;
        request.IssueSpam(stack.item, stack.amount, delegate(bool success, int index) {
            inflight = false;
            if (success) {
                askIndex = index;
                if (askIndex >= RequestLimitAnyone) {
                    guildId = gid;
                }
            }
            // The cloud sync runs after every response, whether or not it succeeded.
            SVUserBlobManager.CloudSyncNow();
            if (callback != null) {
                callback(success);
            }
        }, festival.StartMoment);
    }

    /// <summary>
    /// Answers the ask at this order's askIndex. On success the local player is recorded as the
    /// helper, which makes State report Complete for this copy.
    /// </summary>
    public void IssueHelp(Action<bool> callback)
    {
        if (this.State != FestivalOrderState.Active) {
            if (callback != null) {
                callback(false);
            }
            return;
        }

        if(inflight)
        {
            if (callback != null)
                callback(false);

            return;
        }

        GuildRequestsManager.Request request = GuildRequestsManager.GetRequest(festival.PlayerId, GuildRequestsManager.RequestCategory.Festival);
        if (request == null) {
            if (callback != null) {
                callback(false);
            }
            return;
        }
        inflight = true;
        request.IssueResponse(stack.amount, delegate (bool success) {
            inflight = false;
            if (success) {
                this.helperPlayerId = SVGameManager.PlayerIDString;
            }
            if (callback != null) {
                callback(success);
            }
        }, askIndex);
    }

    #endregion

    #region Serialization

    /// <summary>
    /// The short keys must match the ones read back in Load.
    /// </summary>
    public virtual BlobSaveDictionary Save()
    {
        BlobSaveDictionary save = new BlobSaveDictionary();
        save.Add("i", ProtoItemAmount.Serialize(stack));
        save.Add("r", InventoryHelper.SaveItemList(rewards));
        save.Add("a", inflight ? -1 : askIndex);      // Default to -1 Don't save spam if a request is pending
        save.Add("h", helperPlayerId);
        save.Add("g", guildId);
        return save;
    }

    /// <summary>
    /// A missing "i" leaves stack null. A missing "r" gives empty rewards, so the loaded order
    /// reports Complete. A missing "a" loads as -1, meaning no ask.
    /// </summary>
    public virtual void Load(DeserializeDictionary membersAndValues)
    {
        object value;
        if (membersAndValues.TryGetValue("i", out value)) {
            stack = ProtoItemAmount.Deserialize(value as string);
        }
        else {
            stack = null;
        }

        if (membersAndValues.TryGetValue("r", out value)) {
            rewards = InventoryHelper.LoadItemList(value as System.Collections.Generic.List<object>);
        }
        else {
            rewards = new ProtoItemAmount[0];
        }

        askIndex = System.Collections.Generic.WellezoUtil.GetOrDefaultInt32(membersAndValues, "a", -1);
        helperPlayerId = System.Collections.Generic.WellezoUtil.GetOrDefaultString(membersAndValues, "h", string.Empty);
        guildId = System.Collections.Generic.WellezoUtil.GetOrDefaultString(membersAndValues, "g", string.Empty);
    }

    #endregion

    /// <summary>
    /// An askIndex that is unset or out of range for the sub-request list is ignored. A helper is
    /// recorded only once. Help is tracked as a stat only when the request belongs to the local
    /// player. DataReceived is raised whenever the index is valid, even if nothing changed.
    /// </summary>
    public void OnDataReceived(GuildRequestsManager.Request request)
    {
        if (askIndex < 0 || askIndex >= request.Payload.SubRequests.Count) {
            return;
        }

        GuildRequestsManager.SubPayload sub = new GuildRequestsManager.SubPayload(request.Payload.SubRequests[askIndex]);

        // We've not been helped yet and there is a helper in our sub request.
        if (string.IsNullOrEmpty(this.helperPlayerId) && !string.IsNullOrEmpty(sub.PlayerId))
        {
            this.helperPlayerId = sub.PlayerId;
            if (request.playerId == SVGameManager.PlayerIDString) {
                StatManager.Instance.TrackCount("game_action", "receives_help", "festival", (string)null, stack.item, stack.amount.ToString(), 1);
            }
        }

        if (DataReceived != null) {
            DataReceived();
        }
    }
}
