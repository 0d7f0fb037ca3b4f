/*
 * Sets a repairing status on each action bar this object's ActionBarController spawns when the
 * target's SVDataScript holds a ProtoLandmark. The target defaults to this GameObject unless
 * SetTargetObject ran before Start.
 */
using UnityEngine;
using Wellezo.Dravalin.ZLocalization;

[RequireComponent(typeof(ActionBarController))]
public class LandmarkInfoBuilding : MonoBehaviour
{
	private ActionBarController _actionBarController;
	private GameObject targetObject;
	private SVDataScript _dataScript;

	private void Start()
	{
		if (targetObject == null)
		{
			SetTargetObject(gameObject);
		}

		_actionBarController = gameObject.GetComponent<ActionBarController>();
		_actionBarController.ActionBarSpawned += OnActionBarSpawned;
	}

	public void SetTargetObject(GameObject newTarget)
	{
		targetObject = newTarget;
		_dataScript = targetObject.GetComponent<SVDataScript>();
	}

	void OnActionBarSpawned(ActionBarController source, ActionBar actionBar)
	{
		// Targets without SVDataScript or data leave the bar unchanged.
		if (_dataScript == null || _dataScript.Data == null)
		{
			return;
		}

		if (_dataScript.Data is ProtoLandmark)
		{
			actionBar.SetStatus(ZLoc.T("Dialogs", "ActionBar_Repairing", null));
		}
	}
}
