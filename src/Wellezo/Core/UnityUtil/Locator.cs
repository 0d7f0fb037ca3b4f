using UnityEngine;

namespace Wellezo.Core.UnityUtil
{
	/// <summary>
	/// One process-wide slot per service interface T (Locator&lt;INetLocator&gt;.Instance, ...). Reads
	/// are free; a write made while LocatorWriteEnabler.Enabled is false is refused with an error and
	/// leaves the slot as it was.
	/// </summary>
	public static class Locator<T> where T : class
	{
		private static T _instance;

		public static T Instance
		{
			get { return _instance; }
			set
			{
				if (!LocatorWriteEnabler.Enabled)
				{
					Debug.LogError("Locator<" + typeof(T).Name + ">: write refused while LocatorWriteEnabler.Enabled is false");
					return;
				}
				_instance = value;
			}
		}
	}
}
