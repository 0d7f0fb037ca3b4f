/*
 * Makes sure a production building's dialog is open. If it already is, the effect finishes at
 * once. Otherwise it asks the building to open it and finishes when the UI reports that dialog's
 * id as opened. The building is found from a finder in OnStart and kept for the id comparison in
 * DialogOpened.
 */
using UnityEngine;
using SVSpaceDLL;

public class SEOpenProductionDialog : SVSequenceEffect
{
    [Tooltip("Finder to get the game object the ProductionBuilding component is on"),SerializeField] protected GameObjectFinder _productionBuildingFinder;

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
            // The handler is subscribed before OpenDialog, so a notification raised inside that
            // call is not missed.
            SVEngineNotifications.UIOpenDialog += DialogOpened;
            _prodBuilding.OpenDialog();
        }
        else
        {
            Finish();
        }
    }
    
    private void DialogOpened(string dialogId)
    {
        // Other dialogs opening are ignored, and the handler stays attached until this building's
        // dialog id arrives.
        if( dialogId == _prodBuilding.DialogId)
        {
            SVEngineNotifications.UIOpenDialog -= DialogOpened;
            Finish();
        }
    }
}
