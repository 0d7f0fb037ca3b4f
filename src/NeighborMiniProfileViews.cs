/// <summary>
/// Views of a MiniProfile's UIViewController for players who started recently (the same values ProfileDialog
/// sets): without and with visit taps left.
/// </summary>
public static class NeighborMiniProfileViews
{
	public const int NewPlayerView = 2048;
	public const int NewPlayerVisitableView = 4096;
}
