using System.Collections;
using UnityEngine;

namespace Wellezo.Core.CustomCoroutines
{
	/// <summary>
	/// Starts coroutines for code that is not itself a MonoBehaviour, on a host component that lives
	/// across scene loads. Each begun coroutine runs as a CoroutineEnumerator, so exceptions can be
	/// caught with TryCatch and completion read from Executed.
	/// </summary>
	public class Coroutines
	{
		private readonly MonoBehaviour _host;

		public Coroutines(MonoBehaviour host)
		{
			_host = host;
		}

		/// <summary>
		/// Schedules routine to start on the next frame, so that handlers chained on the result
		/// (Begin(...).TryCatch(...)) are in place before its first step runs.
		/// </summary>
		public CoroutineEnumerator Begin(IEnumerator routine)
		{
			CoroutineEnumerator coroutine = routine as CoroutineEnumerator ?? new CoroutineEnumerator(routine);
			_host.StartCoroutine(RunFromNextFrame(coroutine));
			return coroutine;
		}

		private static IEnumerator RunFromNextFrame(CoroutineEnumerator coroutine)
		{
			yield return null;
			while (coroutine.MoveNext())
			{
				yield return coroutine.Current;
			}
		}

		/// <summary>
		/// Ends a coroutine begun here; a null or finished one is ignored.
		/// </summary>
		public void Stop(CoroutineEnumerator coroutine)
		{
			if (coroutine != null)
			{
				coroutine.Stop();
			}
		}
	}
}
