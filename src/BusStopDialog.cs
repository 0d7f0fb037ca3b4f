/*
 * Dialog listing up to two unstarted drainer projects in cells. Open instantiates it, and Init
 * picks a view from the project count. Each view change re-reads the projects and fills the cells,
 * wiring each cell's dismiss action to switch to a one-slot view or to close. When a cell's
 * project starts, ProjectCompleted triggers the bus-stop camera zoom and closes the dialog. Static
 * events let listeners see which projects were shown.
 */
using System;
using UnityEngine;

using System.Collections.Generic;
using Wellezo.Dravalin.ZLocalization;

public class BusStopDialog : CityUIDialog
{
    /// <summary>
    /// Values are passed to UIViewController.SetView as view indices and compared with CurrentView.
    /// </summary>
    private enum BusStopDialogState
    {
        SingleDrainerInSlot1 = 1,
        SingleDrainerInSlot2 = 2,
        DoubleDrainers = 4,
        NoDrainers = 8
    }

    [UIViewControllerEnum(typeof(BusStopDialogState))] public UIViewController Views;

    [SerializeField] protected BusStopDrainerCell[] _drainerCells;
    [SerializeField] protected UILabel              _title;
    [SerializeField] protected UILabel              _subTitle;

    /// <summary>
    /// Static, so every dialog instance shares it; Init overwrites it from the bus stop on each
    /// open.
    /// </summary>
    protected static BusStopCameraController camController;

    private const string DIALOG_PROTO_ID        = "BusStopDialog";

    public static event CityProject.CityProjectAction CityDrainerDialogOpened;
    public static event CityProject.CityProjectAction CityDrainerDialogClosed;
    public static event CityProject.CityProjectAction CityDrainerDialogDismissClicked;

    public static void RaiseCityProjectDialogOpened(CityProject cityProject)
    {
        if (CityDrainerDialogOpened != null)
        {
            CityDrainerDialogOpened(cityProject);
        }
    }

    public static void RaiseCityProjectDialogClosed(CityProject project)
    {
        if (CityDrainerDialogClosed != null)
        {
            CityDrainerDialogClosed(project);
        }
    }

    public static void RaiseDismissClicked(CityProject project)
	{
        if (CityDrainerDialogDismissClicked != null)
        {
            CityDrainerDialogDismissClicked(project);
        }
    }

    public static BusStopDialog Open()
    {
        BusStopDialog dialog = SVUIManager.Instance.OpenDialogByProtoIdAndGetComponent<BusStopDialog>(DIALOG_PROTO_ID);
        dialog.Init();
        return dialog;
    }

    protected override void OnDestroy()
    {
        // Matches the subscription made in Init.
        this.Views.ViewChanged -= new EventHandler(OnViewChanged);
        HUDTweenManager.RaiseReset(HUDTweenType.DisperseAll);
    }

    protected override void DialogStart()
    {
        HUDTweenManager.RaiseTween(HUDTweenType.DisperseAll);
    }

	protected void ZoomCameraOnComplete()
	{
		if (camController != null) 
		{
			camController.ZoomCameraOnComplete();
		}
	}
    #region User Interaction

    public void OnDismissSlot1()
    {
    }

    public void OnDismissSlot2()
    {
	}
    #endregion

    #region UIViewController Callbacks

    public void ProjectCompleted()
    {
		// Started before closing; the coroutine runs on the bus stop's component, so destroying
		// this dialog does not cut it short.
		ZoomCameraOnComplete ();
        CloseDialog(isCancel: false, immediately: true);
    }

