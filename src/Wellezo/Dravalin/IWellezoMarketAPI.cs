using System.Collections.Generic;

namespace Wellezo.Dravalin
{
	/// <summary>
	/// The marketplace service's calls: list an entity for sale, fetch or search listings, buy one,
	/// and close one's own.
	/// </summary>
	public interface IWellezoMarketAPI
	{
		void CreateMarketItem(string playerId, string marketId, Dictionary<string, object> entity, int offer, int duration, string style, ZSR.ZSRResponseCallback<WellezoMarketResponse> callback);
		void FetchMarketItem(string marketId, ZSR.ZSRResponseCallback<WellezoMarketResponse> callback);
		void FetchMarketItems(List<string> marketIds, ZSR.ZSRResponseCallback<WellezoMarketResponse> callback);
		void SearchMarket(string queryId, Dictionary<string, object> parameters, ZSR.ZSRResponseCallback<WellezoMarketSearchResponse> callback);
		void BuyMarketItem(string playerId, string marketId, ZSR.ZSRResponseCallback<WellezoMarketResponse> callback);
		void CloseMarketItem(string playerId, string marketId, ZSR.ZSRResponseCallback<WellezoMarketResponse> callback);
	}
}
