/// <summary>
/// A record whose building is harvested on a timer.
/// </summary>
public interface IProtoHarvestable : IProtoData
{
	ProtoItemAmount[] harvestLoot { get; }
	int timeBetweenHarvests { get; }
	bool startHarvestable { get; }
}
