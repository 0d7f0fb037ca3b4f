using ProtoBuf;

/// <summary>
/// A sound the game plays, named by id from other records.
/// </summary>
[ProtoContract]
[ProtoDerivedFromData(118, typeof(ProtoData))]
public class ProtoSound : ProtoData
{
}
