namespace Wellezo.ZAP.Unity
{
	/// <summary>
	/// A full-screen ad shown before play starts.
	/// </summary>
	public class PrestitialAd : ZapAd
	{
		public PrestitialAd(string placement) : base("Prestitial", placement)
		{
		}
	}
}
