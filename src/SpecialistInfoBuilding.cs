using UnityEngine;

/// <summary>
/// Names the building whose specialist information goes with this object: the object itself, or,
/// on a construction box, the building being built (SetTargetObject). The action bar opened on the
/// object then shows that building's name and level.
/// </summary>
public class SpecialistInfoBuilding : MonoBehaviour
{
	private ActionBarController _actionBarController;
	private GameObject _targetObject;
	private SVDataScript _dataScript;

	void Start()
	{
		if (_targetObject == null)
		{
			SetTargetObject(gameObject);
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

	public void SetTargetObject(GameObject newTarget)
	{
		_targetObject = newTarget;
		_dataScript = newTarget != null ? newTarget.GetComponent<SVDataScript>() : null;
	}

	private void OnActionBarSpawned(ActionBarController source, ActionBar actionBar)
	{
		// _dataScript is the target object's own.
		InfoDisplayBuilding.ShowInActionBar(gameObject, _dataScript, actionBar);
	}
}
