/*
 * The detail panel for the job card chosen on the job board. Init stores the project and the
 * dialog, plays a queued refresh animation if one is pending, and picks one of five views from the
 * project's state. OnViewChanged rebuilds the cost and reward grids, the title, the icon and the
 * complete buttons, but only when the view or the project differs from the last rebuild. A
 * dismissed project gets a countdown coroutine instead of a reward list. The button handlers
 * dismiss after a confirmation, rush a dismissal, start the project, show a flyout when completing
 * is disabled, or collect rewards; static event listeners keep the view and the complete buttons
 * current.
 */
using System.Collections;
using UnityEngine;

public class JobBoardDialogSelectedJob : MonoBehaviour
{
    private enum SelectedCellState
    {
        Unselected = UIViewController.View1,
        Selected = UIViewController.View2,
        SelectedDismissed = UIViewController.View3,
        SelectedJobInProgress = UIViewController.View4,
        ReadyToCollect = UIViewController.View5
    }

    private const string CARD_IN_ANIMATION = "ui_orderboard_DoneCardIn";
    private const string CARD_OUT_ANIMATION = "ui_orderboard_DoneCardOut";

    [SerializeField]
    protected Animation _animationComponent;
    [SerializeField]
    protected UISprite _projectIcon;
    [SerializeField]
    protected UILabel _titleLabel;
    [SerializeField]
    protected UIGrid _jobCostsGrid;
    [SerializeField]
    protected UIGrid _jobRewardsGrid;
    [SerializeField]
    protected GameObject _costCellPrefab;
    [SerializeField]
    protected GameObject _rewardCellPrefab;
    [SerializeField]
    protected UILabel _timerLabel;
    [SerializeField]
    protected UILabel _rushCostLabel;
    [SerializeField]
    protected UIButton _completeButton;
    [SerializeField]
    protected UIButton _dismissRushButton;
    [SerializeField]
    protected UIButton _disabledCompleteButton;
    [SerializeField]
    protected UILabel _completeLabel;

    private JobBoardDialog _jobBoardDialog;
    private CityProject _lastCityProject;
    /// <summary>
    /// Together with _lastCityProject, this records the last rebuild, so a repeated view change
    /// with the same view and project does not rebuild the grids.
    /// </summary>
    private int _lastViewState;

    [UIViewControllerEnum(typeof(SelectedCellState))]
    public UIViewController Views;
    private bool _shouldPlayRefreshAnimation;

    public CityProject CityProject { get; private set; }

    private void Awake()
    {
        Views.ViewChanged += OnViewChanged;
        CityProjectsManager.CanCompleteNormalCityProjectChanged += HandleCanCompleteNormalCityProjectChanged;
        CityProject.CityProjectCompleteConfirmation += OnCityProjectCompleteConfirmationState;
        CityProject.CityProjectFinished += OnCityProjectCompleted;
    }

    private void OnDestroy()
    {
        Views.ViewChanged -= OnViewChanged;
        CityProjectsManager.CanCompleteNormalCityProjectChanged -= HandleCanCompleteNormalCityProjectChanged;
        CityProject.CityProjectCompleteConfirmation -= OnCityProjectCompleteConfirmationState;
        CityProject.CityProjectFinished -= OnCityProjectCompleted;
    }

    private void HandleCanCompleteNormalCityProjectChanged(bool canComplete)
    {
        // Acts only after the first-time tutorial is complete and when the complete button is
        // assigned. When the cooldown experiment is on, the value passed in is replaced by
        // CanCompleteNormalEvent; otherwise the enabled complete button is always shown.
        if (GoalsManager.Instance.FTUEComplete() && _completeButton != null)
        {
            if (CityProjectsManager.Instance.CityProjectDataTables.experimentEventsUseCooldown)
            {
                canComplete = CityProjectsManager.Instance.CanCompleteNormalEvent();
                _completeButton.gameObject.SetActive(canComplete);
                _disabledCompleteButton.gameObject.SetActive(!canComplete);
            }
            else
            {
                _completeButton.gameObject.SetActive(true);
                _disabledCompleteButton.gameObject.SetActive(false);
            }
        }
    }

