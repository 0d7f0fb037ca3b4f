using System;

/// <summary>
/// Marks a string field or member that holds the id of a record of the given type.
/// </summary>
[AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
public class ProtoIdReferenceAttribute : Attribute
{
	public Type referencedType;

	public ProtoIdReferenceAttribute(Type type)
	{
		referencedType = type;
	}
}
