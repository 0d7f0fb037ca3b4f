using System;

/// <summary>
/// Guards the writing of the user blob: while any pause handle is held (a simulation run, a
/// performance measurement), saves wait; they go ahead once every handle has been disposed.
/// </summary>
public static class SVBlobSerializer
{
	private static int _pauseCount;

	public static bool IsSavingPaused
	{
		get { return _pauseCount > 0; }
	}

	/// <summary>Pauses saving until the returned handle is disposed.</summary>
	public static IDisposable GetBlobSavePauseHandle()
	{
		_pauseCount++;
		return new PauseHandle();
	}

	private class PauseHandle : IDisposable
	{
		private bool _disposed;

		public void Dispose()
		{
			if (_disposed)
			{
				return;
			}
			_disposed = true;
			_pauseCount--;
		}
	}
}
