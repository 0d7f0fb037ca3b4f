using System;

/// <summary>
/// Checks that every entry of a string array field names an existing record of referencedType.
/// </summary>
public class ProtoIdArrayReferenceValidatorAttribute : DataValidatorAttribute
{
	public Type referencedType;
	public string idPrefix;

	public ProtoIdArrayReferenceValidatorAttribute(Type type, string idPrefix = null)
	{
		this.referencedType = type;
		this.idPrefix = idPrefix;
	}
}
