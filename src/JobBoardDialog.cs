using System;
using System.Collections.Generic;
using UnityEngine;

using System.Linq;

/// <summary>
/// Dialog listing active normal projects as cards and showing the selected one; it raises static
/// events so other systems can follow viewing, opening, closing and button clicks.
/// </summary>
public class JobBoardDialog : CityUIDialog
{
    private const string DIALOG_PROTO_ID = "OrderBoardDialog";

    /// <summary>
    /// Set before the dialog exists and cleared only in OnDestroy.
    /// </summary>
    public static bool Opened;
    [SerializeField]
    protected GameObject _jobBoardDialogCardPrefab;
    [SerializeField]
    protected UIGrid _jobBoardDialogCardsGrid;
    [SerializeField]
    protected JobBoardDialogSelectedJob jobBoardDialogSelectedJob;
    private JobBoardDialogCard nextCard;

    private List<JobBoardDialogCard> _jobBoardDialogCards = new List<JobBoardDialogCard>();

    #region Events

    public Action<JobBoardDialogCard> OnJobCardSelected;

    /// <summary>
    /// Fires when a project is viewed on the UI, this should be equivalent to when it becomes available on the UI to be selected.
    /// </summary>
    public static event CityProject.CityProjectAction JobBoardDialogViewJob;
    /// <summary>
    /// Fires when the Job Board Dialog is opened.
    /// </summary>
    public static event CityProject.CityProjectAction JobBoardDialogOpened;
    /// <summary>
    /// Fires when the Job Board Dialog is closed, but using the CityProject for whichever selected job is shown when the dialog closes.
    /// </summary>
    public static event CityProject.CityProjectAction JobBoardDialogClosed;
    /// <summary>
    /// Fires when the user clicks the start button of the selected job.
    /// </summary>
    public static event CityProject.CityProjectAction JobBoardDialogStartClicked;
    /// <summary>
    /// Fires when the user clicks the dismiss button of the selected job.
    /// </summary>
    public static event CityProject.CityProjectAction JobBoardDialogDismissClicked;
    public static void RaiseJobBoardDialogViewJob(CityProject project)
    {
        if (JobBoardDialogViewJob != null)
        {
            JobBoardDialogViewJob(project);
        }
    }
    public static void RaiseJobBoardDialogOpened(CityProject project)
    {
        if (JobBoardDialogOpened != null)
        {
            JobBoardDialogOpened(project);
        }
    }
    public static void RaiseJobBoardDialogClosed(CityProject project)
    {
        if (JobBoardDialogClosed != null)
        {
            JobBoardDialogClosed(project);
        }
    }
    public static void RaiseStartClicked(CityProject project)
    {
        if(JobBoardDialogStartClicked != null)
        {
            JobBoardDialogStartClicked(project);
        }
    }
    public static void RaiseDismissClicked(CityProject project)
    {
        if(JobBoardDialogDismissClicked != null)
        {
            JobBoardDialogDismissClicked(project);
        }
    }

    #endregion

    public static JobBoardDialog Open()
    {
        Opened = true;
        JobBoardDialog dialog = SVUIManager.Instance.OpenDialogByProtoIdAndGetComponent<JobBoardDialog>(DIALOG_PROTO_ID);
        // Init runs before DialogStart, so cards already exist when the first one is picked.
        dialog.Init();
        return dialog;
    }

    protected override void DialogStart()
    {
        // The HUD disperse raised here is reset in OnDestroy.
        HUDTweenManager.RaiseTween(HUDTweenType.DisperseAll);

        OnJobCardSelected += OnJobSelected;

        CityProjectsManager.CityProjectCreated += HandleCityProjectCreated;

        JobBoardDialogCard firstCard = PickFirstCard();
        if(firstCard != null)
        {
            RaiseJobBoardDialogOpened(firstCard.CityProject);
        }
    }

    protected override void OnDestroy()
    {
        Opened = false;

        HUDTweenManager.RaiseReset(HUDTweenType.DisperseAll);

        OnJobCardSelected -= OnJobSelected;

        CityProjectsManager.CityProjectCreated -= HandleCityProjectCreated;

        // Reports the project shown at close; if no card is selected, no closed event fires.
        if (nextCard != null)
        {
            RaiseJobBoardDialogClosed(nextCard.CityProject);
        }
    }

    private void Init()
    {
        // Destroy old city cards
        foreach (Transform card in _jobBoardDialogCardsGrid.gameObject.transform)
        {
            Destroy(card.gameObject);
        }
        // Destroy is deferred to frame end, so children are detached now to keep the grid from
        // counting or laying out the dying cards.
        _jobBoardDialogCardsGrid.gameObject.transform.DetachChildren();

        // Spawn City dialog cards
        for (int i = 0; i < JobBoardController.JOB_BOARD_SIZE; ++i)
        {
            GameObject cardPrefab = NGUITools.AddChild(_jobBoardDialogCardsGrid.gameObject, _jobBoardDialogCardPrefab);
            cardPrefab.name = "OrderBoardCard" + i;
            _jobBoardDialogCardsGrid.AddChild(cardPrefab.transform);
            JobBoardDialogCard card = cardPrefab.GetComponent<JobBoardDialogCard>();
            _jobBoardDialogCards.Add(card);
        }

        // Init cards
        InitCards();
    }

    private void InitCards()
    {
        List<CityProject> activeNormalProjects = CityProjectsManager.Instance.GetActiveNormalProjects();
        // With more projects than cards, no card is filled and only an error is logged.
        if (activeNormalProjects.Count <= _jobBoardDialogCards.Count)
        {
            for (int i = 0, len = activeNormalProjects.Count; i < len; ++i)
            {
                CityProject cityProject = activeNormalProjects[i];
                _jobBoardDialogCards[i].Init(cityProject, this);
            }
        }
        else
        {
            Debug.LogError("There are more projects than there are job board UI slots");
        }
    }

    /// <summary>
    /// Cards are refreshed in place, then the current selection is reapplied so the detail view
    /// shows updated data.
    /// </summary>
    private void HandleCityProjectCreated(CityProject project)
    {
        InitCards();
        if (nextCard != null)
        {
            OnJobSelected(nextCard);
        }
    }

    /// <summary>
    /// Selects and updates the proper card to be showing in the UI and returns the card in question
    /// </summary>
    private JobBoardDialogCard PickFirstCard()
    {
        // Always selects the grid's first child, even when that card holds no project.
        if (_jobBoardDialogCardsGrid.GetChildList().Count > 0)
        {
            Transform firstChild = _jobBoardDialogCardsGrid.GetChild(0);
            JobBoardDialogCard toSelect = firstChild.GetComponent<JobBoardDialogCard>();
            OnJobCardSelected(toSelect);
            RaiseJobBoardDialogViewJob(toSelect.CityProject);
            return toSelect;
        }
        // Invoked directly, so this throws if no handler is attached; DialogStart attaches
        // OnJobSelected before calling this method.
        OnJobCardSelected(null);
        return null;
    }

    public void UpdateSelectedCard()
    {
        // Assumes a card is selected; nextCard is null after an empty pick.
        nextCard.UpdateState();
    }

    public void OnJobSelected(JobBoardDialogCard card)
    {
        nextCard = card;
        Action doUpdate = delegate
        {
            if (nextCard != null)
            {
                jobBoardDialogSelectedJob.Init(nextCard.CityProject, this);
            }
            else
            {
                jobBoardDialogSelectedJob.Init(null, this);
            }
        };
        doUpdate();
    }
}
