namespace Wellezo.ZAP.Unity
{
	/// <summary>
	/// A strip ad shown along an edge of the screen.
	/// </summary>
	public class BannerAd : ZapAd
	{
		public BannerAd(string placement) : base("Banner", placement)
		{
		}
	}
}
