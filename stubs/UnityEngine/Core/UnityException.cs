// Stand-in for UnityEngine.UnityException (engine stand-in): an error raised by the engine.
using System;

namespace UnityEngine
{
	public class UnityException : Exception
	{
		public UnityException()
		{
		}

		public UnityException(string message) : base(message)
		{
		}
	}
}
