// While a decoration is carried in placement (held and dragged, from the host): the bonus it gives where it stands on its
// heading and on the HUD, and over each house it reaches the population that house would gain.
using System.Collections.Generic;
using Xunit;

public class AreaOfEffectTests
{
	[Fact]
	public void ACarriedDecorationShowsTheBonusItGivesWhereItStandsOnItsHeadingTheHudAndTheHousesItReaches()
	{
		// ParkCity: the park (+10% business coins) beside the cafe, the fountain (+20% population) beside the house.
		HostRun run = HostRun.Start(SavedCity.FromTestBlob("ParkCity.txt"), "wait 1",
			"hold 676 335 1.5", "wait 1", "screen", "drag 676 335 760 300", "wait 1", "screen", "tap CancelButton", "wait 1",
			"hold 580 348 1.5", "wait 1", "screen", "drag 580 348 420 250", "wait 1", "screen", "quit");
		List<string> screens = run.Screens();

		Assert.Contains(@"label BonusLabel ""+10%""", screens[0]);
		Assert.Contains(@"label BonusLabel ""+0%""", screens[1]);

		// The fountain adds one person (20% of the house's 5), shown on its heading and beside the HUD's population; the
		// house shows its +20% above it. Out of reach, none.
		Assert.Contains(@"label BonusLabel ""+1""", screens[2]);
		Assert.Contains(@"label PopulationBonus ""+1""", screens[2]);
		Assert.Matches(@"label AmountLabel ""\+20%"" at \(54\d,4\d\d\)", screens[2]);
		Assert.Contains("world House_L1 House_L1 at (54", screens[2]);
		Assert.Contains(@"label BonusLabel ""+0""", screens[3]);
		Assert.Contains(@"label PopulationBonus ""+0""", screens[3]);
		Assert.DoesNotContain("AmountLabel", screens[3]);
	}
}
