namespace Wellezo.Dravalin
{
	/// <summary>
	/// The answer to one DAPI call: the decoded Data on success, or Error with its message and type.
	/// </summary>
	public class DapiResponse
	{
		public bool Error;
		public string ErrorMessage;
		public string ErrorType;
		public object Data;
	}
}
