/*
 * Grants the player a configured item amount from a sequence step. Validation checks, in order,
 * that the grant exists, has an amount of at least 1, names an item, and that the item is found in
 * SVProtoDatabase; the first failure stops the checks. OnStart force-adds the item and finishes or
 * fails depending on whether the add succeeded.
 */
using UnityEngine;

public class SEGrantResources : SVSequenceEffect
{ 
    [SerializeField] protected ProtoItemAmount _resourceGrant;
    [SerializeField] protected HudResourceUpdateActionType _updateType;

    protected override void OnValidateTask()
    {
        base.OnValidateTask();

        if (_resourceGrant == null)
        {
            Fail("No resources specified to grant to the player!");
            return;
        }
        else if (_resourceGrant.amount < 1)
        {
            // A zero or negative amount fails here, so OnStart only ever grants one or more.
            Fail("Invalid amount of resources : " + _resourceGrant.amount + " specified to grant to the player!");
            return;
        }
        else if(string.IsNullOrEmpty(_resourceGrant.item))
        {
            Fail("No resource item specified to grant to the player!");
            return;
        }
        else
        {
            ProtoItem item = SVProtoDatabase.GetDataByTypeAndId<ProtoItem>(_resourceGrant.item);
            if (item == null)
            {
                Fail("Invalid resource item : " + _resourceGrant.item + " specified to grant to the player!");
            }
        }
    }

    protected override void OnStart()
    {
        base.OnStart();

        // _updateType is passed through to decide how the HUD resource display reacts to the
        // grant.
        bool success = InventoryHelper.ForceAddItem(_resourceGrant, "Sequence Effect", _updateType, "s", null);
        if (success)
        {
            Finish();
        }
        else
        {
            // This relies on an explicit string conversion defined for ProtoItemAmount.
            Fail("Failed to add : ' " + (string)_resourceGrant + " ' to its inventory");
        }
    }
}
