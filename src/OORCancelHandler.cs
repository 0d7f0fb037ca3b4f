/// <summary>
/// Called when an out-of-resources purchase is reset or cancelled.
/// </summary>
public delegate void OORCancelHandler();
