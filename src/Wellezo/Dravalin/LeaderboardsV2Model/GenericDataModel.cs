using System.Collections.Generic;

namespace Wellezo.Dravalin.LeaderboardsV2Model
{
	/// <summary>
	/// A reply whose content is passed on as it came (the entry a score change produced).
	/// </summary>
	public class GenericDataModel
	{
		public Dictionary<string, object> Data = new Dictionary<string, object>();
	}
}
