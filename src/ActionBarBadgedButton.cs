using UnityEngine;

/// <summary>
/// An action bar button with a count badge, hidden at zero.
/// </summary>
public class ActionBarBadgedButton : ActionBarButton
{
	public GameObject badge;
	public UILabel badgeLabel;

	public void SetBadgeCount(int count)
	{
		if (badge != null)
		{
			badge.SetActive(count > 0);
		}
		if (badgeLabel != null)
		{
			badgeLabel.text = count.ToString();
		}
	}
}
