/*
 * Bus-stop building definition whose group name is fixed to "busstop"; assigning it only logs an
 * error, and Clone copies through the base copy constructor so the copy stays a ProtoBusStop.
 */
using ProtoBuf;
using UnityEngine;

[ProtoContract]
[ProtoDerivedFromData(200, typeof(ProtoBuilding))]
public class ProtoBusStop : ProtoBuilding
{
    public override string groupName {
        get
        {
            return "busstop";
        }
        set
        {
            Debug.LogError("' Set ' operation not support for ProtoBusStop.groupName on " + id);
        }
    }

    public ProtoBusStop()
    {
    }

    public ProtoBusStop(ProtoBusStop source):base(source)
    {
    }

    public override ProtoBuilding Clone()
    {
        return new ProtoBusStop(this);
    }
}
