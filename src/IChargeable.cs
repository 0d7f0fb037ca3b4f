/// <summary>
/// A part of a chargeable building that is told about charge changes. Any AllowCharge answering
/// false cancels a charge.
/// </summary>
public interface IChargeable
{
	bool AllowCharge(int chargeAmount);

	void ChargeAmountUpdated(int currentCharge, int delta, int chargeCapacity);

	void ChargeCapacityReached();
}
