/*
 * Client for a market web service. WellezoMarket builds per-operation paths under an app-scoped
 * endpoint and sends them through ServiceCall with argument dictionaries, and the response classes
 * turn the returned Data into WellezoMarketItem objects. Item responses hold either one item
 * dictionary or a list of them, while search responses hold a dictionary with a "markets" list.
 * WellezoMarketItem copies known keys with defaults and keeps the raw "entity" dictionary, which
 * callers can later load into any ILoadJson type. WellezoMarket has a single instance held in a
 * nested class and reached through Instance.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Wellezo.Dravalin
{
    public class WellezoMarketResponse : ZSRResponse
    {
        /// <summary>
        /// A null Data gives false and a null item; otherwise the result depends entirely on
        /// LoadJsonOrDefault, which receives Data unchanged.
        /// </summary>
        public bool TryParseItem(out WellezoMarketItem item)
        {
            if (Data == null)
            {
                item = null;
                return false;
            }

            return DataModelHelpers.LoadJsonOrDefault<WellezoMarketItem>(
                Data,
                out item
            );
        }

        public bool TryParseItems(out List<WellezoMarketItem> items)
        {
            if (Data == null)
            {
                items = null;
                return false;
            }

            // Data that is not a List<object> reaches ListFromJsonOrDefault as null through the
            // as-cast. Success is judged only by whether a non-null list comes back.
            items = DataModelHelpers.ListFromJsonOrDefault<WellezoMarketItem>(
                Data as List<object>
            );

            return null != items;
        }
    }
    public class WellezoMarketSearchResponse : ZSRResponse
    {
        public bool TryParseSearchItems(out List<WellezoMarketItem> items)
        {
            // Unlike item responses, missing or non-dictionary Data counts as success with an
            // empty list.
            Dictionary<string, object> data = Data as Dictionary<string, object>;

            if (data == null)
            {
                items = new List<WellezoMarketItem>(0);
                return true;
            }

            List<Dictionary<string, object>> markets = WellezoUtil.GetList(data,
                                                                         "markets");
            // A dictionary for which GetList finds no "markets" list is a failure and leaves items
            // null.
            if (markets == null)
            {
                items = null;
                return false;
            }

            items = new List<WellezoMarketItem>();

            foreach (Dictionary<string, object> market in markets)
            {
                WellezoMarketItem item = null;

                // One entry that fails to load fails the whole search. The partly built list is
                // dropped and items becomes null.
                if (!DataModelHelpers.LoadJsonOrDefault<WellezoMarketItem>(market,
                                                                         out
                                                                         item))
                {
                    items = null;
                    return false;
                }
                items.Add(item);
            }

            return true;
        }

    }

    /// <summary>
    /// Flat copy of one market entry. Fields whose keys are absent keep the defaults set in
    /// LoadJson rather than failing.
    /// </summary>
    public class WellezoMarketItem : ILoadJson
    {
        public string AppId;
        public string MarketId;
        public string OwnerId;
        public string BuyerId;
        public string Style;
        public WellezoMarketItemState State;

        public int Qty;
        public int BuyPrice;
        public int Buys;
        public int StartTime;
        public int BuyTime;
        public int EndTime;

        public Dictionary<string, object> Entity;

        /// <summary>
        /// Non-dictionary input returns false and leaves every field untouched. Dictionary input
        /// overwrites all fields and returns true.
        /// </summary>
        public bool LoadJson(object obj)
        {
            Dictionary<string, object> dict = obj as Dictionary<string, object>;

            if (null == dict)
            {
                return false;
            }

            LoadJson(dict);

            return true;
        }

        private void LoadJson(Dictionary<string, object> json)
        {
            if (json == null)
            {
                return;
            }

            AppId = WellezoUtil.GetOrDefaultString(json, "appId", null);
            MarketId = WellezoUtil.GetOrDefaultString(json, "marketId", null);
            OwnerId = WellezoUtil.GetOrDefaultString(json, "ownerId", null);
            BuyerId = WellezoUtil.GetOrDefaultString(json, "buyerId", null);
            Style = WellezoUtil.GetOrDefaultString(json, "style", null);
            // Any int is cast straight to the enum without checks, and a missing "state" gives the
            // enum value 0.
            State =
                (WellezoMarketItemState)
                WellezoUtil.GetOrDefaultInt32(json, "state", 0);
            Qty = WellezoUtil.GetOrDefaultInt32(json, "qty", 0);
            BuyPrice = WellezoUtil.GetOrDefaultInt32(json, "buyPrice", 0);
            Buys = WellezoUtil.GetOrDefaultInt32(json, "buys", 0);
            StartTime = WellezoUtil.GetOrDefaultInt32(json, "startTime", 0);
            // BuyTime falls back to -1 when absent, while every other numeric field falls back to
            // 0.
            BuyTime = WellezoUtil.GetOrDefaultInt32(json, "buyTime", -1);
            EndTime = WellezoUtil.GetOrDefaultInt32(json, "endTime", 0);

            // The entity is kept as a raw dictionary so that TryGetEntity can parse it into a
            // caller-chosen type.
            Entity = WellezoUtil.GetDictionary(json, "entity");
        }

        /// <summary>
        /// With no entity, item stays default(T) and the result is false. Otherwise a new T is
        /// loaded from the stored dictionary on every call, so repeated calls return separate
        /// objects.
        /// </summary>
        public bool TryGetEntity<T>(out T item) where T : ILoadJson, new()
        {
            item = default(T);

            if (null == Entity)
            {
                return false;
            }

            return DataModelHelpers.LoadJsonOrDefault<T>(Entity, out item);
        }
    }

    public class WellezoMarket : WellezoService, IWellezoMarketAPI
    {
        /// <summary>
        /// Public and mutable. Endpoint reads it on each access, so changing it affects every later
        /// call.
        /// </summary>
        public static string ServiceUrl = "https://api.market.example/auctions";

        public override string Endpoint
        {
            get
            {
                // Operation paths are relative to this base. For example, FetchMarketItem("m1")
                // builds "market/m1" under "{ServiceUrl}/app/{AppId}".
                return String.Format("{0}/app/{1}",
                                     ServiceUrl,
                                     WellezoConstants.AppId);
            }
        }

        private static class Singleton
        {
            internal static readonly WellezoMarket Inst = new WellezoMarket();
        }

        /// <summary>
        /// The private constructor leaves Singleton.Inst as the only instance.
        /// </summary>
        private WellezoMarket()
        {
        }

        public void CreateMarketItem(string playerId,
                                     string marketId,
                                     Dictionary<string, object> entity,
                                     int offer,
                                     int duration,
                                     string style,
                                     ZSR.ZSRResponseCallback<WellezoMarketResponse>
                                         callback)
        {
            // Creates or replaces the listing through a PUT to
            // player/{playerId}/market/{marketId}, whose body holds only entity and style.
            var method = String.Format("player/{0}/market/{1}",
                                       playerId,
                                       marketId);

            Dictionary<string, object> arguments = new Dictionary<string, object>
                                                   {
                                                       {"entity", entity},
                                                       {"style", style}
                                                   };

            ServiceCall<WellezoMarketResponse>(ZSR.Method.PUT,
                                             method,
                                             arguments,
                                             callback);
        }

        public void FetchMarketItem(string marketId,
                                    ZSR.ZSRResponseCallback<WellezoMarketResponse>
                                        callback)
        {
            //   /auctions/app/{appId}/market/{marketId}                   GET

            string method = String.Format("market/{0}",
                                          marketId);

            ServiceCall<WellezoMarketResponse>(ZSR.Method.GET,
                                             method,
                                             null,
                                             callback);
        }

        public void FetchMarketItems(List<string> marketIds,
                                     ZSR.ZSRResponseCallback<WellezoMarketResponse>
                                         callback)
        {
            // All ids go in one POST body under "marketIds". Callers read the reply with
            // TryParseItems.
            string method = "market";
            Dictionary<string, object> arguments = new Dictionary<string, object>
                                                   {
                                                       {"marketIds", marketIds}
                                                   };

            ServiceCall<WellezoMarketResponse>(ZSR.Method.POST,
                                             method,
                                             arguments,
                                             callback);
        }

        public void SearchMarket(string queryId,
                                 Dictionary<string, object> parameters,
                                 ZSR.ZSRResponseCallback<WellezoMarketSearchResponse>
                                     callback)
        {
            string method = "market/search";
            // The caller's parameters are nested under "params" next to queryId. The reply type is
            // the search response, read with TryParseSearchItems.
            Dictionary<string, object> arguments = new Dictionary<string, object>
                                                   {
                                                       {"params", parameters},
                                                       {"queryId", queryId}
                                                   };

            ServiceCall<WellezoMarketSearchResponse>(ZSR.Method.POST,
                                                   method,
                                                   arguments,
                                                   callback);
        }

        public void BuyMarketItem(string playerId,
                                  string marketId,
                                  ZSR.ZSRResponseCallback<WellezoMarketResponse>
                                      callback)
        {
            //buy

            var method = String.Format("player/{0}/market/{1}/buy",
                                       playerId,
                                       marketId);

            // The purchase sends no body; the player and listing are identified only by the path.
            ServiceCall<WellezoMarketResponse>(ZSR.Method.PUT,
                                             method,
                                             null,
                                             callback);
        }

        public void CloseMarketItem(string playerId,
                                    string marketId,
                                    ZSR.ZSRResponseCallback<WellezoMarketResponse>
                                        callback)
        {
            //close

            var method = String.Format("player/{0}/market/{1}/close",
                                       playerId,
                                       marketId);

            // Closing uses POST with no body, while buying uses PUT.
            ServiceCall<WellezoMarketResponse>(ZSR.Method.POST,
                                             method,
                                             null,
                                             callback);
        }

        public static WellezoMarket Instance
        {
            get { return Singleton.Inst; }
        }
    }
}
