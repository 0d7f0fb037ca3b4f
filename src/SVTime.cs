using System;
using System.Text;
using UnityEngine;

/// <summary>
/// The game clock, in Unix seconds (UTC). It starts from the wall clock when first read and then
/// moves with UnityEngine.Time.time, so game time passes frame by frame and runs faster when the
/// time scale is raised (the city simulation runs at 10x).
/// </summary>
public static class SVTime
{
	private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
	private const long SecondsPerDay = 24 * 60 * 60;

	private static bool _started;
	private static long _startUnix;
	private static float _startGameTime;

	/// <summary>Now, in Unix seconds.</summary>
	public static long CurrentTime
	{
		get { return CurrentUnix(); }
	}

	/// <summary>Now, in Unix seconds.</summary>
	public static long CurrentUnix()
	{
		if (!_started)
		{
			_started = true;
			_startUnix = DateTimeToUnix(DateTime.UtcNow);
			_startGameTime = Time.time;
		}
		return _startUnix + (long)(Time.time - _startGameTime);
	}

	/// <summary>
	/// Now on a feature's own clock. No feature has its clock moved, so this is the game clock.
	/// </summary>
	public static long CurrentUnixWithFeatureOffset(string feature)
	{
		return CurrentUnix();
	}

	/// <summary>Seconds from now until the given Unix time; negative once it has passed.</summary>
	public static long SecondsUntil(long unixTime)
	{
		return unixTime - CurrentUnix();
	}

	/// <summary>Seconds from now on a feature's clock until the given Unix time.</summary>
	public static long SecondsUntilWithFeatureOffset(string feature, long unixTime)
	{
		return unixTime - CurrentUnixWithFeatureOffset(feature);
	}

	/// <summary>The date and time of a Unix time, in UTC or in the player's local time.</summary>
	public static DateTime UnixTimeStampToDateTime(long unixTime, bool local = false)
	{
		DateTime utc = UnixEpoch.AddSeconds(unixTime);
		return local ? utc.ToLocalTime() : utc;
	}

	/// <summary>The player's local date and time of a Unix time.</summary>
	public static DateTime ToLocalDateTime(long unixTime)
	{
		return UnixTimeStampToDateTime(unixTime, true);
	}

	/// <summary>
	/// Unix time of the start (00:00 UTC) of today, moved by dayOffset days: -7 gives the start of
	/// the day a week ago.
	/// </summary>
	public static long DayStartSeconds(int dayOffset = 0)
	{
		long now = CurrentUnix();
		long todayStart = now - (now % SecondsPerDay + SecondsPerDay) % SecondsPerDay;
		return todayStart + dayOffset * SecondsPerDay;
	}

	/// <summary>Unix time of the last second of today (UTC), moved by dayOffset days.</summary>
	public static long DayEndSeconds(int dayOffset = 0)
	{
		return DayStartSeconds(dayOffset + 1) - 1;
	}

	/// <summary>
	/// A duration as text with at most maxUnits units, largest first, zero units left out:
	/// 3725 gives "1h 2m" with 2 units and "1h 2m 5s" with 3. Negative durations show as "0s".
	/// </summary>
	public static string SecondsAsFormattedString(int seconds, int maxUnits = 2)
	{
		if (seconds <= 0)
		{
			return "0s";
		}

		long[] unitValues = { seconds / SecondsPerDay, seconds % SecondsPerDay / 3600, seconds % 3600 / 60, seconds % 60 };
		string[] unitNames = { "d", "h", "m", "s" };

		int first = 0;
		while (unitValues[first] == 0)
		{
			first++;
		}

		StringBuilder text = new StringBuilder();
		int last = Math.Min(unitValues.Length, first + Math.Max(1, maxUnits));
		for (int i = first; i < last; i++)
		{
			if (unitValues[i] == 0)
			{
				continue;
			}
			if (text.Length > 0)
			{
				text.Append(' ');
			}
			text.Append(unitValues[i]).Append(unitNames[i]);
		}
		return text.ToString();
	}

	private static long DateTimeToUnix(DateTime utc)
	{
		return (long)(utc - UnixEpoch).TotalSeconds;
	}
}
