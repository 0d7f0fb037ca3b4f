namespace Wellezo.Dravalin.ZLocalization
{
	/// <summary>
	/// Lookups written from the key: "InventoryFull_Goods".T2("Dialogs") is ZLoc.T2("Dialogs",
	/// "InventoryFull_Goods").
	/// </summary>
	public static class ZLocExtensions
	{
		public static string T2(this string key, string package, params object[] replacementPairs)
		{
			return ZLoc.T2(package, key, replacementPairs);
		}
	}
}
