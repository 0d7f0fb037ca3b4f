using System.Collections.Generic;

namespace Wellezo.Dravalin
{
	/// <summary>
	/// A finder (matchmaking) service answer; a query's Data is {"matches": [document, ...]}.
	/// </summary>
	public class WellezoFinderResponse : ZSRResponse
	{
		/// <summary>
		/// Loads the matched documents as T; false, with null, when there is no match list or an
		/// entry does not load.
		/// </summary>
		public bool TryGetMatches<T>(out List<T> matches) where T : ILoadJson, new()
		{
			matches = null;
			Dictionary<string, object> data = Data as Dictionary<string, object>;
			if (data == null || !data.ContainsKey("matches"))
			{
				return false;
			}
			List<object> documents = data["matches"] as List<object>;
			if (documents == null)
			{
				return false;
			}
			matches = new List<T>(documents.Count);
			foreach (object document in documents)
			{
				T item;
				if (!DataModelHelpers.LoadJsonOrDefault<T>(document, out item))
				{
					matches = null;
					return false;
				}
				matches.Add(item);
			}
			return true;
		}
	}
}
