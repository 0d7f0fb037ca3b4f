using System.Collections;

namespace Wellezo.Core.CustomCoroutines
{
	/// <summary>
	/// Something a coroutine yields to wait until another party calls Notify (for example a native
	/// callback arriving); it waits a frame at a time until then.
	/// </summary>
	public class WaitForNotify : IEnumerator
	{
		private bool _done;

		public void Notify()
		{
			_done = true;
		}

		public bool IsDone()
		{
			return _done;
		}

		public object Current
		{
			get { return null; }
		}

		public bool MoveNext()
		{
			return !_done;
		}

		public void Reset()
		{
			_done = false;
		}
	}
}
