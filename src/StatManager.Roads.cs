/// <summary>
/// The stat manager's look at the roads: a building touches a road when its street detector
/// says so.
/// </summary>
public partial class StatManager
{
	partial void CountDisconnectedBuildings(ref int count)
	{
		UnityEngine.Object[] detectors = FindObjectsOfType(typeof(StreetDetector));
		for (int i = 0; i < detectors.Length; i++)
		{
			StreetDetector detector = detectors[i] as StreetDetector;
			if (detector != null && !detector.IsAdjacentToRoads)
			{
				count++;
			}
		}
	}
}
