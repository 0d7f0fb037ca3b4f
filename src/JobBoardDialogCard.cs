/*
 * Shows one CityProject as a card on the job board. Init binds the project and the dialog,
 * subscribes OnSelected to the dialog's OnJobCardSelected delegate, and calls UpdateState, which
 * maps the project's state and the card's selection to a view of Views. OnViewChanged handles the
 * view controller's ViewChanged event: it fills the reward labels and icons of incomplete
 * projects, runs a once-per-second dismiss countdown for dismissed ones, and sets the category
 * icons. CityProject events mark the card for a refresh animation when its project finishes or has
 * its dismissal rushed, and that animation plays at the next Init.
 */
using System.Collections;
using UnityEngine;

public class JobBoardDialogCard : MonoBehaviour
{
    /// <summary>
    /// Each state is tied to a view of the controller, in an unselected and a selected variant.
    /// </summary>
    private enum CellState
    {
        Uncompleted = UIViewController.View1,
        CanBeCompleted = UIViewController.View2,
        SelectedUncompleted = UIViewController.View3,
        SelectedCanBeCompleted = UIViewController.View5,
        Dismissed = UIViewController.View6,
        SelectedDismissed = UIViewController.View7,
        InProgress = UIViewController.View8,
        SelectedInProgress = UIViewController.View9,
        Completed = UIViewController.View10,
        SelectedCompleted = UIViewController.View11
    }

    [UIViewControllerEnum(typeof(CellState))]
    public UIViewController Views;

    private const string CARD_IN_ANIMATION = "ui_orderboard_TileIn";
    private const string CARD_OUT_ANIMATION = "ui_orderboard_TileOut";

	[SerializeField]
	protected UISprite[] _projectIcons;
    [SerializeField]
    protected UILabel[] _orderRewardLabels;
    [SerializeField]
    protected UISprite[] _orderRewardSprites;
    [SerializeField]
    protected UILabel[] _scaledOrderRewardLabels;
    [SerializeField]
    protected UISprite[] _scaledOrderRewardSprites;
    [SerializeField]
    protected UILabel[] _dismissTimerLabels;

	/// <summary>
	/// The handlers below compare the project passed with their event against this field, so events
	/// about other projects are ignored.
	/// </summary>
	public CityProject CityProject;
    private bool _selected;
    private JobBoardDialog _jobBoardDialog;
    private Animation _animationComponent;
    /// <summary>
    /// Set when this card's project finishes or has its dismissal rushed; the next Init uses it to
    /// queue the out and in animations and then clears it.
    /// </summary>
    private bool _shouldPlayRefreshAnimation;

    private void Awake()
    {
        Views.ViewChanged += OnViewChanged;
        CityProject.CityProjectCompleteConfirmation += OnCityProjectCompleteConfirmationState;
        CityProject.CityProjectFinished += OnCityProjectCompleted;
        CityProject.CityProjectDismissRushed += HandleCityProjectDismissRushed;
        _animationComponent = gameObject.GetComponent<Animation>();
    }

    private void OnDestroy()
    {
        if (_jobBoardDialog != null)
        {
            _jobBoardDialog.OnJobCardSelected -= OnSelected;
        }
        Views.ViewChanged -= OnViewChanged;
        CityProject.CityProjectCompleteConfirmation -= OnCityProjectCompleteConfirmationState;
        CityProject.CityProjectFinished -= OnCityProjectCompleted;
        CityProject.CityProjectDismissRushed -= HandleCityProjectDismissRushed;
    }

    public void Init(CityProject project, JobBoardDialog jobBoardDialog)
    {
        if (_shouldPlayRefreshAnimation)
        {
            // PlayQueued runs the out animation and then the in animation, one after the other.
            _animationComponent.PlayQueued(CARD_OUT_ANIMATION);
            _animationComponent.PlayQueued(CARD_IN_ANIMATION);
            _shouldPlayRefreshAnimation = false;
        }

        CityProject = project;

        if (jobBoardDialog != null)
        {
            jobBoardDialog.OnJobCardSelected -= OnSelected;
        }

        _jobBoardDialog = jobBoardDialog;

        if (jobBoardDialog != null)
        {
            jobBoardDialog.OnJobCardSelected += OnSelected;
        }

        // The view is refreshed only after the project and the dialog are stored, because
        // UpdateState reads CityProject and _selected.
        UpdateState();
    }

    private void OnCityProjectCompleteConfirmationState(CityProject project)
    {
        if (project == CityProject)
        {
            // The confirmation event switches straight to the completed view without going through
            // UpdateState.
            CellState state = _selected ? CellState.SelectedCompleted : CellState.Completed;
            Views.SetView((int) state);
        }
    }

