/// <summary>
/// Checks that a string field names a resource that Resources.Load can find.
/// </summary>
public class ResourcePathValidatorAttribute : DataValidatorAttribute
{
}
