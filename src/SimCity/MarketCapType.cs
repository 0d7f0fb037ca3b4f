/*
 * Whether a market is locked, uncapped or capped; Locked is the default value.
 */
namespace SimCity
{
	public enum MarketCapType
	{
		Locked,
		NoCap,
		Capped,
	}
}
