using System;
using UnityEngine;

/// <summary>
/// Adds to the building's action bar a button that moves on to the next building of the same
/// group (NextButtonHelper chooses it, left to right on the screen, and opens its UI), when
/// there is another one to go to.
/// </summary>
public class NextButtonBuilding : MonoBehaviour
{
	private ActionBarController _actionBarController;
	private SVDataScript _dataScript;

	void Start()
	{
		_dataScript = GetComponent<SVDataScript>();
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
		if (_dataScript == null || SVVisitModeManager.VisitMode || !NextButtonHelper.ShouldShowNextButton(_dataScript))
		{
			return;
		}
		ActionBarButton nextButton = actionBar.AddButton<ActionBarButton>(UIPrefabHelper.NextActionBarButtonPrefab(), ActionBar.ButtonPosition.MoreLeft);
		if (nextButton != null)
		{
			nextButton.Clicked += OnNextButtonClicked;
		}
	}

	private void OnNextButtonClicked(object sender, EventArgs e)
	{
		if (_dataScript != null)
		{
			NextButtonHelper.SelectNextBuilding(true, _dataScript);
		}
	}
}
