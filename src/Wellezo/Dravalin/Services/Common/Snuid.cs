namespace Wellezo.Dravalin.Services.Common
{
	/// <summary>
	/// A player's user id on the social network the session signed in with (for an anonymous
	/// session, the account id itself).
	/// </summary>
	public struct Snuid
	{
		private readonly string _value;

		public Snuid(string value)
		{
			_value = value;
		}

		public override string ToString()
		{
			return _value ?? string.Empty;
		}
	}
}
