namespace Wellezo.Dravalin.Services.Track
{
	/// <summary>
	/// The performance measure a perf stat records.
	/// </summary>
	public enum PerfMetric
	{
		LoadTime,
		FrameRate,
		Memory
	}
}
