namespace Wellezo.UserAcquisition.Unity
{
	/// <summary>
	/// How much the tracker writes to the log: Verbose writes every event it tracks, Error only what
	/// goes wrong.
	/// </summary>
	public enum TrackerLogLevel
	{
		Verbose,
		Error
	}
}