    private void OnViewChanged(object sender, EventArgs e)
    {
        List<CityProject> projectToDisplay = CityProjectsManager.Instance.GetUnstartedDrainerProjects();

        if (this.Views.CurrentView == (int)BusStopDialogState.DoubleDrainers)
        {
            for (int i = 0; i < projectToDisplay.Count; ++i)
            {
                // Copy of i for the lambda: the for loop shares one i, so without it both
                // callbacks would read its final value, 2.
                int slot = i;
                // Dismissing slot 0 switches to view 2 (SingleDrainerInSlot2) and slot 1 to view 1
                // (SingleDrainerInSlot1); SingleDrainerInSlot2 and NoDrainers have no branch here.
                _drainerCells[i].Init(projectToDisplay[i], this, () => this.Views.SetView(slot == 0 ? 2 : 1));
                RaiseCityProjectDialogOpened(projectToDisplay[i]);
            }

        }
        else if (this.Views.CurrentView == (int)BusStopDialogState.SingleDrainerInSlot1)
        {
            // Reached when a dismissal has emptied the list, so the dialog closes instead of
            // showing an empty cell.
            if (projectToDisplay.Count == 0)
            {
                CloseDialog(isCancel: false, immediately: true);
                return;
            }
            // In the single view, dismissing the only cell closes the dialog.
            _drainerCells[0].Init(projectToDisplay[0], this, () => CloseDialog(isCancel: false, immediately: true) );
            RaiseCityProjectDialogOpened(projectToDisplay[0]);
        }
    }

    private void Init()
    {
        camController = BusStopController.Instance.GetComponent<BusStopCameraController>();
        // Subscribed before SetView below so a view change raised there also fills the cells.
        this.Views.ViewChanged += new EventHandler(OnViewChanged);
        List<CityProject> projectToDisplay = CityProjectsManager.Instance.GetUnstartedDrainerProjects();
        // With three or more projects no view is set and the titles stay untouched.
        if (projectToDisplay.Count > 2)
        {
            Debug.LogError("More drainers created than there are UI slots");
            return;
        }
        else
        if (projectToDisplay.Count > 1)
        {
            this.Views.SetView((int)BusStopDialogState.DoubleDrainers);
        }
        else
        if (projectToDisplay.Count == 1)
        {
            this.Views.SetView((int)BusStopDialogState.SingleDrainerInSlot1);
        }
        else
        {
            this.Views.SetView((int)BusStopDialogState.NoDrainers);
        }

        if (_title != null)
            _title.text = ZLoc.T("Dialogs", "DrainerCityProject_title");

        if (_subTitle != null)
            _subTitle.text = GetProjectListText(projectToDisplay);
    }

    /// <summary>
    /// Builds the subtitle from the localized template matching the count; any count other than 1
    /// or 2, including 0, gives an empty string.
    /// </summary>
    private string GetProjectListText(List<CityProject> projectsToDisplay)
    {
        string fullString = string.Empty;
        if (projectsToDisplay.Count == 1)
        {
            fullString = ZLoc.T("Dialogs", "DrainerCityProject_subtitle", new Dictionary<string, object> { { "proName", GetSpecialistNameFromProject(projectsToDisplay[0]) } });
        }
        else if (projectsToDisplay.Count == 2)
        {
            fullString = ZLoc.T("Dialogs", "DrainerCityProject_subtitle_double", new Dictionary<string, object> { { "proName1", GetSpecialistNameFromProject(projectsToDisplay[0]) },
                                                                                                                   { "proName2", GetSpecialistNameFromProject(projectsToDisplay[1]) } });
        }
        return fullString;
    }

    /// <summary>
    /// The specialist name is the display name of the item in the project's first cost; a null
    /// project, null or empty costs, or a null first entry give an empty string.
    /// </summary>
    private string GetSpecialistNameFromProject(CityProject project)
    {
        if (project == null || project.Costs == null || project.Costs.Count == 0)
        {
            return string.Empty;
        }

        ProtoItemAmount protoItemAmount = project.Costs[0];
        if (protoItemAmount == null)
        {
            return string.Empty;
        }

        ProtoItem protoItem = SVProtoDatabase.GetDataByTypeAndId<ProtoItem>(protoItemAmount.item);
        return protoItem.GetItemName();
    }

    #endregion
}
