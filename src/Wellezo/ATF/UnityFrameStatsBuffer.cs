namespace Wellezo.ATF
{
	/// <summary>
	/// Frame statistics of the renderer for the debug stats: frame times (seconds) and what the
	/// frames drew. A value type: statistics nobody collected read as zero.
	/// </summary>
	public struct UnityFrameStatsBuffer
	{
		public float frametimeMin;
		public float frametimeMax;
		public float frametimeAvg;
		public int drawCallCount;
		public int batchedDrawCallCount;
		public float drawCallTime;
		public int triCount;
		public int vertCount;
	}
}
