using System;
using Wellezo.Dravalin.Services.Common;

namespace Wellezo.Dravalin.GuildsV2
{
	/// <summary>
	/// Outcome of a guilds request: Success, Failure (the service refused; ResponseCodeAsEnum says why) or
	/// NetworkFail (no answer). Callers compare it with DRAVALIN_RESULT_CODE and CallbackArgsBase.ResultCode
	/// values too, which convert to the matching Result.
	/// </summary>
	public struct Result : IEquatable<Result>
	{
		private readonly int _code;

		private Result(int code)
		{
			_code = code;
		}

		public static readonly Result Success = new Result(0);
		public static readonly Result Failure = new Result(1);
		public static readonly Result NetworkFail = new Result(2);

		public static implicit operator Result(DRAVALIN_RESULT_CODE code)
		{
			switch (code)
			{
				case DRAVALIN_RESULT_CODE.RESULT_SUCCESS: return Success;
				case DRAVALIN_RESULT_CODE.RESULT_NETWORK_FAILURE: return NetworkFail;
				default: return Failure;
			}
		}

		public static implicit operator Result(CallbackArgsBase.ResultCode code)
		{
			switch (code)
			{
				case CallbackArgsBase.ResultCode.SUCCESS: return Success;
				case CallbackArgsBase.ResultCode.NETWORK_ERROR: return NetworkFail;
				default: return Failure;
			}
		}

		public static bool operator ==(Result a, Result b)
		{
			return a._code == b._code;
		}

		public static bool operator !=(Result a, Result b)
		{
			return a._code != b._code;
		}

		public bool Equals(Result other)
		{
			return _code == other._code;
		}

		public override bool Equals(object obj)
		{
			return obj is Result && Equals((Result)obj);
		}

		public override int GetHashCode()
		{
			return _code;
		}

		public override string ToString()
		{
			return _code == 0 ? "Success" : _code == 1 ? "Failure" : "NetworkFail";
		}
	}
}
