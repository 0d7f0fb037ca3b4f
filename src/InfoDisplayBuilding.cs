using UnityEngine;

/// <summary>
/// Shows in the action bar the name and level of the building that dataScript names. A
/// construction box or sequence stands in for a building that is not on the board yet; the stage
/// hands it the building's data script, so the bar opened on the box shows that building.
/// Without one, the object's own data script is used.
/// </summary>
public class InfoDisplayBuilding : MonoBehaviour
{
	public SVDataScript dataScript;

	private ActionBarController _actionBarController;

	void Start()
	{
		if (dataScript == null)
		{
			dataScript = GetComponent<SVDataScript>();
		}
		_actionBarController = GetComponent<ActionBarController>();
		if (_actionBarController != null)
		{
			_actionBarController.ActionBarSpawned += OnActionBarSpawned;
		}
	}

	void OnDestroy()
	{
		if (_actionBarController != null)
		{
			_actionBarController.ActionBarSpawned -= OnActionBarSpawned;
		}
	}

	private void OnActionBarSpawned(ActionBarController source, ActionBar actionBar)
	{
		// The bar already shows the object's own data; only a stand-in shows another's.
		if (dataScript == null || dataScript.Data == null || dataScript.gameObject == gameObject)
		{
			return;
		}
		UpgradeableBuilding upgradeableBuilding = null;
		SVDataScript shownData = dataScript;
		ActionBarController.InitActionBarForTarget(dataScript.gameObject, actionBar, ref upgradeableBuilding, ref shownData);
	}
}
