namespace Wellezo.ZAP.Unity
{
	/// <summary>
	/// A full-screen ad shown between two moments of play.
	/// </summary>
	public class InterstitialAd : ZapAd
	{
		public InterstitialAd(string placement) : base("Interstitial", placement)
		{
		}
	}
}
