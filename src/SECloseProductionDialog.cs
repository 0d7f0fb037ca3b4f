/*
 * Closes the production dialog of a building found through a finder, and finishes only when the UI
 * reports that dialog as closed. OnValidateTask checks only the finder. OnStart finds the
 * ProductionBuilding, fails if it has no open dialog, subscribes to UICloseDialog and then asks
 * the dialog to close. DialogClosed later reads the cached _prodBuilding to match the dialog id.
 */
using UnityEngine;
using SVSpaceDLL;

public class SECloseProductionDialog : SVSequenceEffect
{
    [SerializeField,Tooltip("Finder to get the game object the ProductionBuilding component is on")] protected GameObjectFinder _productionBuildingFinder;

    ProductionBuilding _prodBuilding = null;

    protected override void OnValidateTask()
    {
        //Make sure we can get a game object to look for a ProductionBuilding component on
        if (!_productionBuildingFinder.ValidateFinder())
        {
            Fail("No production building finder is specified!");
            return;
        }
    }

    protected override void OnStart()
    {
        GameObject targetObject = null;
        if (!_productionBuildingFinder.TryGetTarget(out targetObject))
        {
            Fail("Couldn't find the game object specified by the finder!");
            return;
        }
        
        _prodBuilding = targetObject.GetComponent<ProductionBuilding>();
        if (_prodBuilding == null)
        {
            Fail("The found building " + targetObject.name + " doesn't have a ProductionBuilding component on it!");
            return;
        }

        if(_prodBuilding.ProductionDialog == null)
        {
            Fail("The found building " + targetObject.name + " doens't have it's production dialog open!");
            return;

        }

        // The handler is subscribed before CloseDialog, so a close notification raised during that
        // call is still caught.
        SVEngineNotifications.UICloseDialog += DialogClosed;
        _prodBuilding.ProductionDialog.CloseDialog(false, false);
    }
    
    private void DialogClosed(string dialogId)
    {
        // Any dialog closing raises this event. Only this building's DialogId unsubscribes the
        // handler and finishes the effect.
        if( dialogId == _prodBuilding.DialogId)
        {
            SVEngineNotifications.UICloseDialog -= DialogClosed;
            Finish();
        }
    }
}
