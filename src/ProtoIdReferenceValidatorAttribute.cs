using System;

/// <summary>
/// Checks that a string field names an existing record: one of referencedType, or one whose id
/// starts with idPrefix. allowEmpty lets an empty value pass.
/// </summary>
public class ProtoIdReferenceValidatorAttribute : DataValidatorAttribute
{
	public Type referencedType;
	public bool allowEmpty;
	public string idPrefix;
	public string idSuffix;

	public ProtoIdReferenceValidatorAttribute()
	{
	}

	public ProtoIdReferenceValidatorAttribute(Type type, bool allowEmpty = false, string idPrefix = null)
	{
		this.referencedType = type;
		this.allowEmpty = allowEmpty;
		this.idPrefix = idPrefix;
	}

	public ProtoIdReferenceValidatorAttribute(string idPrefix, string idSuffix)
	{
		this.idPrefix = idPrefix;
		this.idSuffix = idSuffix;
	}
}
