// Stand-in for UnityEngine.WaitForSeconds (engine stand-in): a coroutine yielding it resumes once this much
// scaled game time has passed.
namespace UnityEngine
{
	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float m_Seconds;

		public WaitForSeconds(float seconds)
		{
			m_Seconds = seconds;
		}
	}
}
