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
		ShowInActionBar(gameObject, dataScript, actionBar);
	}

	/// <summary>
	/// The bar opened on self shows the building of target (also SpecialistInfoBuilding's). The
	/// bar already shows the object's own data; only a stand-in shows another's.
	/// </summary>
	internal static void ShowInActionBar(GameObject self, SVDataScript target, ActionBar actionBar)
	{
		if (target == null || target.Data == null || target.gameObject == self)
		{
			return;
		}
		UpgradeableBuilding upgradeableBuilding = null;
		SVDataScript shownData = target;
		ActionBarController.InitActionBarForTarget(target.gameObject, actionBar, ref upgradeableBuilding, ref shownData);
	}
}
