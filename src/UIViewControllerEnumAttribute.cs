using System;

/// <summary>
/// Names the enum whose values label the views of the UIViewController field it marks.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class UIViewControllerEnumAttribute : Attribute
{
	public Type EnumType { get; private set; }

	public UIViewControllerEnumAttribute(Type enumType)
	{
		EnumType = enumType;
	}
}
