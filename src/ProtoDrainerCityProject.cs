/*
 * Drainer city project: a ProtoCityProject subtype with no added fields.
 */
using ProtoBuf;
[ProtoDerivedFromData(195,typeof(ProtoCityProject))]
[ProtoContract()]

public class ProtoDrainerCityProject: ProtoCityProject
{
public ProtoDrainerCityProject()
{
}
}
