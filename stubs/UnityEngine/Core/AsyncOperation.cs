// Stand-in for UnityEngine.AsyncOperation (engine stand-in): an engine operation a coroutine can wait for;
// the stand-in's operations finish at once or when the engine marks them done.
namespace UnityEngine
{
	public class AsyncOperation : YieldInstruction
	{
		internal bool m_done;

		internal AsyncOperation(bool done)
		{
			m_done = done;
		}

		public bool isDone
		{
			get { return m_done; }
		}

	}
}
