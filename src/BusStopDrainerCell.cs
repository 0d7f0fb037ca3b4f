/*
 * One slot of the bus stop dialog, showing a project's first cost and first reward. Starting the
 * project waits for the project-started event before notifying the dialog. Dismissing asks for
 * confirmation before dismissing the project and running the action the dialog supplied.
 */
using UnityEngine;


public class BusStopDrainerCell : MonoBehaviour
{
    [SerializeField] protected GenericCostDisplay _costDisplay;
    [SerializeField] protected UISprite           _rewardSprite;
    [SerializeField] protected UILabel            _rewardLabel;

    CityProject _project;
    BusStopDialog _dialog;
    System.Action _dismissAction;

    public void Init(CityProject project, BusStopDialog dialog, System.Action dismissAction)
    {
        _project = project;
        _dialog = dialog;
       
        _dismissAction = dismissAction;
        ProtoItemAmount cost = _project.Costs[0];
        ProtoItemAmount reward = _project.Rewards[0];
        _costDisplay.InitWithCost(cost, false, false, false);
        UIHelper.SetIconForProtoItem(_rewardSprite, reward.item, 0);
        _rewardLabel.text = reward.amount.ToString();
    }
    
    public void OnComplete()
    {
		// Subscribed before the start call so a CityProjectStarted raised during it is not missed.
		CityProject.CityProjectStarted += ProjectCompleted;
        _project.StartProjectClickHandler();
    }

    private void ProjectCompleted(CityProject project)
    {
        // The event is static and fires for every project, so only this cell's own project
        // unsubscribes and completes the dialog.
        if (_project == project)
        {
            CityProject.CityProjectStarted -= ProjectCompleted;
            _dialog.ProjectCompleted();
        }
    }
    
    public void OnDismiss()
    {
        string title = "Drainer_DrainerRemoveConfirmation_Title";
        string text = "Drainer_DrainerRemoveConfirmation_Body";
		SVGenericMultifunctionDialog confirmDialog = SVGenericMultifunctionDialog.OpenLocalized (title, text, new string[]{ "Yes", "No" });  
		confirmDialog.SetButtonCallbacks (new System.Action[] {
			() => {
				_project.DismissClickedHandler();
				_dismissAction();
			},
			() => {} 
		});
    }
}
