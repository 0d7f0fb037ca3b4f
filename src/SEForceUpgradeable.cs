using UnityEngine;

/// <summary>
/// FTUE Sequence Effect that makes a building upgradeable.  It uses
/// all the player's specialists as upgrade costs.
/// </summary>
public class SEForceUpgradeable : SVSequenceEffect 
{

    [SerializeField] protected GameObjectFinder _upgradeableFinder;

    #region Base Class Overrides
    protected override void OnValidateTask()
    {
        base.OnValidateTask();
        
        if(!_upgradeableFinder.ValidateFinder())
        {
            Fail("No upgradeable building finder specified!");
        }
    }

    protected override void OnStart()
    {
        base.OnStart();

        GameObject upgradeableBuildingObject = null;
        if( !_upgradeableFinder.TryGetTarget(out upgradeableBuildingObject) )
        {
            Fail("Couldn't find a building to make upgradeable!");
            return;
        }

        UpgradeableBuilding upgradeableBuilding = upgradeableBuildingObject.GetComponent<UpgradeableBuilding>();

        if (upgradeableBuilding == null)
        {
            Fail("Building " + upgradeableBuildingObject.name + " is not a UpgradeableBuilding, cannot make it upgradeable!");
            return;
        }

        // Always holds exactly one entry.
        ProtoItemAmount[] upgradeCosts = GetUpgradeCosts();

        // Make sure there are costs to apply
        if (upgradeCosts[0] == null)
        {
            Fail("No specialists to use as upgrade costs!");
            return;
        }

        // The building data must name a next level for this lookup.
        IProtoBuildable nextLevelData = SVProtoDatabase.GetDataByTypeAndId<IProtoBuildable>(upgradeableBuilding.BuildingData.nextLevelId);

        // Construct an investment based on the new level's original cost and the player's specialist count
        ProtoInvestment upgradeInvestment = new ProtoInvestment(nextLevelData.investmentData);
        upgradeInvestment.costs = upgradeCosts;

        upgradeableBuilding.ForceUpgradeable(upgradeInvestment);

        // Open up specialist spawner building if appropriate.
        // This is done so that after the player comes back from the sequence, with the upgradeable building, they are then needing to continue onwards to specialist spawning.
        SpecialistSpawnerBuilding spawnerBuilding = upgradeableBuildingObject.GetComponent<SpecialistSpawnerBuilding>();
        if (spawnerBuilding != null)
        {
            // A synthetic tap, built from a fresh gesture, stands in for the player's touch on the
            // spawner.
            spawnerBuilding.OnTouch(new SVTapEvent(new TapGesture()));
        }

        Finish();
    }
    #endregion //Base Class Overrides

    #region Private Functions
    /// <summary>
    /// Single cost entry for "Hearts", set to the amount currently in the inventory. Holding none
    /// gives a cost of zero.
    /// </summary>
    private ProtoItemAmount[] GetUpgradeCosts()
    {
        ProtoItemAmount[] result = new ProtoItemAmount[1];
        string itemName = "Hearts";
        result[0] = new ProtoItemAmount(itemName, InventoryHelper.GetItemCount(itemName));
        return result;
    }
    #endregion //Private Functions
}
