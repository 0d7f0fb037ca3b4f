/*
 * Tracks guild resource requests, one per category for the local player and for each player the
 * GetInterestingPlayers hook reports, and rebuilds each one by reading that player's append blob
 * and replaying its semicolon-separated entries. On a throttled schedule, the component's Update
 * rebuilds the map of RequestStream objects and updates every Request. Each Request schedules its
 * read on the shared BlobRequester, which batches pending reads per blob name into one
 * multi-player fetch and passes each result back to its callback. The Issue methods append an
 * entry to a blob, mirror it in local fields and post a guild chat message. Incoming guild chat
 * messages mark the matching Request for a re-read. The static GetRequest overloads dereference
 * Instance, so they need a live component.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Wellezo.Dravalin;
using Wellezo.Dravalin.ZLocalization;
using BlobData = System.Collections.Generic.Dictionary<string, object>;

public sealed class GuildRequestsManager : MonoBehaviour
{
    public delegate void RequestReceivedHandler(GuildRequestsManager.Request request);
    public delegate void ResponseReceivedHandler(GuildRequestsManager.Request request, int amount, string senderId);
    public delegate void GuildRequestHandler(string resourceId);

    /// <summary>
    /// Assigned in the constructor only when the runtime type is exactly this class, and cleared in
    /// OnDestroy.
    /// </summary>
    public static GuildRequestsManager Instance;
    /// <summary>
    /// Receives an adder callback; every player id passed to that adder joins the tracked set
    /// unless SocialManager reports the player as blocked.
    /// </summary>
    public static Action<Action<string>> GetInterestingPlayers;
    /// <summary>
    /// Unix seconds before which UpdateInternal is skipped; writing 0 forces it on the next frame,
    /// because the current time is always at least 0.
    /// </summary>
    private long nextUpdate;
    /// <summary>
    /// When true, the next UpdateInternal replaces every stream with fresh Requests, dropping all
    /// parsed state, and skips the connection check.
    /// </summary>
    private bool _recreateRequests;
    /// <summary>
    /// Makes every parsed donor line raise the toaster and ResponseReceived, even during a full
    /// replay of a blob.
    /// </summary>
    public static bool debugTheToaster;
    public static bool debugTheToasterInFlight;
    /// <summary>
    /// Shared by every Request; Request.Update reaches it through Instance.
    /// </summary>
    private GuildRequestsManager.BlobRequester requester = new GuildRequestsManager.BlobRequester();
    /// <summary>
    /// Keyed by player id and replaced wholesale on each UpdateInternal, so a player who leaves the
    /// tracked set loses their stream.
    /// </summary>
    private Dictionary<string, GuildRequestsManager.RequestStream> allRequestStreams = new Dictionary<string, GuildRequestsManager.RequestStream>();
    /// <summary>
    /// Starts at -1, so the first connected pass always sees a change and recreates all streams.
    /// </summary>
    private int _lastConnectionCount = -1;

    /// <summary>
    /// Raised after a blob was parsed in full, not when only an appended tail was parsed.
    /// </summary>
    public static event GuildRequestsManager.RequestReceivedHandler RequestReceived;
    /// <summary>
    /// Raised after every non-empty blob parse, whether full or appended.
    /// </summary>
    public static event GuildRequestsManager.RequestReceivedHandler DataReceived;
    /// <summary>
    /// Raised once per donor line, with the amount and sender id, but only for appended tails
    /// unless debugTheToaster is set.
    /// </summary>
    public static event GuildRequestsManager.ResponseReceivedHandler ResponseReceived;
    /// <summary>
    /// Raised after a successful IssueRequest with its resource id, and with an empty string after
    /// IssueSpam.
    /// </summary>
    public static event GuildRequestsManager.GuildRequestHandler OnGuildRequestSent;

    public GuildRequestsManager()
    {
        if (this.GetType() == typeof(GuildRequestsManager))
        {
            Instance = this;
        }
    }

    private static void RaiseRequestReceived(GuildRequestsManager.Request request)
    {
        if (RequestReceived != null)
        {
            RequestReceived(request);
        }
    }

    private static void RaiseDataReceived(GuildRequestsManager.Request request)
    {
        if (DataReceived != null)
        {
            DataReceived(request);
        }
    }

    private static void RaiseResponseReceived(GuildRequestsManager.Request request, int amount, string senderId)
    {
        if (ResponseReceived != null)
        {
            ResponseReceived(request, amount, senderId);
        }
    }

    private static void RaiseOnGuildRequestSent(string resourceId)
    {
        if (OnGuildRequestSent != null)
        {
            OnGuildRequestSent(resourceId);
        }
    }

    /// <summary>
    /// The setting key is "GuildRequestInterval" followed by the enum name, e.g.
    /// "GuildRequestIntervalFestival", and the stored value is cast to int seconds.
    /// </summary>
    public static int GetRequestIntervalSeconds(GuildRequestsManager.RequestCategory category)
    {
        return (int)SVProtoDatabase.GetSetting("GuildRequestInterval" + category);
    }

    /// <summary>
    /// Skips requests that have never had a successful blob read, so early in a session the list
    /// may be shorter than streams × categories.
    /// </summary>
    public List<GuildRequestsManager.Request> GetAllRequests()
    {
        List<GuildRequestsManager.Request> result = new List<GuildRequestsManager.Request>(0);
        foreach (GuildRequestsManager.RequestStream stream in this.allRequestStreams.Values)
        {
            foreach (GuildRequestsManager.Request request in stream.requests.Values)
            {
                if (request.Initialized)
                {
                    result.Add(request);
                }
            }
        }
        return result;
    }

    private GuildRequestsManager.RequestStream FindRequestStream(string playerId)
    {
        GuildRequestsManager.RequestStream stream;
        this.allRequestStreams.TryGetValue(playerId, out stream);
        return stream;
    }

    /// <summary>
    /// Requests are keyed by the category's name string, the same key RequestStream uses when it
    /// fills its dictionary.
    /// </summary>
    private static GuildRequestsManager.Request FindRequest(GuildRequestsManager.RequestStream stream, GuildRequestsManager.RequestCategory category)
    {
        if (stream == null)
        {
            return null;
        }
        GuildRequestsManager.Request request;
        stream.requests.TryGetValue(category.ToString(), out request);
        return request;
    }

    private GuildRequestsManager.Request FindRequest(string playerId, GuildRequestsManager.RequestCategory category)
    {
        return FindRequest(this.FindRequestStream(playerId), category);
    }

    public static GuildRequestsManager.Request GetRequest(GuildRequestsManager.RequestCategory category)
    {
        string playerId = SVGameManager.PlayerIDString;
        return GetRequest(playerId, category);
    }

    /// <summary>
    /// When nothing is tracked for the player, this returns a new detached Request that no stream
    /// holds, so it is never updated and never becomes Initialized.
    /// </summary>
    public static GuildRequestsManager.Request GetRequest(string playerId, GuildRequestsManager.RequestCategory category)
    {
        return Instance.FindRequest(playerId, category) ?? new GuildRequestsManager.Request(playerId, category);
    }

    /// <summary>
    /// Returns the tracked request only when the chat meta still describes it: the owner comes from
    /// "toId", and the category, timestamp, resource and amount come from "payload". Any mismatch
    /// returns null; for example, if the owner posted a new request after this message, the
    /// timestamps differ and the old message no longer resolves. A detached fallback has timestamp
    /// 0, a null resource and amount 0.
    /// </summary>
    public static GuildRequestsManager.Request GetRequest(Dictionary<string, object> meta)
    {
        if (meta == null)
        {
            return null;
        }
        string toId = WellezoUtil.GetOrDefaultString(meta, "toId", null);
        GuildRequestsManager.Payload payload = new GuildRequestsManager.Payload(WellezoUtil.GetDictionary(meta, "payload"));
        GuildRequestsManager.RequestCategory category;
        if (!payload.GetCategory(out category))
        {
            return null;
        }
        GuildRequestsManager.Request request = Instance.FindRequest(toId, category) ?? new GuildRequestsManager.Request(toId, category);
        if (request.Payload.Timestamp != payload.Timestamp)
        {
            return null;
        }
        if (request.Payload.ResourceId != payload.ResourceId)
        {
            return null;
        }
        if (request.Payload.Amount != payload.Amount)
        {
            return null;
        }
        return request;
    }

    /// <summary>
    /// These subscriptions are removed in OnDestroy; each handler only forces an earlier update or
    /// marks a request dirty.
    /// </summary>
    private void Start()
    {
        SVConversationInfo.OnConversationMessageReceived += this.OnConversationMessageReceived;
        SocialManager.OnBlockPlayer += this.OnBlockPlayer;
        GuildManager.CurrentGuildChanged += this.OnGuildChanged;
    }

    private void OnDestroy()
    {
        SVConversationInfo.OnConversationMessageReceived -= this.OnConversationMessageReceived;
        SocialManager.OnBlockPlayer -= this.OnBlockPlayer;
        GuildManager.CurrentGuildChanged -= this.OnGuildChanged;
        Instance = null;
    }

    /// <summary>
    /// On resume, this refreshes guild members and forces a full rebuild on the next frame, because
    /// blob state may have changed while paused.
    /// </summary>
    private void OnApplicationPause(bool isPausing)
    {
        if (!isPausing)
        {
            if (GuildManager.CurrentGuild != null)
            {
                GuildManager.CurrentGuild.RefreshMembers(null);
            }
            this._recreateRequests = true;
            this.nextUpdate = 0L;
        }
    }

    public void UpdateNow()
    {
        this.nextUpdate = 0L;
    }

    private void OnBlockPlayer(string playerId, bool blocked)
    {
        this.nextUpdate = 0L;
    }

    private void OnGuildChanged()
    {
        this.nextUpdate = 0L;
    }

    /// <summary>
    /// Any message in the guild chat conversation forces an update pass. Only request, receipt,
    /// response and rush messages with a valid "cat" for a tracked owner also mark that Request
    /// dirty, so its next Update re-reads the blob.
    /// </summary>
    private void OnConversationMessageReceived(SVConversationMessage msg)
    {
        if (GuildChatManager.ChatConversation == null)
        {
            return;
        }
        SVConversationInfo conversation = GuildChatManager.ChatConversation;
        if (msg.ConversationID != conversation.Id)
        {
            return;
        }
        this.nextUpdate = 0L;
        GuildChatMessage chatMessage = new GuildChatMessage(msg);
        if (chatMessage.Type != "request" && chatMessage.Type != "receipt" && chatMessage.Type != "response" && chatMessage.Type != "rush")
        {
            return;
        }
        GuildRequestsManager.Payload payload = new GuildRequestsManager.Payload(chatMessage.Payload);
        GuildRequestsManager.RequestCategory category;
        if (!payload.GetCategory(out category))
        {
            return;
        }
        GuildRequestsManager.Request request = this.FindRequest(chatMessage.ToPlayerId, category);
        if (request == null)
        {
            return;
        }
        request.Refresh();
    }

    /// <summary>
    /// The local player is always included; the hook can only add ids, and blocked players are
    /// filtered out as they arrive.
    /// </summary>
    private HashSet<string> UpdateInterestingPlayers()
    {
        HashSet<string> interestingPlayers = new HashSet<string>();
        interestingPlayers.Add(SVGameManager.PlayerIDString);
        if (GetInterestingPlayers != null)
        {
            GetInterestingPlayers((string playerId) =>
            {
                if (!SocialManager.Instance.IsBlocked(playerId))
                {
                    interestingPlayers.Add(playerId);
                }
            });
        }
        return interestingPlayers;
    }

    /// <summary>
    /// The batch requester is pumped every frame, while the stream rebuild only runs once
    /// nextUpdate has passed.
    /// </summary>
    private void Update()
    {
        long now = SVTime.CurrentUnix();
        if (now >= this.nextUpdate)
        {
            this.UpdateInternal();
        }
        this.requester.Update();
    }

    /// <summary>
    /// Reschedules first, using the "RefreshGuildRequestsUpdateSeconds" setting (default 3), so an
    /// early return still waits a full interval. Unless a rebuild is already pending, it does
    /// nothing while disconnected. A new ConnectionCount, for example a change from 1 to 2 after a
    /// reconnect, forces every stream to be recreated.
    /// </summary>
    private void UpdateInternal()
    {
        long now = SVTime.CurrentUnix();
        int refreshSeconds = SVZRuntime.GetOrDefault("RefreshGuildRequestsUpdateSeconds", 3);
        this.nextUpdate = now + refreshSeconds;
        if (!this._recreateRequests)
        {
            if (SVZoomClient.Instance == null || SVZoomClient.Instance.State != SVZoomClient.ConnectionState.Connected)
            {
                return;
            }
            if (this._lastConnectionCount != SVZoomClient.Instance.ConnectionCount)
            {
                this._recreateRequests = true;
                this._lastConnectionCount = SVZoomClient.Instance.ConnectionCount;
            }
        }
        HashSet<string> players = this.UpdateInterestingPlayers();
        Dictionary<string, GuildRequestsManager.RequestStream> streams = new Dictionary<string, GuildRequestsManager.RequestStream>();
        if (players != null)
        {
            foreach (string player in players)
            {
                // Existing streams are kept, so their cache and counters survive; new streams
                // start with dirty Requests, which triggers their first blob read.
                GuildRequestsManager.RequestStream stream = this.FindRequestStream(player);
                if (stream == null || this._recreateRequests)
                {
                    stream = new GuildRequestsManager.RequestStream(player);
                }
                stream.Update();
                streams[player] = stream;
            }
        }
        // Cleared only after every stream has been rebuilt under the flag.
        this._recreateRequests = false;
        this.allRequestStreams = streams;
    }

    /// <summary>
    /// Collects pending blob reads grouped by blob name, then by player id, each with one waiting
    /// callback.
    /// </summary>
    private class BlobRequester
    {
        private long nextFetch;
        private Dictionary<string, Dictionary<string, Action<string>>> requests = new Dictionary<string, Dictionary<string, Action<string>>>();

        public BlobRequester()
        {
        }

        /// <summary>
        /// A null callback is ignored. A second read for the same blob and player answers the
        /// newcomer at once with null, which Request.Update treats as a failed read. The first
        /// callback stays pending.
        /// </summary>
        public void Schedule(string playerId, string blob, Action<string> callback)
        {
            if (callback == null)
            {
                return;
            }
            Dictionary<string, Action<string>> callbacks = null;
            if (!this.requests.TryGetValue(blob, out callbacks))
            {
                callbacks = new Dictionary<string, Action<string>>();
                this.requests[blob] = callbacks;
            }
            if (callbacks.ContainsKey(playerId))
            {
                callback(null);
                return;
            }
            callbacks[playerId] = callback;
        }

        /// <summary>
        /// Runs at most once every "RefreshGuildRequestsAppendSeconds" (default 3) seconds, and
        /// only when work is pending. It issues one fetch per blob name covering all queued
        /// players. The queue is cleared immediately after, so reads scheduled while fetches are
        /// outstanding form the next batch.
        /// </summary>
        public void Update()
        {
            if (this.requests.Count <= 0)
            {
                return;
            }
            long now = SVTime.CurrentUnix();
            if (now < this.nextFetch)
            {
                return;
            }
            int appendSeconds = SVZRuntime.GetOrDefault("RefreshGuildRequestsAppendSeconds", 3);
            this.nextFetch = now + appendSeconds;
            foreach (KeyValuePair<string, Dictionary<string, Action<string>>> entry in this.requests)
            {
                string blob = entry.Key;
                Dictionary<string, Action<string>> callbacksByPlayerId = entry.Value;
                // Takes a snapshot of the ids to iterate; the per-blob callback dictionary itself
                // is kept alive by the closure after the queue is cleared.
                List<string> pids = new List<string>(callbacksByPlayerId.Keys);
                // Maps each player's entry to one callback result: null for any missing or
                // malformed part, so the caller retries; an empty string when status_code's
                // invariant text is "0.0"; otherwise the blob text.
                Action<Dictionary<string, object>> complete = (Dictionary<string, object> orderedBlobData) =>
                {
                    foreach (string pid in pids)
                    {
                        Action<string> callback;
                        if (!callbacksByPlayerId.TryGetValue(pid, out callback))
                        {
                            continue;
                        }
                        if (callback == null)
                        {
                            continue;
                        }
                        if (orderedBlobData == null)
                        {
                            callback(null);
                        }
                        else if (!orderedBlobData.ContainsKey(pid))
                        {
                            callback(null);
                        }
                        else
                        {
                            Dictionary<string, object> response = orderedBlobData[pid] as Dictionary<string, object>;
                            if (response == null)
                            {
                                callback(null);
                            }
                            else if (WellezoConvert.ToStringInvariant(response["status_code"]) == "0.0")
                            {
                                callback(string.Empty);
                            }
                            else
                            {
                                Dictionary<string, object> data = response["data"] as Dictionary<string, object>;
                                if (data == null)
                                {
                                    callback(null);
                                }
                                else if (!data.ContainsKey("blob"))
                                {
                                    callback(null);
                                }
                                else
                                {
                                    string blobText = data["blob"] as string;
                                    if (blobText == null)
                                    {
                                        callback(null);
                                    }
                                    else
                                    {
                                        callback(blobText);
                                    }
                                }
                            }
                        }
                    }
                };
                // A successful response holds a dictionary keyed by blob name, whose value is
                // keyed by player id.
                MobileStorageManager.Instance.GetMultipleIdAppendBlobs(blob, pids, false, new MobileStorageOpSuccessHandler((List<string> targetZids, Dictionary<string, object> orderedBlobDataResponse) =>
                {
                    if (this == null)
                    {
                        return;
                    }
                    // A response without this blob name fails every queued player.
                    if (!orderedBlobDataResponse.ContainsKey(blob))
                    {
                        Debug.LogError("No entry for Blob type");
                        complete(null);
                        return;
                    }
                    Dictionary<string, object> blobDataForType = (Dictionary<string, object>)orderedBlobDataResponse[blob];
                    complete(blobDataForType);
                }), new MobileStorageOpErrorHandler((string statusCode, string statusDetail) =>
                {
                    complete(null);
                }));
            }
            this.requests.Clear();
        }
    }

    /// <summary>
    /// Wraps a dictionary without copying it, so setters write straight into the dictionary given,
    /// for example Request.meta.
    /// </summary>
    public class Payload
    {
        private Dictionary<string, object> payload;

        public Payload(Dictionary<string, object> payload)
        {
            this.payload = payload;
        }

        /// <summary>
        /// Built from category, timestamp, resource and amount. For example, Basic, 1700, "gem" and
        /// 5 give "Basic_1700_gem_5", and an unparsable category gives the prefix "Unknown".
        /// </summary>
        public string Id
        {
            get
            {
                GuildRequestsManager.RequestCategory category;
                if (!this.GetCategory(out category))
                {
                    return "Unknown_" + this.Timestamp + "_" + this.ResourceId + "_" + this.Amount;
                }
                return category + "_" + this.Timestamp + "_" + this.ResourceId + "_" + this.Amount;
            }
        }

        public GuildRequestsManager.RequestCategory Category
        {
            set
            {
                this.payload["cat"] = value.ToString();
            }
        }

        /// <summary>
        /// Reads "cat", or "Unknown" when absent, and accepts only an exact enum name match; for
        /// example, "Festival" parses and "festival" does not. On failure, it outputs Basic and
        /// returns false.
        /// </summary>
        public bool GetCategory(out GuildRequestsManager.RequestCategory cat)
        {
            Type categoryType = typeof(GuildRequestsManager.RequestCategory);
            string categoryName = WellezoUtil.GetOrDefaultString(this.payload, "cat", "Unknown");
            if (!Enum.IsDefined(categoryType, categoryName))
            {
                cat = GuildRequestsManager.RequestCategory.Basic;
                return false;
            }
            cat = (GuildRequestsManager.RequestCategory)Enum.Parse(categoryType, categoryName);
            return true;
        }

        public long Timestamp
        {
            get
            {
                return WellezoUtil.GetOrDefaultInt64(this.payload, "timestamp", 0L);
            }
            set
            {
                this.payload["timestamp"] = value;
            }
        }

        public string ResourceId
        {
            get
            {
                return WellezoUtil.GetOrDefaultString(this.payload, "resourceId", null);
            }
            set
            {
                this.payload["resourceId"] = value;
            }
        }

        public int Amount
        {
            get
            {
                return WellezoUtil.GetOrDefaultInt32(this.payload, "amount", 0);
            }
            set
            {
                this.payload["amount"] = value;
            }
        }

        public int Filled
        {
            get
            {
                return WellezoUtil.GetOrDefaultInt32(this.payload, "filled", 0);
            }
            set
            {
                this.payload["filled"] = value;
            }
        }

        /// <summary>
        /// The getter returns an empty list when "pids" is missing, so callers add to the list and
        /// then assign it back to store the change.
        /// </summary>
        public List<string> PlayerIds
        {
            get
            {
                return WellezoUtil.GetList<string>(this.payload, "pids") ?? new List<string>(0);
            }
            set
            {
                this.payload["pids"] = value;
            }
        }

        /// <summary>
        /// Entries are the raw dictionaries that SubPayload wraps; a sub-request's position in this
        /// list is the index donors send.
        /// </summary>
        public List<Dictionary<string, object>> SubRequests
        {
            get
            {
                return WellezoUtil.GetList<Dictionary<string, object>>(this.payload, "subs") ?? new List<Dictionary<string, object>>(0);
            }
            set
            {
                this.payload["subs"] = value;
            }
        }

        /// <summary>
        /// For example, Amount 10 and Filled 12 give 0, not -2.
        /// </summary>
        public int GetDonatableAmount()
        {
            return Mathf.Max(0, this.Amount - this.Filled);
        }
    }

    /// <summary>
    /// State for one player's request in one category, rebuilt by replaying that player's blob and
    /// updated locally after each write.
    /// </summary>
    public class Request
    {
        /// <summary>
        /// Blob entry tags; a line whose first field matches none of them is read as a donation,
        /// with the donor's id in that first field.
        /// </summary>
        private const string REQUEST = "REQUEST";
        private const string COLLECT = "COLLECT";
        private const string RUSH = "RUSH";
        private const string SPAM = "SPAM";
        public string playerId;
        public GuildRequestsManager.RequestCategory category;
        public string guildId;
        /// <summary>
        /// How much of the filled amount the owner has already taken out.
        /// </summary>
        public int collected;
        /// <summary>
        /// Seconds subtracted from the next allowed request time.
        /// </summary>
        public int rushed;
        /// <summary>
        /// Set when a re-read is wanted and consumed by Update.
        /// </summary>
        private bool dirty;
        /// <summary>
        /// Blocks a second read while one is outstanding.
        /// </summary>
        private bool gettingBlob;
        /// <summary>
        /// Counts pending blob writes; while it is above zero, CanRequest, CanRush and IssueSpam
        /// refuse.
        /// </summary>
        private int inflight;
        /// <summary>
        /// The full blob text from the last read, used to find a newly appended tail. Local writes
        /// reset it to null, so the next read is parsed in full.
        /// </summary>
        private string cache;
        /// <summary>
        /// Backing data for Payload. It is sent as the chat payload and replaced when a new REQUEST
        /// is parsed or issued.
        /// </summary>
        public Dictionary<string, object> meta = new Dictionary<string, object>();

        /// <summary>
        /// Starts dirty so the first Update fetches the blob.
        /// </summary>
        public Request(string playerId, GuildRequestsManager.RequestCategory category)
        {
            this.playerId = playerId;
            this.category = category;
            this.Payload.Category = category;
            this.dirty = true;
        }

        /// <summary>
        /// Creates a new wrapper over the current meta on every access, so a wrapper kept across a
        /// meta replacement still edits the old dictionary.
        /// </summary>
        public GuildRequestsManager.Payload Payload
        {
            get
            {
                return new GuildRequestsManager.Payload(this.meta);
            }
        }

        /// <summary>
        /// For example, Festival uses the blob "requestsFestival".
        /// </summary>
        private static string GetBlobName(GuildRequestsManager.RequestCategory category)
        {
            return "requests" + category.ToString();
        }

        /// <summary>
        /// Appends "COLLECT:amount;" to the owner's blob. On success it takes at most what is
        /// collectible; for example, Amount 10, Filled 7, collected 3 and a request of 5 give
        /// min(5, 7-3) = 4, so collected becomes 7. A receipt message is sent once collected
        /// reaches Amount. On failure the callback receives 0.
        /// </summary>
        public void IssueCollect(int amount, Action<int> callback)
        {
            string entry = "COLLECT:" + amount + ";";
            MobileStorageManager.Instance.SaveAppendBlob(GuildRequestsManager.Request.GetBlobName(this.category), entry, this.playerId, new MobileStorageOpSuccessHandler((List<string> targetZids, Dictionary<string, object> blobData) =>
            {
                int collectedNow = Mathf.Min(amount, Mathf.Min(this.Payload.Amount, this.Payload.Filled) - this.collected);
                this.collected += collectedNow;
                this.cache = null;
                if (this.Payload.ResourceId == InventoryHelper.GOODS_ITEM_NAME)
                {
                    GuildManager.TrackReceived(null, collectedNow);
                }
                if (this.collected >= this.Payload.Amount)
                {
                    GuildChatMessage receipt = new GuildChatMessage("receipt");
                    this.SendChatMessage(receipt, (bool success) => { });
                }
                if (callback != null)
                {
                    callback(collectedNow);
                }
            }), new MobileStorageOpErrorHandler((string statusCode, string statusDetail) =>
            {
                if (callback != null)
                {
                    callback(0);
                }
            }));
        }

        /// <summary>
        /// The blob is deleted first and the REQUEST entry is written whether or not the delete
        /// succeeded, so the new entry starts the blob. The entry has the five fields REQUEST,
        /// resource, amount, guild id ("0" outside a guild) and timestamp, which Update's parser
        /// expects. inflight is raised before the delete and lowered only when the final write
        /// finishes.
        /// </summary>
        public void IssueRequest(string resourceId, int amount, Action<bool> callback, long? specificTime = null)
        {
            if (!this.CanRequest() || amount <= 0)
            {
                if (callback != null)
                {
                    callback(false);
                }
                return;
            }
            string playerId = SVGameManager.PlayerIDString;
            this.inflight++;
            Action complete = () =>
            {
                // The timestamp is taken after the delete returns, unless the caller fixed it with
                // specificTime.
                long timestamp = !specificTime.HasValue ? SVTime.CurrentUnix() : specificTime.Value;
                string gid = GuildManager.CurrentGuild == null ? "0" : GuildManager.CurrentGuild.Id;
                string entry = "REQUEST:" + resourceId + ":" + amount + ":" + gid + ":" + timestamp + ";";
                MobileStorageManager.Instance.SaveAppendBlob(GuildRequestsManager.Request.GetBlobName(this.category), entry, playerId, new MobileStorageOpSuccessHandler((List<string> targetZids, Dictionary<string, object> blobData) =>
                {
                    this.inflight--;
                    this.guildId = gid;
                    // Resets local state to exactly what parsing the new entry would give, so the
                    // chat payload sent next matches the blob.
                    this.meta = new Dictionary<string, object>();
                    this.Payload.Category = this.category;
                    this.Payload.ResourceId = resourceId;
                    this.Payload.Amount = amount;
                    this.Payload.Timestamp = timestamp;
                    this.collected = 0;
                    this.rushed = 0;
                    this.cache = null;
                    GuildChatMessage chatMessage = new GuildChatMessage("request");
                    this.SendChatMessage(chatMessage, null);
                    GuildRequestsManager.RaiseOnGuildRequestSent(resourceId);
                    if (callback != null)
                    {
                        callback(true);
                    }
                }), new MobileStorageOpErrorHandler((string statusCode, string statusDetail) =>
                {
                    this.inflight--;
                    if (callback != null)
                    {
                        callback(false);
                    }
                }));
            };
            Action clearBlob = () =>
            {
                MobileStorageManager.Instance.DeleteAppendBlob(GuildRequestsManager.Request.GetBlobName(this.category), playerId, new MobileStorageOpSuccessHandler((List<string> targetZids, Dictionary<string, object> blobData) =>
                {
                    complete();
                }), new MobileStorageOpErrorHandler((string statusCode, string statusDetail) =>
                {
                    complete();
                }));
            };
            clearBlob();
        }

        /// <summary>
        /// Appends "donorId:amount;", or "donorId:amount:index;" for a sub-request; an index past
        /// the end fails before any write. On success the donation is mirrored locally the same way
        /// parsing does it. The owner is then notified by chat and by a private message, and goods
        /// donations are also tracked and pushed to the owner once their friend data is loaded.
        /// </summary>
        public void IssueResponse(int amount, Action<bool> callback, int spamIndex = -1)
        {
            string resourceId = this.Payload.ResourceId;
            string entry = SVGameManager.PlayerIDString + ":" + amount + ";";
            if (spamIndex >= 0)
            {
                if (spamIndex >= this.Payload.SubRequests.Count)
                {
                    if (callback != null)
                    {
                        callback(false);
                    }
                    return;
                }
                resourceId = new GuildRequestsManager.SubPayload(this.Payload.SubRequests[spamIndex]).ResourceId;
                entry = SVGameManager.PlayerIDString + ":" + amount + ":" + spamIndex + ";";
            }
            MobileStorageManager.Instance.SaveAppendBlob(GuildRequestsManager.Request.GetBlobName(this.category), entry, this.playerId, new MobileStorageOpSuccessHandler((List<string> targetZids, Dictionary<string, object> blobData) =>
            {
                // For a sub-request, only the donor id is recorded; neither Filled nor the player
                // list changes.
                if (spamIndex >= 0)
                {
                    GuildRequestsManager.SubPayload subPayload = new GuildRequestsManager.SubPayload(this.Payload.SubRequests[spamIndex]);
                    subPayload.PlayerId = SVGameManager.PlayerIDString;
                }
                else
                {
                    List<string> playerIds = this.Payload.PlayerIds;
                    playerIds.Add(SVGameManager.PlayerIDString);
                    this.Payload.PlayerIds = playerIds;
                    this.Payload.Filled += amount;
                }
                this.cache = null;
                GuildChatMessage chatMessage = new GuildChatMessage("response");
                this.SendChatMessage(chatMessage, null);
                this.SendPrivateMessage();
                if (resourceId == InventoryHelper.GOODS_ITEM_NAME)
                {
                    GuildManager.TrackDonated(null, amount);
                }
                List<string> missingPlayers = new List<string>(0);
                if (SocialManager.Instance.GetFriendByPID(this.playerId) == null)
                {
                    missingPlayers.Add(this.playerId);
                }
                SocialManager.Instance.GetGameDataForFriends(missingPlayers, () =>
                {
                    Friend friend = SocialManager.Instance.GetFriendByPID(this.playerId);
                    if (friend != null)
                    {
                        Dictionary<string, object> notificationParams = new Dictionary<string, object>();
                        notificationParams["playerName"] = PushNotificationManager.Instance.GetPlayerOrCityName();
                        PushNotificationManager pushManager = PushNotificationManager.Instance;
                        if (pushManager != null && resourceId == InventoryHelper.GOODS_ITEM_NAME)
                        {
                            pushManager.PushNotification(friend, 508691, "Notifications", "guild_donation_notif", notificationParams, "activesocial_teamdonation", string.Empty);
                        }
                    }
                });
                if (callback != null)
                {
                    callback(true);
                }
            }), new MobileStorageOpErrorHandler((string statusCode, string statusDetail) =>
            {
                if (callback != null)
                {
                    callback(false);
                }
            }));
        }

        /// <summary>
        /// Appends "RUSH;" or "RUSH:seconds;". Without seconds, rushed grows by the remaining wait,
        /// which moves the next request time to now. For example, timestamp 1000, interval 3600 and
        /// time 2000 give a next time of 4600; rushed grows by 2600, so the next time becomes 2000.
        /// </summary>
        public void IssueRush(int seconds = 0, Action<bool> callback = null)
        {
            if (!this.CanRush())
            {
                if (callback != null)
                {
                    callback(false);
                }
                return;
            }
            this.inflight++;
            string entry = RUSH;
            if (seconds > 0)
            {
                entry = entry + ":" + seconds;
            }
            entry = entry + ";";
            MobileStorageManager.Instance.SaveAppendBlob(GuildRequestsManager.Request.GetBlobName(this.category), entry, this.playerId, new MobileStorageOpSuccessHandler((List<string> targetZids, Dictionary<string, object> blobData) =>
            {
                this.inflight--;
                if (seconds > 0)
                {
                    this.rushed += seconds;
                }
                else
                {
                    this.rushed += (int)(this.GetNextRequestTimestamp() - SVTime.CurrentUnix());
                }
                this.cache = null;
                GuildChatMessage chatMessage = new GuildChatMessage("rush");
                this.SendChatMessage(chatMessage, null);
                if (callback != null)
                {
                    callback(true);
                }
            }), new MobileStorageOpErrorHandler((string statusCode, string statusDetail) =>
            {
                this.inflight--;
                if (callback != null)
                {
                    callback(false);
                }
            }));
        }

        /// <summary>
        /// Adds a sub-request to the local player's current request, first issuing a base request
        /// with an empty resource and amount 1 when there is none at that timestamp. The callback
        /// receives the new sub-request's index, which donors pass to IssueResponse, or -1 on
        /// failure.
        /// </summary>
        public void IssueSpam(string resourceId, int amount, Action<bool, int> callback, long? specificTime = null)
        {
            if (this.inflight > 0 || amount <= 0)
            {
                if (callback != null)
                {
                    callback(false, -1);
                }
                return;
            }
            string playerId = SVGameManager.PlayerIDString;
            Action spam = () =>
            {
                // inflight is raised only once the write actually starts, after any base request
                // has finished.
                this.inflight++;
                string entry = "SPAM:" + resourceId + ":" + amount + ";";
                MobileStorageManager.Instance.SaveAppendBlob(GuildRequestsManager.Request.GetBlobName(this.category), entry, playerId, new MobileStorageOpSuccessHandler((List<string> targetZids, Dictionary<string, object> blobData) =>
                {
                    this.inflight--;
                    Dictionary<string, object> subData = new Dictionary<string, object>();
                    List<Dictionary<string, object>> subRequests = this.Payload.SubRequests;
                    subRequests.Add(subData);
                    this.Payload.SubRequests = subRequests;
                    GuildRequestsManager.SubPayload subPayload = new GuildRequestsManager.SubPayload(subData);
                    subPayload.ResourceId = resourceId;
                    subPayload.Amount = amount;
                    this.cache = null;
                    GuildChatMessage chatMessage = new GuildChatMessage("request");
                    this.SendChatMessage(chatMessage, null);
                    GuildRequestsManager.RaiseOnGuildRequestSent(string.Empty);
                    if (callback != null)
                    {
                        callback(true, this.Payload.SubRequests.Count - 1);
                    }
                }), new MobileStorageOpErrorHandler((string statusCode, string statusDetail) =>
                {
                    this.inflight--;
                    if (callback != null)
                    {
                        callback(false, -1);
                    }
                }));
            };
            // Without specificTime, the current request only counts when its timestamp equals the
            // current second.
            long timestamp = !specificTime.HasValue ? SVTime.CurrentUnix() : specificTime.Value;
            if (this.Payload.Amount <= 0 || this.Payload.Timestamp != timestamp)
            {
                this.IssueRequest(string.Empty, 1, (bool success) =>
                {
                    if (success)
                    {
                        spam();
                    }
                    else if (callback != null)
                    {
                        callback(false, -1);
                    }
                }, specificTime);
            }
            else
            {
                spam();
            }
        }

        /// <summary>
        /// Requires no pending writes, a completed read, nothing left to collect, and an elapsed
        /// cooldown.
        /// </summary>
        public bool CanRequest()
        {
            if (this.inflight > 0)
            {
                return false;
            }
            if (!this.Initialized)
            {
                return false;
            }
            if (this.GetCollectibleAmount() > 0)
            {
                return false;
            }
            return this.GetNextRequestTimestamp() <= SVTime.CurrentUnix();
        }

        /// <summary>
        /// Allowed only while the cooldown is running; uncollected donations do not block it.
        /// </summary>
        public bool CanRush()
        {
            if (this.inflight > 0)
            {
                return false;
            }
            if (!this.Initialized)
            {
                return false;
            }
            return this.GetNextRequestTimestamp() > SVTime.CurrentUnix();
        }

        /// <summary>
        /// Donations above Amount are not collectible; for example, Amount 10, Filled 12 and
        /// collected 4 give 6.
        /// </summary>
        public int GetCollectibleAmount()
        {
            return Mathf.Max(0, Mathf.Min(this.Payload.Amount, this.Payload.Filled) - this.collected);
        }

        /// <summary>
        /// Stored timestamp plus the category interval minus rushed seconds; a request that was
        /// never loaded has timestamp 0.
        /// </summary>
        public long GetNextRequestTimestamp()
        {
            return this.Payload.Timestamp + GuildRequestsManager.GetRequestIntervalSeconds(this.category) - this.rushed;
        }

        /// <summary>
        /// Null after any local write until the next successful read.
        /// </summary>
        public string RawString
        {
            get
            {
                return this.cache;
            }
        }

        public void Refresh()
        {
            this.dirty = true;
        }

        /// <summary>
        /// Does nothing without a session or without a pending refresh; otherwise it schedules one
        /// batched read of the owner's blob and parses the result.
        /// </summary>
        public void Update()
        {
            if (DapiClientV2.Singleton.CurrentSessionObject == null)
            {
                return;
            }
            if (!this.dirty)
            {
                return;
            }
            this.dirty = false;
            if (this.gettingBlob)
            {
                return;
            }
            this.gettingBlob = true;
            string blobName = GuildRequestsManager.Request.GetBlobName(this.category);
            GuildRequestsManager.Instance.requester.Schedule(this.playerId, blobName, (string blobData) =>
            {
                if (this == null)
                {
                    return;
                }
                this.gettingBlob = false;
                // A null result means the read failed, so the request is marked dirty and retried;
                // any non-null result, even empty, counts as loaded.
                if (blobData == null)
                {
                    this.dirty = true;
                }
                else
                {
                    this.Initialized = true;
                }
                // An empty blob leaves every local field unchanged.
                if (string.IsNullOrEmpty(blobData))
                {
                    return;
                }
                bool isAppended = false;
                string fullBlob = blobData;
                // When the new text extends the previous text, only the tail is parsed. For
                // example, a cache of "REQUEST:a:5:g:100;" and a blob of "REQUEST:a:5:g:100;p1:2;"
                // leave "p1:2;". Otherwise the whole blob is replayed, relying on its leading
                // REQUEST line to reset meta, collected and rushed.
                if (this.cache != null && blobData.StartsWith(this.cache))
                {
                    blobData = blobData.Substring(this.cache.Length);
                    isAppended = true;
                }
                this.cache = fullBlob;
                // The trailing ';' leaves a final empty segment; it reaches the default path with
                // one part and is skipped.
                foreach (string line in blobData.Split(new char[] { ';' }))
                {
                    string[] parts = line.Split(new char[] { ':' });
                    if (parts.Length < 1)
                    {
                        continue;
                    }
                    string command = parts[0];
                    switch (command)
                    {
                        case COLLECT:
                            if (parts.Length < 2)
                            {
                                continue;
                            }
                            // Collected is capped at Filled; for example, collected 3, an entry of
                            // 5 and Filled 6 give 6.
                            this.collected = Mathf.Min(this.collected + int.Parse(parts[1]), this.Payload.Filled);
                            this.Payload.Filled = Mathf.Max(this.collected, this.Payload.Filled);
                            continue;
                        case REQUEST:
                            if (parts.Length < 5)
                            {
                                continue;
                            }
                            // Replacing meta drops the previous request's donors, Filled and
                            // sub-requests.
                            this.meta = new Dictionary<string, object>();
                            this.Payload.Category = this.category;
                            this.Payload.ResourceId = parts[1];
                            this.Payload.Amount = int.Parse(parts[2]);
                            this.guildId = parts[3];
                            this.Payload.Timestamp = long.Parse(parts[4]);
                            this.collected = 0;
                            this.rushed = 0;
                            continue;
                        case SPAM:
                            if (parts.Length < 3)
                            {
                                continue;
                            }
                            // Sub-requests are appended in blob order, so each one's position
                            // matches the index that donor lines carry.
                            Dictionary<string, object> subData = new Dictionary<string, object>();
                            List<Dictionary<string, object>> subRequests = this.Payload.SubRequests;
                            subRequests.Add(subData);
                            this.Payload.SubRequests = subRequests;
                            GuildRequestsManager.SubPayload newSub = new GuildRequestsManager.SubPayload(subData);
                            newSub.ResourceId = parts[1];
                            newSub.Amount = int.Parse(parts[2]);
                            continue;
                        case RUSH:
                            if (parts.Length > 1)
                            {
                                this.rushed += int.Parse(parts[1]);
                            }
                            else
                            {
                                // The remaining wait is measured against the clock at parse time.
                                this.rushed += (int)(this.GetNextRequestTimestamp() - SVTime.CurrentUnix());
                            }
                            continue;
                    }
                    // Donation lines: the first field is the donor id and the second is the
                    // amount.
                    if (parts.Length < 2)
                    {
                        continue;
                    }
                    string senderId = command;
                    int amount = int.Parse(parts[1]);
                    string resourceId = this.Payload.ResourceId;
                    // For a sub-request donation, the reported amount becomes the sub-request's
                    // own amount, and out-of-range indexes are ignored.
                    if (parts.Length > 2)
                    {
                        int spamIndex = int.Parse(parts[2]);
                        if (spamIndex >= this.Payload.SubRequests.Count || spamIndex < 0)
                        {
                            continue;
                        }
                        GuildRequestsManager.SubPayload subPayload = new GuildRequestsManager.SubPayload(this.Payload.SubRequests[spamIndex]);
                        subPayload.PlayerId = senderId;
                        resourceId = subPayload.ResourceId;
                        amount = subPayload.Amount;
                    }
                    else
                    {
                        List<string> playerIds = this.Payload.PlayerIds;
                        playerIds.Add(senderId);
                        this.Payload.PlayerIds = playerIds;
                        this.Payload.Filled += amount;
                    }
                    // Only lines new since the last read raise notifications, so a full replay
                    // does not repeat old toasts. The toaster appears only for the local player's
                    // own request, while in a guild, and for a resource known to the item
                    // database.
                    if (isAppended || GuildRequestsManager.debugTheToaster)
                    {
                        if (this.playerId == SVGameManager.PlayerIDString && GuildManager.CurrentGuild != null)
                        {
                            ProtoItem item = SVProtoDatabase.GetDataByTypeAndId<ProtoItem>(resourceId);
                            if (item != null)
                            {
                                string userName = ZLoc.T("Dialogs", "UnknownPlayer", null);
                                Friend friend = SocialManager.Instance.GetFriendByPID(senderId);
                                if (friend != null && !string.IsNullOrEmpty(friend.Name))
                                {
                                    userName = friend.AnonymousName;
                                }
                                string title = ZLoc.T2("Dialogs", "Profile_Guild", new object[] { "guild", GuildManager.CurrentGuild.Name });
                                UIPrefabHelper.ShowInfoToaster(title, ZLoc.T2("Dialogs", "GuildRequest_ReceivedFromUser", new object[] { "user", userName, "itemName", ProtoLocalizationExtensions.GetItemNameToken(item, amount, string.Empty), "amount", amount }), 3f);
                            }
                        }
                        GuildRequestsManager.RaiseResponseReceived(this, amount, senderId);
                    }
                }
                // A full parse means the whole request was reloaded, so listeners receive it as a
                // newly received request.
                if (!isAppended)
                {
                    GuildRequestsManager.RaiseRequestReceived(this);
                }
                GuildRequestsManager.RaiseDataReceived(this);
            });
        }

        /// <summary>
        /// Attaches the owner id and the current meta, which receivers match through
        /// GetRequest(meta) and OnConversationMessageReceived. Without a guild conversation, this
        /// reports false without sending.
        /// </summary>
        private void SendChatMessage(GuildChatMessage acm, Action<bool> callback)
        {
            if (GuildChatManager.ChatConversation == null)
            {
                if (callback != null)
                {
                    callback(false);
                }
                return;
            }
            acm.ToPlayerId = this.playerId;
            acm.Payload = this.meta;
            GuildChatManager.ChatConversation.SendMessage(acm.Text, acm.Meta, (string errorMessage) =>
            {
                bool success = string.IsNullOrEmpty(errorMessage);
                if (!success)
                {
                    Debug.LogError(errorMessage);
                }
                if (callback != null)
                {
                    callback(success);
                }
            });
        }

        /// <summary>
        /// Sends the owner a notification whose fields carry the RequestDirty type and the category
        /// name.
        /// </summary>
        private void SendPrivateMessage()
        {
            Dictionary<string, object> data = new Dictionary<string, object>();
            data["guildNotifType"] = WellezoConvert.ToStringInvariant(GuildNotificationType.RequestDirty);
            data["guildNotifId"] = this.category.ToString();
            GuildManager.EventMessenger.SendMessageTo(this.playerId, string.Empty, data, null);
        }

        /// <summary>
        /// Set only after a blob read returns a non-null result, and never reset on this object.
        /// </summary>
        public bool Initialized
        {
            get;
            private set;
        }
    }

    /// <summary>
    /// Wraps one sub-request dictionary without copying it, using the keys "rid", "amount" and
    /// "pid"; PlayerId holds a single donor, so a later donor overwrites an earlier one.
    /// </summary>
    public class SubPayload
    {
        private Dictionary<string, object> payload;

        public SubPayload(Dictionary<string, object> payload)
        {
            this.payload = payload;
        }

        public string ResourceId
        {
            get
            {
                return WellezoUtil.GetOrDefaultString(this.payload, "rid", null);
            }
            set
            {
                this.payload["rid"] = value;
            }
        }

        public int Amount
        {
            get
            {
                return WellezoUtil.GetOrDefaultInt32(this.payload, "amount", 0);
            }
            set
            {
                this.payload["amount"] = value;
            }
        }

        public string PlayerId
        {
            get
            {
                return WellezoUtil.GetOrDefaultString(this.payload, "pid", null);
            }
            set
            {
                this.payload["pid"] = value;
            }
        }
    }
    /// <summary>
    /// The names are used for blob names, setting keys, stream keys and the payload's "cat" value.
    /// </summary>
    public enum RequestCategory
    {
        Basic = 0,
        Festival = 1
    }
    /// <summary>
    /// Holds one Request per category for a player; all of them start dirty, so the first Update
    /// reads every category's blob.
    /// </summary>
    private class RequestStream
    {
        public Dictionary<string, GuildRequestsManager.Request> requests;

        public RequestStream(string playerId)
        {
            this.requests = new Dictionary<string, GuildRequestsManager.Request>();
            foreach (GuildRequestsManager.RequestCategory category in Enum.GetValues(typeof(GuildRequestsManager.RequestCategory)))
            {
                this.requests[category.ToString()] = new GuildRequestsManager.Request(playerId, category);
            }
        }

        public void Update()
        {
            foreach (KeyValuePair<string, GuildRequestsManager.Request> entry in this.requests)
            {
                entry.Value.Update();
            }
        }
    }
}
