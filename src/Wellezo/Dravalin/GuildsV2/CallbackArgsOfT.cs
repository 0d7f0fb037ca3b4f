using System.Collections.Generic;

namespace Wellezo.Dravalin.GuildsV2
{
	/// <summary>
	/// A guilds reply that carries data: ResponseContainer holds the reply read as T (SingleItem), or as a list
	/// of T when the reply lists several (Items). The container is empty when the request failed.
	/// </summary>
	public class CallbackArgs<T> : CallbackArgs where T : ILoadJson, new()
	{
		public ResponseContainer<T> ResponseContainer { get; private set; }

		public CallbackArgs(Dictionary<string, object> response, string listKey = null) : base(response)
		{
			ResponseContainer = new ResponseContainer<T>();
			if (response == null || Result != Result.Success)
			{
				return;
			}
			if (listKey != null)
			{
				ResponseContainer.Items = DataModelHelpers.ListFromJsonOrDefault<T>(response.ContainsKey(listKey) ? response[listKey] as List<object> : null);
			}
			else
			{
				T item;
				if (DataModelHelpers.LoadJsonOrDefault<T>(response, out item))
				{
					ResponseContainer.SingleItem = item;
				}
			}
		}
	}
}
