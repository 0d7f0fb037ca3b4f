namespace Wellezo.UserAcquisition.Unity
{
	/// <summary>
	/// The account a player registered with.
	/// </summary>
	public enum RegistrationMethod
	{
		Device,
		Facebook,
		GameCenter,
		Google
	}
}
