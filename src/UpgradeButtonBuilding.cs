/*
 * Shows the enabled group and hides the disabled group, or the reverse; either group may be left
 * unassigned.
 */
using UnityEngine;

public class UpgradeButtonBuilding : MonoBehaviour
{
	public GameObject EnabledGroup;
	public GameObject DisabledGroup;

    public void SetState(bool enabled)
    {
		if (EnabledGroup != null)
		{
			EnabledGroup.SetActive(enabled);
		}
		 
		if (DisabledGroup != null)
		{
			DisabledGroup.SetActive(!enabled);
		}
    }
}
