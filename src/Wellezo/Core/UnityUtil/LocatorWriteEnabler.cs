namespace Wellezo.Core.UnityUtil
{
	/// <summary>
	/// The switch that guards every Locator slot: a write goes through only while Enabled is true.
	/// Startup turns it on around the writes it means to make and off again afterwards.
	/// </summary>
	public static class LocatorWriteEnabler
	{
		public static bool Enabled;
	}
}
