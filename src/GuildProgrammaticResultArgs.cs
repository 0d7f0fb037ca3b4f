/// <summary>
/// Carries a result and its result code as callback arguments, passing null to the base
/// constructor.
/// </summary>
public class GuildProgrammaticResultArgs : Wellezo.Dravalin.GuildsV2.CallbackArgs {

    public GuildProgrammaticResultArgs(Wellezo.Dravalin.GuildsV2.Result result, Wellezo.Dravalin.GuildsModelV2.ResultCode code):base(null)
    {
		Result = result;
		ResponseCodeAsEnum = code;
    }
}
