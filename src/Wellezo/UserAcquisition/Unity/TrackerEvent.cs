namespace Wellezo.UserAcquisition.Unity
{
	/// <summary>
	/// The standard events the tracker sends; their names are what the Facebook tracker receives.
	/// </summary>
	public enum TrackerEvent
	{
		AppOpen,
		Registration,
		FTUEComplete,
		Purchase,
		GameUpdated,
		LeveledUp
	}
}
