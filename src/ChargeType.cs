/// <summary>
/// What charges a chargeable building.
/// </summary>
public enum ChargeType
{
	BusinessFund
}
