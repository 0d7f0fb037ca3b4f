/// <summary>
/// Owns a group of requirement cells and is told when one of them changes whether it is met.
/// </summary>
public interface IRequirementGroup
{
	void UpdateRequirementsMet();
}
