namespace Wellezo.Dravalin.Services.Common
{
	/// <summary>
	/// A player id of this game: the id its saves and player-to-player services go by.
	/// </summary>
	public struct Pid
	{
		private readonly string _value;

		public Pid(string value)
		{
			_value = value;
		}

		public override string ToString()
		{
			return _value ?? string.Empty;
		}
	}
}
