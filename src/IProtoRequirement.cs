/// <summary>
/// A condition a purchase or unlock waits for: what kind it is, the record it names (Id) and the
/// amount it asks for (Count).
/// </summary>
public interface IProtoRequirement
{
	PreReqKind Kind { get; }
	string Id { get; }
	int Count { get; }

	/// <summary>
	/// Localization key of the item name the requirement names.
	/// </summary>
	string itemsKey { get; }

	/// <summary>
	/// Whether the condition holds now. includeStored counts buildings kept in building storage
	/// toward a building requirement.
	/// </summary>
	bool Met(bool includeStored = false);

	bool NotMet(bool includeStored = false);
}
