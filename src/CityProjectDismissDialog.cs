/*
 * Shows how long a city project has left until it is dismissed, along with the cost to rush that
 * dismissal, refreshing both once a second. OpenDialog opens the prefab and hands it the project,
 * which starts the refresh coroutine. The rush button calls RushDismissProject and closes the
 * dialog, while the close button or any board or entity touch only closes it. Guitar picks are
 * disabled while it is open and re-enabled when any dialog starts closing.
 */
using UnityEngine;

using System;
using System.Collections;

public class CityProjectDismissDialog : CityUIDialog
{
	public const string DIALOG_PREFAB_PROTOID = "CityProjectDismissDialog";

	[SerializeField] protected UILabel _rushCostLabel;
	[SerializeField] protected UILabel _dismissTimerLabel;

	[SerializeField] protected SVButtonCallDelegate _closeButtonDelegate;
	[SerializeField] protected SVButtonCallDelegate _rushButtonDelegate;

	public CityProject cityProject
	{
		get;
		private set;
	}

	public static CityProjectDismissDialog OpenDialog(CityProject project)
	{
		CityProjectDismissDialog retDialog = SVUIManager.Instance.OpenDialogByProtoIdAndGetComponent<CityProjectDismissDialog>(CityProjectDismissDialog.DIALOG_PREFAB_PROTOID);

		retDialog.InitializeWithCityProject(project);

		return retDialog;
	}

	private void InitializeWithCityProject(CityProject project)
	{
		cityProject = project;
		StartCoroutine(TimerUpdateCoroutine());
	}

	#region Dialog Lifetime

	protected override void DialogAwake ()
	{
		base.DialogAwake ();

		_closeButtonDelegate.Clicked += CloseButtonTapped;
		_rushButtonDelegate.Clicked += RushButtonTapped;

		SVGameNotifications.TouchedEntity += OnTouchedEntity;
        SVGameNotifications.TouchedGameboard += OnTouchedGameboard;

		HUDTweenManager.RaiseReset(HUDTweenType.DisperseAll);
		HUDTweenManager.RaiseTween(HUDTweenType.DisperseAll);

        SVGuitarPickManager.Instance.SetPicksEnabled(false);

        SVDialog.DialogClosing += CityProjectDialogClosing;
	}

	protected override void DialogDestroyed ()
	{
		base.DialogDestroyed ();

		_closeButtonDelegate.Clicked -= CloseButtonTapped;
		_rushButtonDelegate.Clicked -= RushButtonTapped;

		SVGameNotifications.TouchedEntity -= OnTouchedEntity;
        SVGameNotifications.TouchedGameboard -= OnTouchedGameboard;

        SVDialog.DialogClosing -= CityProjectDialogClosing;

        // HUD tweens are reset only when no other dismiss dialog is open.
        if (!SVUIManager.Instance.IsDialogOpen(DIALOG_PREFAB_PROTOID))
        {
            HUDTweenManager.RaiseReset(HUDTweenType.DisperseAll);
        }
	}

    /// <summary>
    /// Runs for any closing dialog, because the dialog argument is not checked.
    /// </summary>
    private void CityProjectDialogClosing(SVDialog d, bool b)
    {
        SVGuitarPickManager.Instance.SetPicksEnabled(true);
    }

	/// <summary>
	/// Labels are written before the one-second wait, so the last time shown is 0 or less. The
	/// dialog closes after that wait whenever the remaining time read at the top of the loop was at
	/// most 0.
	/// </summary>
	private IEnumerator TimerUpdateCoroutine()
	{
		while (true)
		{
			long secondsToDismissed = cityProject.SecondsTilDismissed();

			_dismissTimerLabel.text = SVTime.SecondsAsFormattedString((int)secondsToDismissed);
			_rushCostLabel.text = cityProject.GetRushDismissCost().ToString();
		
			yield return new WaitForSeconds(1.0f);
			
			if (secondsToDismissed <= 0)
			{
				CloseDialog();
			}				
		}
	}
	#endregion

	#region Buttons
	public void RushButtonTapped(object sender, System.EventArgs e)
	{
		cityProject.RushDismissProject();
		CloseDialog();
	}

	public void CloseButtonTapped(object sender, System.EventArgs e)
	{
		CloseDialog();
	}

	private void OnTouchedGameboard(SVGestureEvent gesture)
	{
		CloseDialog();
	}

	private void OnTouchedEntity(SVGestureEvent gesture, GameObject swallowedBy)
	{
		CloseDialog();
	}
	#endregion
}
