/// <summary>
/// A record whose harvest rolls on a drop table.
/// </summary>
public interface IProtoDropTable : IProtoData
{
	ProtoDropTable harvestDropTable { get; }
}
