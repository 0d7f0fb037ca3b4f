/// <summary>
/// Called when hard currency was removed for a purchase.
/// </summary>
public delegate void HCRemoveSuccessHandler();
