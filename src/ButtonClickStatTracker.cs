using UnityEngine;

/// <summary>
/// Counts clicks on its button as a stat: counter, kingdom, phylum, class and family as set.
/// </summary>
public class ButtonClickStatTracker : MonoBehaviour
{
	public string Counter;
	public string Kingdom;
	public string Phylum;
	public string Class;
	public string Family;

	private void OnClick()
	{
		if (StatManager.Instance != null)
		{
			StatManager.Instance.TrackCount(Counter, Kingdom, Phylum, Class, Family, null, 1);
		}
	}
}
