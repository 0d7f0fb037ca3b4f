/// <summary>
/// Checks that every entry of a string array field is a key of the given localization package.
/// </summary>
public class StringReferenceArrayValidatorAttribute : DataValidatorAttribute
{
	public string package;

	public StringReferenceArrayValidatorAttribute(string package)
	{
		this.package = package;
	}
}
