/// <summary>
/// A record with levels, linked through the id of the next level.
/// </summary>
public interface IProtoUpgradeable : IProtoData
{
	int level { get; }
	string nextLevelId { get; }
}
