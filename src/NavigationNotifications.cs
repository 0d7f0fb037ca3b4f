using UnityEngine;

/// <summary>
/// Events about pedestrians leaving the walk: PeepDestroyed when a peep is despawned (it goes back
/// to the pool), PeepDeactivated when a peep is switched off without despawning.
/// </summary>
public static class NavigationNotifications
{
	public delegate void NavigationObjectHandler(GameObject navObject);

	public static event NavigationObjectHandler PeepDestroyed;
	public static event NavigationObjectHandler PeepDeactivated;

	public static void RaisePeepDestroyed(GameObject navObject)
	{
		if (PeepDestroyed != null)
		{
			PeepDestroyed(navObject);
		}
	}

	public static void RaisePeepDeactivated(GameObject navObject)
	{
		if (PeepDeactivated != null)
		{
			PeepDeactivated(navObject);
		}
	}
}
