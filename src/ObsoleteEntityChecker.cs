/*
 * Gathers the building IDs targeted by all refund prototypes into a set when constructed. It then
 * reports a proto ID as obsolete if listed there, or a prefab if it has an ObsoleteEntity
 * component; null input gives false.
 */
using System.Collections.Generic;
using UnityEngine;

public class ObsoleteEntityChecker
{
    private HashSet<string> obsoleteProtoIds = new HashSet<string>();

    public ObsoleteEntityChecker()
    {
        foreach (KeyValuePair<string, ProtoBuildingRefund> item in SVProtoDatabase.GetDataByType<ProtoBuildingRefund>(true))
        {
            this.obsoleteProtoIds.UnionWith(item.Value.TargetBuildingIDs);
        }
    }

    public bool IsObsoleteProtoId(string protoId)
    {
        return protoId != null && this.obsoleteProtoIds.Contains(protoId);
    }

    public bool IsObsoletePrefab(GameObject prefab)
    {
        return null != prefab && null != prefab.GetComponent<ObsoleteEntity>();
    }
}
