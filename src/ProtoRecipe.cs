using System.Collections.Generic;
using ProtoBuf;

/// <summary>
/// A recipe: the item it makes, its ingredients and how long it takes.
/// </summary>
[ProtoContract]
[ProtoDerivedFromData(124, typeof(ProtoData))]
public class ProtoRecipe : ProtoData
{
	[ProtoMember(1, IsRequired = false)]
	public string rewardItem;

	[ProtoMember(2, IsRequired = false)]
	public int craftTime;

	[ProtoMember(3, IsRequired = false)]
	public int levelLock;

	[ProtoMember(4, IsRequired = false)]
	public KeyValuePair<string, int>[] ingredients;

	[ProtoMember(5, IsRequired = false)]
	public KeyValuePair<string, int>[] recipeWeights;

	[ProtoMember(6, IsRequired = false)]
	public int costDifficulty;
}
