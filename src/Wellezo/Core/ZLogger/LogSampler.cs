using System;
using System.Security.Cryptography;
using System.Text;

namespace Wellezo.Core.ZLogger
{
	/// <summary>
	/// Decides whether a message is sent, for a fraction sampleRate (0 to 1) of them. When
	/// sampleUser is set the choice is made per user: a user id always gives the same answer, so
	/// the chosen users send all their messages. Otherwise each message is drawn on its own.
	/// </summary>
	public class LogSampler
	{
		private readonly double _sampleRate;
		private readonly bool _sampleUser;
		private readonly Random _random = new Random();

		public LogSampler(double sampleRate, bool sampleUser)
		{
			_sampleRate = sampleRate;
			_sampleUser = sampleUser;
		}

		public bool IsSampled(object userId)
		{
			if (_sampleRate >= 1.0)
			{
				return true;
			}
			if (_sampleRate <= 0.0)
			{
				return false;
			}
			if (!_sampleUser)
			{
				return _random.NextDouble() < _sampleRate;
			}

			// The first four bytes of the id's hash, as a fraction of their range, place the user.
			string id = Convert.ToString(userId, System.Globalization.CultureInfo.InvariantCulture) ?? string.Empty;
			using (MD5 md5 = MD5.Create())
			{
				byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(id));
				uint bucket = BitConverter.ToUInt32(hash, 0);
				return bucket / (double)uint.MaxValue < _sampleRate;
			}
		}
	}
}