    private void OnCityProjectCompleteConfirmationState(CityProject project)
    {
        if (project == CityProject)
        {
            // A confirmation for the shown project switches straight to the collect view.
            SelectedCellState state = SelectedCellState.ReadyToCollect;
            Views.SetView((int) state);
        }
    }

    private void OnCityProjectCompleted(CityProject project)
    {
        if (project == CityProject)
        {
            _shouldPlayRefreshAnimation = true;
        }
    }

    public void Init(CityProject cityProject, JobBoardDialog dialog)
    {
        if (_shouldPlayRefreshAnimation)
        {
            _animationComponent.PlayQueued(CARD_OUT_ANIMATION);
            _animationComponent.PlayQueued(CARD_IN_ANIMATION);
            _shouldPlayRefreshAnimation = false;
        }

        CityProject = cityProject;
        _jobBoardDialog = dialog;
        // A null project gives Unselected; a project in any state not matched below keeps
        // Selected.
        SelectedCellState cellState = SelectedCellState.Unselected;
        if (cityProject != null)
        {
            cellState = SelectedCellState.Selected;
            if (cityProject.State == CityProject.CityProjectState.Dismissed)
            {
                cellState = SelectedCellState.SelectedDismissed;
            }
            else if (cityProject.State == CityProject.CityProjectState.InProgress)
            {
                cellState = SelectedCellState.SelectedJobInProgress;
            }
            else if (cityProject.State == CityProject.CityProjectState.CompleteConfirmation)
            {
                cellState = SelectedCellState.ReadyToCollect;
            }
        }

        Views.SetView((int) cellState);
        // Turned back on at every Init, because OnDismissRush turns it off.
        _dismissRushButton.isEnabled = true;
    }

    public void OnDismiss()
    {
        // The action runs only after the player confirms: the event is raised, the project handles
        // the dismiss, the panel shows the dismissed view, and the dialog refreshes its selected
        // card, in that order.
        SVGenericDialog.OpenLocalized("Orderboard_Dismiss_Title", "Orderboard_Dismiss_Body", "Orderboard_Dismiss_Confirm", (() =>
        {
            JobBoardDialog.RaiseDismissClicked(CityProject);
            CityProject.DismissClickedHandler();
            Views.SetView((int) SelectedCellState.SelectedDismissed);
            _jobBoardDialog.UpdateSelectedCard();
        }));
    }

    public void OnDismissRush()
    {
        CityProject.RushDismissProject();
        _shouldPlayRefreshAnimation = true;
        // The rush button stays disabled until the next Init turns it back on, and that Init also
        // plays the refresh animation.
        _dismissRushButton.isEnabled = false;
    }

    public void OnComplete()
    {
        // Nothing happens when a normal event cannot be completed. Otherwise the dialog is closed
        // and the reference to it cleared before the project's start handler runs.
        if (CityProjectsManager.Instance.CanCompleteNormalEvent())
        {
            JobBoardDialog.RaiseStartClicked(CityProject);
            _jobBoardDialog.CloseDialog(false, false);
            _jobBoardDialog = null;
            CityProject.StartProjectClickHandler();
        }
    }

    public void OnDisabledCompleteClicked()
    {
        string message = LocHelper.TDialog("OrderBoard_FlyoutText");
        // The flyout spawns at Vector2.zero and lasts 3.5 seconds.
        SVFlyOffTextManager.Instance.SpawnText(message, Vector2.zero, 3.5f, Color.white, false);
    }

    public void OnCollect()
    {
        // The rewards grid's position is stored on JobBoardController before PickClickHandler is
        // called.
        JobBoardController.Instance.RewardSpawnWorldPosition = _jobRewardsGrid.transform.position;
        CityProject.PickClickHandler();
    }

