using System;

namespace Wellezo.ZAP.Unity
{
	/// <summary>
	/// Credit the ad SDK grants for watched rewarded ads: the plugin says when credit is available,
	/// and when the credit's server-side validation has finished (with the validation result as the
	/// message).
	/// </summary>
	public static class Credit
	{
		public enum NativeMessageType
		{
			CreditAvailable,
			ValidationComplete
		}

		public static event EventHandler CreditAvailable;

		public static event Action<string> ValidationComplete;

		internal static void RaiseEventForNativeMessage(string message, NativeMessageType messageType)
		{
			if (messageType == NativeMessageType.CreditAvailable && CreditAvailable != null)
			{
				CreditAvailable(null, EventArgs.Empty);
			}
		}

		internal static void RaiseEventWithParameterForNativeMessage(string message, NativeMessageType messageType)
		{
			if (messageType == NativeMessageType.ValidationComplete && ValidationComplete != null)
			{
				ValidationComplete(message);
			}
		}
	}
}
