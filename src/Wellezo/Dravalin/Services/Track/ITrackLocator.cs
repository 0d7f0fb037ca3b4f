/*
 * Exposes the stat logging service to callers.
 */
namespace Wellezo.Dravalin.Services.Track
{
    public interface ITrackLocator
    {
		ITrackAsyncService Track { get; }
	}
}
