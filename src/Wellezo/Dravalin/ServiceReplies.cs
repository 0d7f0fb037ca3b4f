using System;
using System.Collections;
using Wellezo.Core.CustomCoroutines;
using Wellezo.Core.UnityUtil;

namespace Wellezo.Dravalin
{
	/// <summary>
	/// Hands a service reply to its callback on a later frame, as a network reply would arrive, through the
	/// shared coroutine host (Locator&lt;ICoroutinesLocator&gt;, or one of its own when none is registered).
	/// </summary>
	public static class ServiceReplies
	{
		private static ICoroutinesLocator _ownLocator;

		public static void Deliver(Action reply)
		{
			if (reply == null)
			{
				return;
			}
			ICoroutinesLocator locator = Locator<ICoroutinesLocator>.Instance;
			if (locator == null)
			{
				if (_ownLocator == null)
				{
					_ownLocator = new CoroutinesLocator();
				}
				locator = _ownLocator;
			}
			locator.Coroutines.Begin(DeliverNextFrame(reply));
		}

		private static IEnumerator DeliverNextFrame(Action reply)
		{
			yield return null;
			reply();
		}
	}
}
