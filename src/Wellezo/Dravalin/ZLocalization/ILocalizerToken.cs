namespace Wellezo.Dravalin.ZLocalization
{
	/// <summary>
	/// A localized text that is looked up only when it is placed into another string, so a name can
	/// be handed around (for example as a replacement value of ZLoc.T2) before the locale is applied.
	/// </summary>
	public interface ILocalizerToken
	{
		/// <summary>
		/// The text of the token in the current locale.
		/// </summary>
		string Localize();
	}
}
