using System;

/// <summary>
/// Marks a flags-enum field as a mask (several values may be set at once).
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class EnumMaskAttribute : Attribute
{
}
