/// <summary>
/// The prerequisite kinds a production order's unlock is compared against.
/// </summary>
public static class ProtoOrderUnlockPrereq
{
	public static class KindType
	{
		public const PreReqKind Level = PreReqKind.Level;
	}
}
