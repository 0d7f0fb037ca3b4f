/// <summary>
/// Keeps a guild data callback result and, only when its code is SUCCESS, builds GuildInfo from the
/// response's single item.
/// </summary>
public class GuildInfoFetchResult
{
    public readonly Wellezo.Dravalin.GuildsV2.CallbackArgs<Wellezo.Dravalin.GuildsModelV2.FullGuildDataModel> Result;
    public readonly GuildInfo GuildInfo;
    public GuildInfoFetchResult(Wellezo.Dravalin.GuildsV2.CallbackArgs<Wellezo.Dravalin.GuildsModelV2.FullGuildDataModel> result)
    {
        Result = result;
        // For any other result code GuildInfo keeps its default value, so read Result before
        // relying on it.
        if (result.Result == Wellezo.Dravalin.Services.Common.CallbackArgsBase.ResultCode.SUCCESS)
        {
            GuildInfo = new GuildInfo(result.ResponseContainer.SingleItem);
        }
    }
}
