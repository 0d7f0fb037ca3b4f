/// <summary>
/// A record that is built: what it costs and whether a builder does the work.
/// </summary>
public interface IProtoBuildable : IProtoData
{
	ProtoInvestment investmentData { get; }
	bool usesBuilder { get; }
}
