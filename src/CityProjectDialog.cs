/*
 * Shows one city project in a dialog and keeps it in step with the game while it is open.
 * OpenEventDialog opens the prefab through SVUIManager, then fills the title, icon, description,
 * rewards, costs and navigation buttons from the project. A timed project also gets a countdown
 * that closes the dialog when its time runs out. Button clicks go to the per-instance
 * InitiateStart and InitiateDismiss listeners and to static events that report on every project
 * dialog. DialogAwake subscribes to button, project-list, touch and dialog notifications, and
 * DialogDestroyed removes the same subscriptions after raising the closed event.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using Wellezo.Dravalin.ZLocalization;

/// <summary>
/// CityProjectDialog is the controller for the CityProjectDialog prefab. It displays a prompt for a CityProject
/// to the user and has an ok button that calls the project initiation method along with a cancel button to dismiss 
/// the dialog.
/// </summary>

public class CityProjectDialog : CityUIDialog
{
	public const string DIALOG_PREFAB_NAME = "CityProjectDialog";
	private const string STAT_PHYLUM = "city_event";

	// Labels
	[SerializeField] protected UILabel[] _eventTitleLabel;
	[SerializeField] protected UILabel _eventDescriptionLabel;
	[SerializeField] protected UILabel _rewardsLabel;

	// UI Layout
	[SerializeField] protected GameObject[] _topContainerBackground;

	// UIGrids
	[SerializeField] protected CityUIGrid[] _rewardsGrid;

	// Buttons
	[SerializeField] protected SVButtonCallDelegate _startButtonDelegate;
	[SerializeField] protected SVButtonCallDelegate _dismissButtonDelegate;
	[SerializeField] protected SVButtonCallDelegate _nextButtonDelegate;
	[SerializeField] protected SVButtonCallDelegate _previousButtonDelegate;

	//Containers
	[SerializeField] protected CityUIGrid _costsGrid;
	[SerializeField] protected GameObject _regularDismissContainer;

	[SerializeField] protected UISprite _iconSprite;

	// Timer
	[SerializeField] protected UILabel _timedLabel;

	//npc
	[SerializeField] protected CityUI3DModelContainer _npcModel = null;
	[SerializeField] protected AnimationClip _idleClip;

	//TweenScale
	[SerializeField] protected TweenScale _startButtonTweenScale = null;

	//pushback
	[SerializeField] protected UISprite _pushbackIcon;

	public CityProject cityProject { get; private set; }

	//events from other commands project related		
	public static event CityProject.CityProjectAction CityProjectDialogOpened;
	public static event CityProject.CityProjectAction CityProjectDialogClosed;
	public static event CityProject.CityProjectAction CityProjectDialogBackClicked;
	public static event CityProject.CityProjectAction CityProjectDialogNextClicked;
	public static event CityProject.CityProjectAction CityProjectDialogStartClicked;
	public static event CityProject.CityProjectAction CityProjectDialogDismissClicked;

	private CityProjectType _type = CityProjectType.Normal;

	/// <summary>
	/// Each Raise helper invokes its static event only when something has subscribed, since
	/// invoking a null delegate would throw. The events are static, so their subscribers hear about
	/// every CityProjectDialog rather than one instance.
	/// </summary>
	public static void RaiseCityProjectDialogOpened(CityProject project)
	{
		if (CityProjectDialogOpened != null)
		{
			CityProjectDialogOpened(project);
		}
	}
	
	public static void RaiseCityProjectDialogClosed(CityProject project)
	{
		if (CityProjectDialogClosed != null)
		{
			CityProjectDialogClosed(project);
		}
	}

	public static void RaiseNextClicked(CityProject project)
	{
		if (CityProjectDialogNextClicked != null)
		{
			CityProjectDialogNextClicked(project);
		}
	}

	public static void RaiseBackClicked(CityProject project)
	{
		if (CityProjectDialogBackClicked != null)
		{
			CityProjectDialogBackClicked(project);
		}
	}

	public static void RaiseStartClicked(CityProject project)
	{
		if (CityProjectDialogStartClicked != null)
		{
			CityProjectDialogStartClicked(project);
		}
	}

	public static void RaiseDismissClicked(CityProject project)
	{
		if (CityProjectDialogDismissClicked != null)
		{
			CityProjectDialogDismissClicked(project);
		}
	}

    /// <summary>
    /// Zoom value the RTS camera returns to when the last project dialog goes away. It stays 0
    /// unless a caller sets it, and 0 or below skips the camera restore in DialogDestroyed.
    /// </summary>
    public float OriginalZoom { get; set; }

	#region delegates and events to raise
	public delegate void ButtonDelegate();

	public event ButtonDelegate InitiateStart;
	public event ButtonDelegate InitiateDismiss;
	#endregion

	public static CityProjectDialog OpenEventDialog(CityProject project)
	{
		CityProjectDialog retDialog = SVUIManager.Instance.OpenDialogByProtoIdAndGetComponent<CityProjectDialog>(CityProjectDialog.DIALOG_PREFAB_NAME);

		retDialog.InitializeWithCityProject(project);

		return retDialog;
	}

	/// <summary>
	/// The project and its type are stored before the view updates because those updates index
	/// label, grid and background arrays by _type. The opened event is raised only after all views
	/// are filled.
	/// </summary>
	private void InitializeWithCityProject(CityProject project)
	{
		cityProject = project;
		_type = project.Type;

		UpdateTopView();
		UpdateBottomView();
		UpdateCostsView();
		UpdateNextAndPreviousButton();
		RaiseCityProjectDialogOpened(cityProject);

		// Only timed projects run the countdown coroutine; UpdateTopView hides _timedLabel for
		// every other type.
		if (_type == CityProjectType.Timed)
		{
			StartCoroutine(TimerUpdateCoroutine());
		}
	}

	#region Dialog Lifetime

	/// <summary>
	/// Each subscription made here is removed one for one in DialogDestroyed. A new subscription
	/// needs a matching removal there, or the static events keep calling into this destroyed
	/// dialog.
	/// </summary>
	protected override void DialogAwake()
	{
		_startButtonDelegate.Clicked += RaiseInitiateStart;
		_dismissButtonDelegate.Clicked += RaiseInitiateDismiss;
		_nextButtonDelegate.Clicked += OnNextClicked;
		_previousButtonDelegate.Clicked += OnPreviousClicked;

		CityProjectsManager.CityProjectCreated += OnProjectCreated;
		CityProjectsManager.CityProjectDeleted += OnProjectDeleted;

		SVGameNotifications.TouchedEntity += OnTouchedEntity;
        SVGameNotifications.TouchedGameboard += OnTouchedGameboard;

		SVDialog.DialogFinishOpening += HandleDialogFinishOpening;

        HUDTweenManager.RaiseReset(HUDTweenType.DisperseAll);
        HUDTweenManager.RaiseTween(HUDTweenType.DisperseAll);

        // Guitar picks stay disabled while the dialog is up, and CityProjectDialogClosing turns
        // them back on.
        SVGuitarPickManager.Instance.SetPicksEnabled(false);

        SVDialog.DialogClosing += CityProjectDialogClosing;
	}

	protected override void DialogDestroyed()
	{
		RaiseCityProjectDialogClosed(cityProject);
        
		_startButtonDelegate.Clicked -= RaiseInitiateStart;
		_dismissButtonDelegate.Clicked -= RaiseInitiateDismiss;
		_nextButtonDelegate.Clicked -= OnNextClicked;
		_previousButtonDelegate.Clicked -= OnPreviousClicked;

		CityProjectsManager.CityProjectCreated -= OnProjectCreated;
		CityProjectsManager.CityProjectDeleted -= OnProjectDeleted;

		SVGameNotifications.TouchedEntity -= OnTouchedEntity;
        SVGameNotifications.TouchedGameboard -= OnTouchedGameboard;

		// If the dialog is destroyed before it finishes opening, this removal is what drops the
		// DialogFinishOpening subscription.
		SVDialog.DialogFinishOpening -= HandleDialogFinishOpening;

        SVDialog.DialogClosing -= CityProjectDialogClosing;

        // HUD and camera are restored only when no other dialog with this prefab name is open, so
        // a project dialog that replaces this one keeps the HUD dispersed and the camera where it
        // is.
        if (!SVUIManager.Instance.IsDialogOpen(DIALOG_PREFAB_NAME))
        {
            HUDTweenManager.RaiseReset(HUDTweenType.DisperseAll);

            if (OriginalZoom > 0f)
            {
                SVRTSCameraController rtsCamera = SVBaseCameraController.GetActiveCamera<SVRTSCameraController>();
                if (rtsCamera != null)
                {
                    // The camera keeps its current focus point and only changes distance, moving
                    // to the distance for OriginalZoom over 0.5 seconds.
                    Vector3 target = rtsCamera.focusTarget;
                    rtsCamera.FocusAtLocation(target, rtsCamera.GetDistanceForZoomValue(OriginalZoom), 0.5f);
                }
            }
        }
	}

    /// <summary>
    /// This handles DialogClosing for any dialog, not just this one, because the dialog argument is
    /// not checked.
    /// </summary>
    private void CityProjectDialogClosing(SVDialog d, bool b)
    {
        SVGuitarPickManager.Instance.SetPicksEnabled(true);
    }

	/// <summary>
	/// Refreshes the countdown once a second. A remaining time of 0 is still shown and waited on,
	/// and only a negative value closes the dialog and ends the loop, so the label shows 2, 1, 0
	/// and then the dialog closes on the next check.
	/// </summary>
	private IEnumerator TimerUpdateCoroutine()
	{
		while (true)
		{
			long secondsTilSelfDestruct = cityProject.SecondsTilSelfDestruct();

            if (secondsTilSelfDestruct >= 0)
            {
                _timedLabel.text = SVTime.SecondsAsFormattedString((int)secondsTilSelfDestruct);
                yield return new WaitForSeconds(1.0f);
            }
            else
            {
                CloseDialog();   
                break;
            }
		}
	}
	#endregion

	#region Dialog Utilities

	/// <summary>
	/// Acts only for this dialog: the reference check ignores notifications about other dialogs,
	/// and the handler removes itself after the first match.
	/// </summary>
	private void HandleDialogFinishOpening(SVDialog dialog)
	{
        if (dialog == this)
        {
            CreatePeepUI3DModel();
        
            SVDialog.DialogFinishOpening -= HandleDialogFinishOpening;
        }
	}

	private void CreatePeepUI3DModel()
	{
	}

    private ProtoPeep GetProtoPeep()
    {
		ProtoPeep retPeep = null;

		if (cityProject.Type == CityProjectType.Normal || cityProject.Type == CityProjectType.Timed)
		{
			retPeep = cityProject.MyPeep.GetComponent<Peep>().PeepData;
		}
		else if (cityProject.Type == CityProjectType.Pushback)
		{	
			ProtoPushbackCityProject protoEvent = cityProject.Data as ProtoPushbackCityProject;
			if (protoEvent != null)
			{	
				string peepString = null;

				switch(protoEvent.pushbackType)
				{
				case PushbackType.Fire:
					peepString = "peep_adultMaleGeneric_police";
					break;
				case PushbackType.Medical:
					peepString = "peep_adultMaleGeneric_emt";
					break;
				case PushbackType.Police:
					peepString = "peep_adultMaleGeneric_police";
					break;
				case PushbackType.Repair:
					peepString = "peep_adultMaleGeneric_foreman";
					break;
				default:
					break;
				}
		
				retPeep = SVProtoDatabase.GetDataByTypeAndId<ProtoPeep>(peepString);
			}
		}

		return retPeep;
	}

	/// <summary>
	/// Shows the icon for the pushback kind, using the enum's numeric value as an index into
	/// ProtoPushbackCityProject.ICONS. A value at or past the end of that array, or data that is
	/// not pushback data, leaves the icon unchanged.
	/// </summary>
	private void UpdatePushbackIcon()
	{
		if (_pushbackIcon != null)
		{
			ProtoPushbackCityProject protoEvent = cityProject.Data as ProtoPushbackCityProject;
			string iconName = null;

			if (protoEvent != null)
			{	
				int typeIndex = (int)protoEvent.pushbackType;

				if (typeIndex < ProtoPushbackCityProject.ICONS.Length)
				{
					iconName = ProtoPushbackCityProject.ICONS[typeIndex];
					
					UIHelper.SetIcon(_pushbackIcon, iconName);
				}
			}		
		}
	}

	/// <summary>
	/// Normal projects always show the heart icon, and other types show the icon named by their
	/// data. The three top backgrounds are matched by position (0 for Normal, 1 for Pushback, 2 for
	/// Timed), so any other type shows none of them.
	/// </summary>
	private void UpdateTopView()
	{
		string iconName = cityProject.Type != CityProjectType.Normal ? cityProject.Data.iconName : "icon_heart";

		UIHelper.SetIcon(_iconSprite, iconName);
	        
		_timedLabel.gameObject.SetActive(_type == CityProjectType.Timed);
		_topContainerBackground[0].SetActive(_type == CityProjectType.Normal);	
		_topContainerBackground[1].SetActive(_type == CityProjectType.Pushback);	
		_topContainerBackground[2].SetActive(_type == CityProjectType.Timed);	
		
		string description_key = null;
		
		switch(cityProject.Type)
		{
		case CityProjectType.Normal:
			description_key = "NormalCityProject_description";
			break;
		case CityProjectType.Pushback:
			description_key = "PushbackCityProject_description";
			break;
		case CityProjectType.Timed:
			description_key = "TimedCityProject_description";
			break;
		}
		
		_eventDescriptionLabel.text =  LocHelper.TDialog(description_key);	
		
		if (cityProject.Type == CityProjectType.Pushback)
		{
			UpdatePushbackIcon();
		}
	}

	/// <summary>
	/// The title label and rewards grid are picked from their arrays by the numeric value of _type,
	/// so each array needs an entry for every type value that can reach this dialog.
	/// </summary>
	private void UpdateBottomView()
	{
		_rewardsLabel.text = ZLoc.T2("Dialogs", "CityProjects_RewardsTitle");
		_eventTitleLabel[(int)_type].text = cityProject.Data.GetItemName();

		Transform childToDestroy;

		// Destroy loot children
		while (_rewardsGrid[(int)_type].transform.childCount > 0)
		{
			// Unparenting each child lowers childCount at once, so the loop ends without waiting
			// for the destroy to take effect.
			childToDestroy = _rewardsGrid[(int)_type].transform.GetChild(0);
			childToDestroy.parent = null;
			NGUITools.Destroy(childToDestroy.gameObject);
		}

		for (int i = 0; i < cityProject.Rewards.Count; i++)
		{
			ProtoItemAmount protoCost = cityProject.Rewards[i];
			UIGridCellWidget containerObject = NGUITools.AddChild<UIGridCellWidget>(_rewardsGrid[(int)_type].gameObject);
			containerObject.SetBufferSizes(20, 20);
			
			GameObject costDisplayGameObject = NGUITools.AddChild(containerObject.gameObject, UIPrefabHelper.CostDisplayPrefab);
			GenericCostDisplay costDisplay = costDisplayGameObject.GetComponent<GenericCostDisplay>();
			costDisplay.SetContainerWidget(containerObject);
			costDisplay.WillUseUnmetColor = false;

			int oldAmount = protoCost.amount;
			
			if (protoCost.item == "Hearts")
			{
				// Heart rewards are scaled by the total global HEARTS area-of-effect bonus, read
				// as a percentage. A bonus of 25 gives 1 + 25 × 0.01 = 1.25, so 40 hearts show as
				// RoundToInt(50.0) = 50.
				float bonusMultiplier = 1f + AreaOfEffectManager.GetTotalGlobalBonus(AreaOfEffectType.HEARTS) * (float)1e-2;
				protoCost.amount = Mathf.RoundToInt((float)oldAmount * bonusMultiplier);
			}
			
			costDisplay.InitWithCost(protoCost, true);

			//restore to unmodified value. This is a temp modification.
			protoCost.amount = oldAmount;
		}

		// Only Normal and Drainer projects show the dismiss button; every other type hides it.
		bool dismissButtonContainerIsVisible = _type == CityProjectType.Normal || _type == CityProjectType.Drainer;
		_dismissButtonDelegate.gameObject.SetActive(dismissButtonContainerIsVisible);

		// The start button's scale tween runs only when InventoryHelper.CheckItems returns true
		// for the project's costs.
		bool disableStartButton = InventoryHelper.CheckItems(cityProject.Costs);
		_startButtonTweenScale.enabled = disableStartButton;
	}

	/// <summary>
	/// Rebuilds the costs grid from cityProject.Costs. Unlike the rewards, this is one grid for all
	/// types, and amounts are shown as stored with no bonus applied.
	/// </summary>
	private void UpdateCostsView()
	{
		Transform childToDestroy;

		// Destroy loot children
		while (_costsGrid.transform.childCount > 0)
		{
			childToDestroy = _costsGrid.transform.GetChild(0);
			childToDestroy.parent = null;
			NGUITools.Destroy(childToDestroy.gameObject);
		}

		for (int i = 0; i < cityProject.Costs.Count; i++)
		{
			ProtoItemAmount protoCost = cityProject.Costs[i];
			UIGridCellWidget containerObject = NGUITools.AddChild<UIGridCellWidget>(_costsGrid.gameObject);
			containerObject.SetBufferSizes(20, 20);
			
			GameObject costDisplayGameObject = NGUITools.AddChild(containerObject.gameObject, UIPrefabHelper.CostDisplayPrefab);
			GenericCostDisplay costDisplay = costDisplayGameObject.GetComponent<GenericCostDisplay>();
			costDisplay.SetContainerWidget(containerObject);
			costDisplay.InitWithCost(protoCost, false);
		}
	}

	/// <summary>
	/// Each navigation button is shown only when CityProjectsManager reports a neighbour in that
	/// direction. This runs again whenever a project is created or deleted, so the buttons track
	/// the current project list.
	/// </summary>
	private void UpdateNextAndPreviousButton()
	{
		if (_nextButtonDelegate != null)
		{
			CityProject nextProject = CityProjectsManager.Instance.GetNextProject(cityProject);
			_nextButtonDelegate.gameObject.SetActive(nextProject != null);
		}

		if (_previousButtonDelegate != null)
		{
			CityProject previousProject = CityProjectsManager.Instance.GetPreviousProject(cityProject);
			_previousButtonDelegate.gameObject.SetActive(previousProject != null);
		}
	}
	#endregion

	#region Button Handlers
	/// <summary>
	/// Fires the instance listeners once and then clears them, so further taps do nothing. The
	/// static start event is raised only when an instance listener existed.
	/// </summary>
	protected void RaiseInitiateStart(object sender, EventArgs e)
	{
		if (InitiateStart != null)
		{
			InitiateStart();
			RaiseStartClicked(cityProject);
			InitiateStart = null;
		}
	}

	protected void RaiseInitiateDismiss(object sender, EventArgs e)
	{
		if (InitiateDismiss != null)
		{
			InitiateDismiss();
			RaiseDismissClicked(cityProject);
			InitiateDismiss = null;
		}
	}

	/// <summary>
	/// Closes this dialog and opens the neighbouring project's own dialog in its place. The
	/// next-clicked event is raised even when there is no neighbour, and always carries the project
	/// this dialog showed.
	/// </summary>
	protected void OnNextClicked(object sender, EventArgs e)
	{
		CityProject nextProject = CityProjectsManager.Instance.GetNextProject(cityProject);
		if (nextProject != null)
		{
			CloseDialog();
			nextProject.OpenCityProjectDialog();
			GeneralGameEventsUIManager.ForceUISwallowedTouch();
		}

		RaiseNextClicked(cityProject);
	}

	protected void OnPreviousClicked(object sender, EventArgs e)
	{
		CityProject previousProject = CityProjectsManager.Instance.GetPreviousProject(cityProject);
		if (previousProject != null)
		{
			CloseDialog();
			previousProject.OpenCityProjectDialog();
			GeneralGameEventsUIManager.ForceUISwallowedTouch();
		}
		
		RaiseBackClicked(cityProject);
	}

	private void OnProjectCreated(CityProject project)
	{
		UpdateNextAndPreviousButton();
	}

	/// <summary>
	/// Deleting the shown project closes the dialog. Deleting any other project can change which
	/// neighbours exist, so only the navigation buttons are refreshed.
	/// </summary>
	private void OnProjectDeleted(CityProject project)
	{
		if (this.cityProject == project)
		{
			CloseDialog();
		}
		else
		{
			UpdateNextAndPreviousButton();
		}
	}

	private void OnTouchedGameboard(SVGestureEvent gesture)
	{
		CloseDialog();
	}

	/// <summary>
	/// Any touch closes the dialog, except that a pushback project stays open when the touch was
	/// swallowed by its own target building.
	/// </summary>
	private void OnTouchedEntity(SVGestureEvent gesture, GameObject swallowedBy)
	{
		if (cityProject.Type == CityProjectType.Pushback && swallowedBy == cityProject.TargetBuilding)
		{
			return;
		}

		CloseDialog();
	}
	#endregion
}
