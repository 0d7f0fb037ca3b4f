/// <summary>
/// A record whose building charges nearby buildings.
/// </summary>
public interface IProtoCharger : IProtoData
{
	string[] chargeBonusProtoIDs { get; }
	float minChargeAmount { get; }
	float maxChargeAmount { get; }
	ChargeType chargeType { get; }
}
