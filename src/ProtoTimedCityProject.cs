/*
 * Timed city project: a ProtoCityProject subtype with no added fields.
 */
using ProtoBuf;
[ProtoDerivedFromData(194,typeof(ProtoCityProject))]
[ProtoContract()]

public class ProtoTimedCityProject: ProtoCityProject
{
public ProtoTimedCityProject()
{
}
}
