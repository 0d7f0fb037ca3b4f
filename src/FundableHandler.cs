/// <summary>
/// Raised when a fundable building becomes fundable or is funded.
/// </summary>
public delegate void FundableHandler();
