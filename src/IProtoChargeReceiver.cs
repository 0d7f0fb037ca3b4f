/// <summary>
/// A record whose building takes charges.
/// </summary>
public interface IProtoChargeReceiver : IProtoData
{
	int chargeCapacity { get; }
	ChargeType chargeType { get; }
}