    private IEnumerator TimerUpdateCoroutine()
    {
        while (true)
        {
            long secondsToDismissed = CityProject.SecondsTilDismissed();
            _timerLabel.text = SVTime.SecondsAsFormattedString((int) secondsToDismissed);
            _rushCostLabel.text = CityProject.GetRushDismissCost().ToString();
            yield return new WaitForSeconds(1f);
            if (secondsToDismissed <= 0)
            {
                // The loop does not end by itself at zero. If this SetView raises ViewChanged with
                // a new view, StopAllCoroutines in OnViewChanged ends the loop.
                Views.SetView((int) SelectedCellState.Unselected);
            }
        }
    }

    private void OnViewChanged(object sender, System.EventArgs e)
    {
        if (_lastViewState != Views.CurrentView || _lastCityProject != CityProject)
        {
            _lastViewState = Views.CurrentView;
            _lastCityProject = CityProject;
            // Stops a dismiss countdown left over from the previous project or view.
            StopAllCoroutines();
            if (_jobCostsGrid != null && _jobRewardsGrid != null)
            {
                foreach (Transform child in _jobCostsGrid.gameObject.transform)
                {
                    Destroy(child.gameObject);
                }
                // Destroy takes effect later in the frame, so the children are also detached. This
                // way the grids no longer hold the old cells when the new ones are added and
                // Reposition runs.
                _jobCostsGrid.gameObject.transform.DetachChildren();
                foreach (Transform child in _jobRewardsGrid.gameObject.transform)
                {
                    Destroy(child.gameObject);
                }
                _jobRewardsGrid.gameObject.transform.DetachChildren();
                if (CityProject != null)
                {
                    _titleLabel.text = CityProject.Data.GetItemName();
                    // Costs are listed only for Incomplete and InProgress projects. Rewards are
                    // also listed for CompleteConfirmation, and a Dismissed project gets the
                    // countdown instead.
                    if (CityProject.State == CityProject.CityProjectState.Incomplete || CityProject.State == CityProject.CityProjectState.InProgress)
                    {
                        for (int i = 0, count = CityProject.Costs.Count; i < count; i++)
                        {
                            var cost = CityProject.Costs[i];
                            GameObject cellObject = NGUITools.AddChild(_jobCostsGrid.gameObject, _costCellPrefab);
                            _jobCostsGrid.AddChild(cellObject.transform);
                            GenericCostDisplay costDisplay = cellObject.GetComponent<GenericCostDisplay>();
                            costDisplay.InitWithCost(cost);
                        }
                    }
                    if (CityProject.State == CityProject.CityProjectState.Incomplete || CityProject.State == CityProject.CityProjectState.InProgress || CityProject.State == CityProject.CityProjectState.CompleteConfirmation)
                    {
                        for (int i = 0, count = CityProject.Rewards.Count; i < count; i++)
                        {
                            var cost = CityProject.Rewards[i];
                            GameObject cellObject = NGUITools.AddChild(_jobRewardsGrid.gameObject, _rewardCellPrefab);
                            _jobRewardsGrid.AddChild(cellObject.transform);
                            JobBoardRewardCell rewardCell = cellObject.GetComponent<JobBoardRewardCell>();
                            rewardCell.Init(cost);
                        }
                    }
                    else if (CityProject.State == CityProject.CityProjectState.Dismissed)
                    {
                        StartCoroutine(TimerUpdateCoroutine());
                    }
                    string projectIconString = ProtoCityProject.CATEGORY_ICONS[(int) CityProject.Data.category];
                    UIHelper.SetIcon(_projectIcon, projectIconString);
                    // Button visibility is worked out again at each rebuild from
                    // CanCompleteNormalEvent alone, without the tutorial check used in
                    // HandleCanCompleteNormalCityProjectChanged.
                    bool canCompleteEvent = CityProjectsManager.Instance.CanCompleteNormalEvent();
                    _completeButton.gameObject.SetActive(canCompleteEvent);
                    _disabledCompleteButton.gameObject.SetActive(!canCompleteEvent);
                }
                // Both grids are repositioned even with no project, when they are left empty.
                _jobCostsGrid.Reposition();
                _jobRewardsGrid.Reposition();
            }
        }
    }
}
