/*
 * Protobuf data record holding an ad enable flag, a cooldown in minutes and a daily impression
 * cap, all optional on the wire.
 */
using ProtoBuf;

[ProtoContract]
[ProtoDerivedFromData(202, typeof(ProtoData))]
public class ProtoDorvadorAd : ProtoData
{
    [ProtoMember(1, IsRequired = false)]
    public bool IsEnabled;

    [ProtoMember(2, IsRequired = false)]
    public int CooldownInMinutes;

    [ProtoMember(3, IsRequired = false)]
    public int MaxNumberOfImpressionsPerDay;
}
