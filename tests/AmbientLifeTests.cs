using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

public class AmbientLifeTests
{
	// The starting road runs across the screen at y 352, from its entry (x 511) past the house (x 544) and the factory
	// (x 736) to the jobs' entry at its end (x 793).
	private static bool OnRoad(int x, int y)
	{
		return y >= 335 && y <= 365 && x >= 500 && x <= 805;
	}

	[Fact]
	public void PeepsWalkAndCarsDriveAlongTheRoadAndAnAmbientActorGivesItsXpOncePerItsLimit()
	{
		List<string> commands = new List<string> { "wait 29" };
		for (int i = 0; i < 16; i++)
		{
			commands.Add("wait 0.25");
			commands.Add("screen");
		}
		// The scene's ambient actor stands beside the road; a tap gives its XP.
		commands.AddRange(new[] { "tap peep_adultMaleGeneric(Clone)", "wait 1", "screen" });
		// It comes back to its spot within the XP limit (one per five minutes): a tap now gives nothing. After its
		// time is up it fades and comes back to its spot again (it never joins the walkers).
		commands.AddRange(new[] { "wait 60", "screen", "tap peep_adultMaleGeneric(Clone)", "wait 1", "screen" });
		for (int i = 0; i < 20; i++)
		{
			commands.Add("wait 10");
			commands.Add("screen");
		}
		commands.Add("quit");
		HostRun run = HostRun.Start(HostRun.NewDataFolder(), commands.ToArray());
		Assert.DoesNotContain("[Exception]", run.Log);
		Assert.DoesNotContain("[Error]", run.Log);
		Assert.DoesNotContain("no such object", run.Output);

		// Walkers (numbered clones of the peep prefabs) and cars: each seen at several places, all on the road.
		Dictionary<string, List<(int x, int y)>> seen = new Dictionary<string, List<(int, int)>>();
		foreach (Match m in Regex.Matches(run.Output, @"^world (\S+) (peep|vehicle) at \((\d+),(\d+)\)", RegexOptions.Multiline))
		{
			string name = m.Groups[2].Value + " " + m.Groups[1].Value;
			if (name == "peep peep_adultMaleGeneric(Clone)") continue;	// the standing actor
			if (!seen.ContainsKey(name)) seen[name] = new List<(int, int)>();
			seen[name].Add((int.Parse(m.Groups[3].Value), int.Parse(m.Groups[4].Value)));
		}
		Assert.Contains(seen, s => s.Key.StartsWith("peep ") && s.Value.Distinct().Count() >= 2);
		Assert.Contains(seen, s => s.Key.StartsWith("vehicle ") && s.Value.Distinct().Count() >= 3);
		foreach (KeyValuePair<string, List<(int x, int y)>> actor in seen)
		{
			Assert.All(actor.Value, p => Assert.True(OnRoad(p.x, p.y), actor.Key + " off the road at " + p));
		}

		List<string> xp = Regex.Matches(run.Output, @"label XpAmount ""(\d+)""").Select(m => m.Groups[1].Value).ToList();
		string[] screens = run.Output.Split("hud HUD_Play");
		Assert.Equal("0", xp[15]);
		Assert.Equal("1", xp[16]);
		string spot = "world peep_adultMaleGeneric(Clone) peep at " + Regex.Match(screens[16], @"world peep_adultMaleGeneric\(Clone\) peep at (\S+)").Groups[1].Value;
		Assert.DoesNotContain("world peep_adultMaleGeneric(Clone) peep", screens[17]);
		Assert.Contains(spot, screens[18]);
		Assert.Equal("1", xp[18]);
		Assert.All(Regex.Matches(run.Output, @"world peep_adultMaleGeneric\(Clone\) peep at \S+"), m => Assert.Equal(spot, m.Value));
		Assert.Contains(screens.Skip(20), screen => screen.Contains(spot));

		// Walkers keep coming along the road (beside the actor and the goal's peep, who walks under her pick): one is in
		// view at least once in every 50 s of the last 200.
		string goalPeep = Regex.Match(run.Output, @"pick GoalPick_\w+ over (\S+)").Groups[1].Value;
		List<bool> walkers = screens.TakeLast(20).Select(screen => Regex.Matches(screen, @"^world (\S+) peep at", RegexOptions.Multiline)
			.Any(m => m.Groups[1].Value != goalPeep && m.Groups[1].Value != "peep_adultMaleGeneric(Clone)")).ToList();
		Assert.All(Enumerable.Range(0, 16), i => Assert.Contains(true, walkers.GetRange(i, 5)));
	}
}