    public void UpdateState()
    {
        var cellState = CellState.Uncompleted;

        // With no project, the method returns before SetView, so the card keeps its current view.
        if (CityProject == null)
        {
            return;
        }

        // A state not matched below keeps the default Uncompleted view.
        if (CityProject.State == CityProject.CityProjectState.Incomplete)
        {
            if (CityProject.IsCompletable())
            {
                cellState = _selected ? CellState.SelectedCanBeCompleted : CellState.CanBeCompleted;
            }
            else
            {
                cellState = _selected ? CellState.SelectedUncompleted : CellState.Uncompleted;
            }
        }
        else if (CityProject.State == CityProject.CityProjectState.Dismissed)
        {
            cellState = _selected ? CellState.SelectedDismissed : CellState.Dismissed;
        }
        else if (CityProject.State == CityProject.CityProjectState.InProgress)
        {
            cellState = _selected ? CellState.SelectedInProgress : CellState.InProgress;
        }
        else if (CityProject.State == CityProject.CityProjectState.CompleteConfirmation || CityProject.State == CityProject.CityProjectState.Complete)
        {
            cellState = _selected ? CellState.SelectedCompleted : CellState.Completed;
        }

        Views.SetView((int) cellState);
    }

    private void OnCityProjectCompleted(CityProject project)
    {
        if (project == CityProject)
        {
            _shouldPlayRefreshAnimation = true;
        }
    }

    private void HandleCityProjectDismissRushed(int hcSpent, CityProject project)
    {
        if (project == CityProject)
        {
            _shouldPlayRefreshAnimation = true;
        }
    }

    private void OnViewChanged(object sender, System.EventArgs e)
    {
        if (CityProject == null)
        {
            return;
        }
        if (CityProject.State == CityProject.CityProjectState.Incomplete)
        {
            var rewardsSize = CityProject.Rewards.Count;
            // Rewards are written only when each label array pairs with its sprite array and there
            // are at least as many label slots as rewards. With 3 rewards and 4 slots, slots 0 to
            // 2 are filled and slot 3 keeps its earlier content.
            if (_orderRewardLabels.Length == _orderRewardSprites.Length && _scaledOrderRewardLabels.Length == _scaledOrderRewardSprites.Length && _orderRewardLabels.Length >= rewardsSize)
            {
                for (var i = 0; i < rewardsSize; i++)
                {
                    var itemAmount = CityProject.Rewards[i];
                    var itemAmountString = itemAmount.amount.ToString();
                    _orderRewardLabels[i].text = itemAmountString;
                    _scaledOrderRewardLabels[i].text = itemAmountString;
                    var protoItem = SVProtoDatabase.GetDataByTypeAndId<ProtoItem>(itemAmount.item);
                    UIHelper.SetIcon(_orderRewardSprites[i], protoItem.icon);
                    UIHelper.SetIcon(_scaledOrderRewardSprites[i], protoItem.icon);
                }
            }
        }
        else if (CityProject.State == CityProject.CityProjectState.Dismissed)
        {
            // Any countdown that is already running is stopped first, so the card runs only one.
            StopAllCoroutines();
            StartCoroutine(TimerUpdateCoroutine());
        }
		if (_projectIcons != null && CityProject != null)
		{
			for (int i = 0, count = _projectIcons.Length; i < count; i++)
			{
				UISprite projectIcon = _projectIcons[i];
				// The category's integer value indexes CATEGORY_ICONS, and every project icon
				// sprite gets the same icon.
				string projectIconString = ProtoCityProject.CATEGORY_ICONS[(int)CityProject.Data.category];
				UIHelper.SetIcon(projectIcon, projectIconString);
			}
		}
    }

    private IEnumerator TimerUpdateCoroutine()
    {
        while (true)
        {
            long secondsToDismissed = CityProject.SecondsTilDismissed();
            for (int i = 0, count = _dismissTimerLabels.Length; i < count; i++)
            {
                // The remaining seconds are cast to int for formatting, and every dismiss label
                // shows the same text.
                _dismissTimerLabels[i].text = SVTime.SecondsAsFormattedString((int) secondsToDismissed);
            }
            yield return new WaitForSeconds(1f);
            // The check comes after the wait, so a value of 0 or less is shown for one second
            // before the loop ends; starting at 2, the labels show 2, 1 and 0.
            if (secondsToDismissed <= 0)
            {
                break;
            }
        }
    }

    private void OnSelected(JobBoardDialogCard card)
    {
        // Every subscribed card receives the selected card, and only the card that matches sets
        // _selected; the others clear it and refresh.
        _selected = (card == this);
        UpdateState();
    }

    public void OnSelect()
    {
        // Selecting a card that is already selected plays no sound and raises no event.
        if (!_selected)
        {
            SVEngineNotifications.RaiseSound("sndUIMove");
            JobBoardDialog.RaiseJobBoardDialogViewJob(CityProject);

            // The delegate is null when no card has subscribed, so it is checked before the call.
            if (_jobBoardDialog != null && _jobBoardDialog.OnJobCardSelected != null)
            {
                _jobBoardDialog.OnJobCardSelected(this);
            }
        }
    }
}
