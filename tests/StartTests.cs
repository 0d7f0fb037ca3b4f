using System.Text.RegularExpressions;
using Xunit;

public class StartTests
{
	[Fact]
	public void NewPlayerIsSignedInAnonymouslyAndKeepsTheIdOnTheNextStart()
	{
		string data = HostRun.NewDataFolder();
		Match first = Regex.Match(HostRun.Start(data, "quit").Log, @"signed in as player (\d+)");
		Assert.True(first.Success);
		Match second = Regex.Match(HostRun.Start(data, "quit").Log, @"signed in as player (\d+)");
		Assert.Equal(first.Groups[1].Value, second.Groups[1].Value);
	}
}
