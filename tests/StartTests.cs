/*
 * Starts the host twice on one data folder and checks what persists between runs: the anonymous
 * player id, and a new city whose HUD, entity count and board lines the second start restores
 * unchanged.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

public class StartTests
{
	[Fact]
	public void NewPlayerIsSignedInAnonymouslyAndKeepsTheIdOnTheNextStart()
	{
		string data = HostRun.NewDataFolder();
		// Both runs share the folder, so the second run must reuse the id the first one saved.
		Match first = Regex.Match(HostRun.Start(data, "quit").Log, @"signed in as player (\d+)");
		Assert.True(first.Success);
		Match second = Regex.Match(HostRun.Start(data, "quit").Log, @"signed in as player (\d+)");
		Assert.Equal(first.Groups[1].Value, second.Groups[1].Value);
	}

	[Fact]
	public void NewCityComesUpWithHudAndBuildingsAndTheNextStartRestoresIt()
	{
		string data = HostRun.NewPlayerFolder();
		HostRun first = HostRun.Start(data, "screen", "quit");
		Assert.DoesNotContain("[Exception]", first.Log);
		Assert.Matches(@"game data loaded, \d+ records", first.Log);
		Match started = Regex.Match(first.Log, @"starting a new city with (\d+) entities");
		Assert.True(started.Success);
		Assert.Contains("board Default loaded with " + started.Groups[1].Value + " entities", first.Log);
		Assert.Contains(@"label LevelAmount ""1""", first.Output);
		Assert.Contains(@"label CoinsAmount ""500""", first.Output);
		Assert.Contains(@"label HCAmount ""25""", first.Output);
		string firstWorld = World(first.Output);
		// Each board entity gives exactly one world line, so the line count must equal the count
		// in the start log.
		Assert.Equal(int.Parse(started.Groups[1].Value), firstWorld.Split('\n').Length);
		Assert.Contains("world House_L1 House_L1 at", firstWorld);
		Assert.Contains("world Factory_L1 Factory_L1 at", firstWorld);
		Assert.Contains("Road_Street at", firstWorld);

		HostRun second = HostRun.Start(data, "screen", "quit");
		Assert.DoesNotContain("[Exception]", second.Log);
		Assert.Contains("loading the saved city", second.Log);
		Assert.Contains("board Default loaded with " + started.Groups[1].Value + " entities", second.Log);
		// Comparing the board lines in order checks that every entity and its position survived
		// the save.
		Assert.Equal(firstWorld, World(second.Output));
	}

	// The world lines of a `screen`, in order.
	private static string World(string output)
	{
		// The board's entities; walking peeps and driving cars come and go.
		return string.Join("\n", Regex.Matches(output, @"^world (?!.* (peep|vehicle) at ).*$", RegexOptions.Multiline).Select(m => m.Value));
	}
}
