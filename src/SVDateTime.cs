using System;

/// <summary>
/// The current local date and time on the game clock (SVTime), so that it moves with game time.
/// </summary>
public static class SVDateTime
{
	public static DateTime Now
	{
		get { return SVTime.ToLocalDateTime(SVTime.CurrentUnix()); }
	}
}
