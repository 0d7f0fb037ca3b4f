using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace Wellezo.Core.CustomCoroutines
{
	/// <summary>
	/// The chain of nested coroutines that was running when one of them threw, innermost first, as
	/// a handler of CoroutineEnumerator.TryCatch receives it. ToString lists one frame a line.
	/// </summary>
	public class CoroutineStack
	{
		private readonly List<string> _frames = new List<string>();

		public CoroutineStack(IEnumerable<IEnumerator> innermostFirst)
		{
			foreach (IEnumerator routine in innermostFirst)
			{
				_frames.Add(routine == null ? "(null)" : routine.GetType().FullName);
			}
		}

		public override string ToString()
		{
			StringBuilder builder = new StringBuilder();
			foreach (string frame in _frames)
			{
				builder.Append("  at ").Append(frame).Append('\n');
			}
			return builder.ToString();
		}
	}
}
