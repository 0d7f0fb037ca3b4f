using System;

namespace Wellezo.Core.UnityUtil
{
	/// <summary>
	/// Conversions between DateTime and Unix time.
	/// </summary>
	public static class TimeUtil
	{
		private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		/// <summary>
		/// Whole seconds since 1970-01-01 UTC. A local time is converted to UTC first; an unspecified
		/// one is taken as UTC.
		/// </summary>
		public static long DateTimeToTimestamp(DateTime dateTime)
		{
			if (dateTime.Kind == DateTimeKind.Local)
			{
				dateTime = dateTime.ToUniversalTime();
			}
			return (long)Math.Floor((dateTime.Ticks - Epoch.Ticks) / (double)TimeSpan.TicksPerSecond);
		}
	}
}
