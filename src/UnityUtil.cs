/// <summary>
/// The form some callers use from the global namespace (UnityUtil.Locator&lt;T&gt;.Instance,
/// UnityUtil.Json.Serialize): it reaches the same slots and the same JSON writer as the types in the
/// Wellezo.Core.UnityUtil namespace, which a global-namespace file cannot name as "UnityUtil.X".
/// </summary>
public static class UnityUtil
{
	/// <summary>
	/// Reads the slot of global::Wellezo.Core.UnityUtil.Locator&lt;T&gt;.
	/// </summary>
	public static class Locator<T> where T : class
	{
		public static T Instance
		{
			get { return global::Wellezo.Core.UnityUtil.Locator<T>.Instance; }
		}
	}

	public static class Json
	{
		public static string Serialize(object value)
		{
			return global::Wellezo.Core.UnityUtil.Json.Serialize(value);
		}
	}
}
