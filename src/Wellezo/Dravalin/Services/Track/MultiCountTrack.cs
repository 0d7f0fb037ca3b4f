using System.Collections.Generic;

namespace Wellezo.Dravalin.Services.Track
{
	/// <summary>
	/// Several counts sent as one: each entry is built by TrackUtils.CountToDictionary.
	/// </summary>
	public class MultiCountTrack
	{
		public MultiCountTrack()
		{
			Counts = new List<Dictionary<string, object>>();
		}

		public List<Dictionary<string, object>> Counts { get; private set; }
	}
}
