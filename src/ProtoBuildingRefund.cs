/*
 * Serializable data record holding an array of target building ID strings.
 */
using ProtoBuf;

[ProtoContract]
[ProtoDerivedFromData(201, typeof(ProtoData))]
public class ProtoBuildingRefund : ProtoData
{
    [ProtoMember(1)]
    public string[] TargetBuildingIDs;
}
