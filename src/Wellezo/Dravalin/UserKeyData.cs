namespace Wellezo.Dravalin
{
	/// <summary>
	/// What the device remembers of its own account: the secret user key it signs in with, and the
	/// player id the sign-in service gave it (null until the first sign-in).
	/// </summary>
	public struct UserKeyData
	{
		public string userKey;
		public string playerId;
	}
}
