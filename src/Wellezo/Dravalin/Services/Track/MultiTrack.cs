using System.Collections.Generic;

namespace Wellezo.Dravalin.Services.Track
{
	/// <summary>
	/// Several stats sent as one: each entry is a stat built by a TrackUtils ...ToDictionary call
	/// with logMulti true, so its "ztrackEvent" key says which kind it is.
	/// </summary>
	public class MultiTrack
	{
		public MultiTrack()
		{
			Events = new List<Dictionary<string, object>>();
		}

		public List<Dictionary<string, object>> Events { get; private set; }
	}
}
