namespace Wellezo.Dravalin.GuildsV2
{
	/// <summary>
	/// Result codes in the form the older service API named them; each compares equal to the matching Result.
	/// </summary>
	public enum DRAVALIN_RESULT_CODE
	{
		RESULT_SUCCESS,
		RESULT_FAILURE,
		RESULT_NETWORK_FAILURE,
	}
}
