/*
 * Normal city project: a ProtoCityProject subtype with no added fields.
 */
using ProtoBuf;
[ProtoDerivedFromData(192,typeof(ProtoCityProject))]
[ProtoContract()]

public class ProtoNormalCityProject: ProtoCityProject
{
public ProtoNormalCityProject()
{
}
}
