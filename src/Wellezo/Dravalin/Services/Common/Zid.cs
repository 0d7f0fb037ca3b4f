namespace Wellezo.Dravalin.Services.Common
{
	/// <summary>
	/// A player's account id with the services, kept as the text the services send.
	/// </summary>
	public struct Zid
	{
		private readonly string _value;

		public Zid(string value)
		{
			_value = value;
		}

		public override string ToString()
		{
			return _value ?? string.Empty;
		}
	}
}
