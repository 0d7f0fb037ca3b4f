using ProtoBuf;

/// <summary>
/// A HUD tooltip, known by its id.
/// </summary>
[ProtoDerivedFromData(149, typeof(ProtoData))]
[ProtoContract]
public class ProtoHudTooltip : ProtoData
{
}
