using System;
using System.Collections.Generic;
using Wellezo.Dravalin.Services.Common;

namespace Wellezo.Dravalin.GuildsV2
{
	/// <summary>
	/// What a guilds request answered: Result, the service's ResponseCodeAsEnum and the raw reply. A null
	/// reply means the service was not reached (NetworkFail).
	/// </summary>
	// Inside this class a bare ResultCode names CallbackArgsBase.ResultCode, so the service codes are qualified.
	public class CallbackArgs : CallbackArgsBase
	{
		public Result Result { get; protected set; }

		public GuildsModelV2.ResultCode ResponseCodeAsEnum { get; protected set; }

		public Dictionary<string, object> Response { get; private set; }

		public CallbackArgs(Dictionary<string, object> response)
		{
			Response = response;
			if (response == null)
			{
				Result = Result.NetworkFail;
				ResponseCodeAsEnum = GuildsModelV2.ResultCode.NETWORK_ERROR;
				return;
			}
			ResponseCodeAsEnum = (GuildsModelV2.ResultCode)WellezoUtil.GetOrDefaultInt32(response, "code", (int)GuildsModelV2.ResultCode.NETWORK_ERROR);
			Result = IsSuccessCode(ResponseCodeAsEnum) ? Result.Success : Result.Failure;
		}

		public static bool IsSuccessCode(GuildsModelV2.ResultCode code)
		{
			return code == GuildsModelV2.ResultCode.SUCCESS || code == GuildsModelV2.ResultCode.REQUEST_JOIN_OPEN_GUILD_SUCCEEDED ||
				code == GuildsModelV2.ResultCode.REQUEST_JOIN_CLOSED_GUILD_SUCCEEDED || code == GuildsModelV2.ResultCode.REQUEST_JOIN_INVITE_ACCEPTED;
		}
	}
}
