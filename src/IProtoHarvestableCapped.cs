/// <summary>
/// A harvestable record whose loot grows up to a maximum per item.
/// </summary>
public interface IProtoHarvestableCapped : IProtoHarvestable
{
	int[] harvestLootMax { get; }
}
