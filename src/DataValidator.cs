/*
 * Declares attributes that tag data members with validation rules. The range validators carry Min
 * and Max bounds, and the argument-free validators are markers whose type is their only content.
 */
using System;

/// <summary>
/// AttributeUsage is itself inherited, so every subclass can also target anything and be repeated
/// on one member.
/// </summary>
[AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
public class DataValidatorAttribute : Attribute
{

}

public class FloatRangeValidator : DataValidatorAttribute
{
    public float Min;
    public float Max = float.MaxValue;

    public FloatRangeValidator (float min = 0, float max = float.MaxValue)
    {
        Min = min;
        Max = max;
    }
}

public class IntRangeValidator : DataValidatorAttribute
{
    public int Min;
    public int Max = Int32.MaxValue;

    /// <summary>
    /// Omitted arguments fall back to 0 and Int32.MaxValue, so IntRangeValidator(1) sets Min 1 and
    /// leaves Max at Int32.MaxValue.
    /// </summary>
    public IntRangeValidator (int min = 0, int max = Int32.MaxValue)
    {
        Min = min;
        Max = max;
    }
}

public class ProtoDataOverrideValidator : DataValidatorAttribute
{

}

public class ResourcePathArrayValidator : DataValidatorAttribute
{

}

public class ProtoInventoryItemValidator : DataValidatorAttribute
{

}

public class IconReferenceValidator : DataValidatorAttribute
{

}
