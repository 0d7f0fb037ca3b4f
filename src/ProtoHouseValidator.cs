/// <summary>
/// Empty marker attribute whose behaviour comes entirely from DataValidatorAttribute.
/// </summary>
public class ProtoHouseValidator : DataValidatorAttribute
{
}
