/// <summary>
/// Called when a hard-currency purchase is reset or cancelled.
/// </summary>
public delegate void HCRemoveCancelHandler();
