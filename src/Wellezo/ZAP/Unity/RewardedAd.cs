namespace Wellezo.ZAP.Unity
{
	/// <summary>
	/// An ad the player chooses to watch for a reward (see Credit).
	/// </summary>
	public class RewardedAd : ZapAd
	{
		public RewardedAd(string placement) : base("Rewarded", placement)
		{
		}
	}
}
