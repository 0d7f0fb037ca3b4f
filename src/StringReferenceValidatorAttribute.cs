/// <summary>
/// Checks that a string field is a key of the given localization package.
/// </summary>
public class StringReferenceValidatorAttribute : DataValidatorAttribute
{
	public string package;

	public StringReferenceValidatorAttribute(string package)
	{
		this.package = package;
	}
}
