using ProtoBuf;

/// <summary>
/// A set of recipes, by id.
/// </summary>
[ProtoContract]
[ProtoDerivedFromData(123, typeof(ProtoData))]
public class ProtoRecipeSet : ProtoData
{
	[ProtoMember(1, IsRequired = false)]
	public string[] recipes;
}
