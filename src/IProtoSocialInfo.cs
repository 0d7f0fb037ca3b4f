/// <summary>
/// A record offered through the social panel, with its cost.
/// </summary>
public interface IProtoSocialInfo : IProtoData
{
	ProtoInvestment socialInvestment { get; }
}
