/// <summary>
/// The guilds found by a search from the search panel, listed as the browse panel lists them.
/// Refresh runs the last search again.
/// </summary>
public class GuildSearchResultsPanel : GuildBrowsePanel
{
	private string _lastSearch = string.Empty;

	public void PerformSearch(string guildName)
	{
		_lastSearch = guildName ?? string.Empty;
		if (maxLevel <= 0)
		{
			maxLevel = SVLevelManager.Instance.Level;
		}
		Search(_lastSearch);
	}

	public override void Refresh()
	{
		PerformSearch(_lastSearch);
	}
}
