using System.Collections.Generic;

/// <summary>
/// What a matchmaking request looks for: up to Size players of level MinLevel..MaxLevel who started at most
/// MaxSecondsPlayed ago (0: any time), leaving out ExcludePlayerIds. Name says which search it is.
/// </summary>
public class PlayerQuery
{
	public PlayerQuery(string name)
	{
		Name = name;
		ExcludePlayerIds = new HashSet<string>();
		MaxLevel = int.MaxValue;
	}

	public string Name { get; private set; }

	public int Size { get; set; }

	public HashSet<string> ExcludePlayerIds { get; private set; }

	public int MinLevel { get; set; }

	public int MaxLevel { get; set; }

	public long MaxSecondsPlayed { get; set; }
}
