using Wellezo.Dravalin.Services.Track;

namespace Wellezo.Dravalin
{
	/// <summary>
	/// Hands the game's track client (WellezoTrack, made here if it is not yet) to the packages that
	/// log stats, such as in-app purchases.
	/// </summary>
	public class ZTrackLocatorWrapper : ITrackLocator
	{
		private readonly ITrackAsyncService track;

		public ZTrackLocatorWrapper()
		{
			track = WellezoTrack.Initialize();
		}

		public ITrackAsyncService Track
		{
			get { return track; }
		}
	}
}
