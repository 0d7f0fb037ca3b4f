using System;
using System.Collections;

namespace Wellezo.Core.CustomCoroutines
{
	/// <summary>
	/// Lets a plain coroutine method be guarded at the call: service.GetProducts(r).TryCatch(...)
	/// wraps it in a CoroutineEnumerator that the caller then yields or begins.
	/// </summary>
	public static class CoroutineEnumeratorExtensions
	{
		public static CoroutineEnumerator TryCatch(this IEnumerator routine, Action<Exception, CoroutineStack> handler)
		{
			return Wrap(routine).TryCatch(handler);
		}

		public static CoroutineEnumerator TryCatch<TException>(this IEnumerator routine, Action<TException> handler) where TException : Exception
		{
			return Wrap(routine).TryCatch(handler);
		}

		private static CoroutineEnumerator Wrap(IEnumerator routine)
		{
			return routine as CoroutineEnumerator ?? new CoroutineEnumerator(routine);
		}
	}
}
