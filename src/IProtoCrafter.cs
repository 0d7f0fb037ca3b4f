/// <summary>
/// A record whose building crafts; crafterName is its item name key.
/// </summary>
public interface IProtoCrafter : IProtoData
{
	string crafterName { get; }
}
